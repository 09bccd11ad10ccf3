/*
 * Declares a view model that derives from BasicViewModel, with an empty constructor and no members
 * of its own.
 */
using GalaSoft.MvvmLight.CommandWpf;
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
