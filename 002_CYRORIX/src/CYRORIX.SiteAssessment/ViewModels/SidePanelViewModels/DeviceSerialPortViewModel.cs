/*
 * Bindable holder for serial port settings: port name, parity, baud rate, stop bits, timeout and
 * slave id, each stored through the base class Set. Parity and StopBits use the System.IO.Ports
 * enums directly. No value is range-checked here.
 */
using System.IO.Ports;
using GalaSoft.MvvmLight.CommandWpf;

namespace CYRORIX.ViewModels.SidePanelViewModels
{
    public class DeviceSerialPortViewModel : BasicViewModel
    {
        private string _serialPortName;
        private Parity _parity;
        private int _baudRate;
        private StopBits _stopBits;
        private int _timeout;
        private int _slaveId;

        public string SerialPortName
        {
            get => _serialPortName;
            set => Set(ref _serialPortName, value);
        }
        public Parity Parity
        {
            get => _parity;
            set => Set(ref _parity, value);
        }
        public int BaudRate
        {
            get => _baudRate;
            set => Set(ref _baudRate, value);
        }
        public StopBits StopBits
        {
            get => _stopBits;
            set => Set(ref _stopBits, value);
        }
        public int Timeout
        {
            get => _timeout;
            set => Set(ref _timeout, value);
        }
        public int SlaveId
        {
            get => _slaveId;
            set => Set(ref _slaveId, value);
        }
    }
}
