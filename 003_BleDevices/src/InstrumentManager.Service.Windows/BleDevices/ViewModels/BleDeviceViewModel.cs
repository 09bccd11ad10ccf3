/*
 * Wraps a Windows DeviceInformation record for a Bluetooth LE device, exposing its Id and Name and
 * pairing it on request. A pairing attempt that fails surfaces as MeterConnectionException.
 */
using System;
using System.Threading.Tasks;
using InstrumentManager.Core.Exceptions;
using Windows.Devices.Enumeration;

namespace InstrumentManager.BleDevices.ViewModels
{
    /// <summary>A Bluetooth LE device found by the explorer.</summary>
    public class BleDeviceViewModel
    {
        internal BleDeviceViewModel(DeviceInformation information)
        {
            Information = information;
        }

        internal DeviceInformation Information { get; }

        public string Id => Information.Id;

        public string Name => Information.Name;

        public async Task PairAsync()
        {
            var pairing = Information.Pairing;
            // Already-paired or unpairable devices return without error, so a device that cannot
            // pair is not reported as a failure.
            if (pairing.IsPaired || !pairing.CanPair)
            {
                return;
            }

            var result = await pairing.PairAsync();
            // AlreadyPaired is accepted as success as well as Paired; any other status throws,
            // with the status in the message.
            if (result.Status != DevicePairingResultStatus.Paired && result.Status != DevicePairingResultStatus.AlreadyPaired)
            {
                throw new MeterConnectionException($"Pairing with Bluetooth LE device {Name} failed ({result.Status})");
            }
        }
    }
}
