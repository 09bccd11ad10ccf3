using GalaSoft.MvvmLight.CommandWpf;
using InstrumentManager.Common;
using InstrumentManager.Helpers;
using InstrumentManager.Meters;
using InstrumentManager.ModbusDeviceClasses;
using InstrumentManager.RelayOptimization;
using InstrumentManager.VirtualChannels;
using InstrumentManager.Windows;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using System.IO.Compression;
using System.Timers;
using System.Windows;

namespace CYRORIX.ViewModels.MeterInformationViewModels
{
    public class OutputViewModel : BasicViewModel
    {
        public OutputViewModel()
        {
        }
    }
}
