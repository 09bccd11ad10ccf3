using System.Threading.Tasks;

namespace CYRORIX.ViewModel
{
    /// <summary>
    /// What the Device tab's commands ask of the device: saving the parameters in the meter ends with a reconnection.
    /// </summary>
    public partial class MainDeviceViewModel
    {
        /// <summary>
        /// Closes the connection to the meter.
        /// </summary>
        public void Disconnect()
        {
            DisconnectAndClose();
        }

        /// <summary>
        /// Opens the connection to the meter again.
        /// </summary>
        public Task Connect()
        {
            return OpenAndConnect();
        }
    }
}
