/*
 * Drives Aga10CalculatorViewModel through its Import and Export commands with a DispatchProxy
 * dialog service. Files are read from a byte array and written into a MemoryStream, and each
 * custom dialog is first handed to a callback and then reported as confirmed. One test imports a
 * GC report that holds an unknown name and maps it to Hexane in the unknown-items dialog. Another
 * exports in each of three formats and imports the written bytes into a fresh view model. A third
 * checks that velocity and density results convert with their units.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using InstrumentManager.UI.Mvvm;
using InstrumentManager.UI.ViewModels.Aga10ViewModels;
using InstrumentManager.Localization;
using Xunit;

namespace InstrumentManager.Tests
{
    public class Aga10CalculatorViewModelTests
    {
        // The calculator's dialogs: files come from and go to memory, a custom dialog is confirmed after Answer ran,
        // a message is kept.
        public class Dialogs : DispatchProxy
        {
            public string Message;
            public byte[] File = Array.Empty<byte>();
            public MemoryStream Written = new MemoryStream();
            public Action<object> Answer = _ => { };

            /// <summary>
            /// Dispatches on the method name alone. Any interface member not listed here returns
            /// null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case nameof(IMvvmDialogService.OpenFile): return new MemoryStream(File);
                    case nameof(IMvvmDialogService.CreateFileStream): return Written;
                    // Answer edits the dialog view model before true is returned, so the
                    // calculator reads the edited selections as a confirmed dialog.
                    case nameof(IMvvmDialogService.ShowCustomDialog): Answer(args[0]); return true;
                    // Message stays null until a message is shown, so asserting null means no
                    // message was raised during the command.
                    case nameof(IMvvmDialogService.ShowMessage): Message = (string)args[0]; return true;
                    default: return null;
                }
            }
        }

        private static (Aga10CalculatorViewModel, Dialogs) Create()
        {
            // The proxy comes back typed as the interface. Casting it through object reaches the
            // same instance as Dialogs, so the tests can set its fields.
            var service = DispatchProxy.Create<IMvvmDialogService, Dialogs>();
            return (new Aga10CalculatorViewModel(service, null), (Dialogs)(object)service);
        }

        /// <summary>
        /// Single throws if the substance is missing from the composition or appears twice.
        /// </summary>
        private static double Percent(Aga10CalculatorViewModel vm, string name) =>
            vm.GasComposition.Single(x => x.Substance.Name == name).MolePercent;

        [Fact]
        public void ImportedFileWithUnknownSubstanceIsMappedAndCalculated()
        {
            var (vm, dialogs) = Create();
            // A title line, a blank line, a header with a MolPct column, four substance rows and a
            // TOTAL row. Neohexane reaches the unknown-items dialog, which Answer then maps.
            dialogs.File = Encoding.UTF8.GetBytes("GC report\r\n\r\n,MolPct,WgtPct\r\nMethane,90.0,0\r\nEthane,5.0,0\r\n" +
                                                  "Nitrogen,3.0,0\r\nNeohexane,2.0,0\r\nTOTAL,100.00,100.00\r\n");
            dialogs.Answer = dialog =>
            {
                var unknown = ((UnknownCasCompositionItemsViewModel)dialog).UnknownItems.Single();
                // After this mapping, the 2.0 mole percent of the unknown row is expected under
                // Hexane.
                unknown.SelectedItem = unknown.AvailableItems.Single(x => x.Substance.Name == "Hexane");
            };

            vm.ImportCommand.Execute(null);

            Assert.Null(dialogs.Message);
            // 90 + 5 + 3 + 2 = 100, which the Total check on the next line expects.
            Assert.Equal(new[] { 90.0, 5.0, 3.0, 2.0 }, new[] { "Methane", "Ethane", "Nitrogen", "Hexane" }.Select(x => Percent(vm, x)));
            Assert.Equal(100.0, vm.GasComposition.Total, 6);
            Assert.InRange(vm.CalculatedVoS.Value, 300, 500);
        }

        [Theory]
        [InlineData("TCPL GC")]
        [InlineData("ABB GC")]
        [InlineData("Daniel Emerson GC")]
        public void ExportedCompositionImportsBack(string format)
        {
            // Methane 96.5 and carbon dioxide 3.5 add up to 100, so a correct round trip keeps
            // Total at 100.
            var (source, dialogs) = Create();
            source.GasComposition.Single(x => x.Substance.Name == "Methane").MolePercent = 96.5;
            source.GasComposition.Single(x => x.Substance.Name == "Carbon dioxide").MolePercent = 3.5;
            dialogs.Answer = dialog => ((Aga10ExportViewModel)dialog).SelectedFormat = format;
            source.ExportCommand.Execute(null);

            var (target, targetDialogs) = Create();
            // ToArray copies every byte the export wrote, whatever the stream's position is.
            targetDialogs.File = dialogs.Written.ToArray();
            target.ImportCommand.Execute(null);

            // The coalesced value is null only if neither the exporting nor the importing side
            // showed a message.
            Assert.Null(dialogs.Message ?? targetDialogs.Message);
            Assert.Equal(96.5, Percent(target, "Methane"), 6);
            Assert.Equal(3.5, Percent(target, "Carbon dioxide"), 6);
            Assert.Equal(100.0, target.GasComposition.Total, 6);
        }

        [Fact]
        public void ResultsFollowTheirUnits()
        {
            var vos = new VelocityViewModel();
            // Stored as 10 m/s. Switching to US units shows 10 × 3.2808399 = 32.808399 ft/s, while
            // the metric value stays 10.
            vos.Reset(10, MetricSystemResources.Velocity);
            vos.Unit = UsCustomarySystemResources.Velocity;
            Assert.Equal(32.808399, vos.Value, 6);
            Assert.Equal(10, vos.GetMetricVelocity());

            var density = new DensityViewModel();
            // 50 kg/m3 shows as 3.121398 lb/ft3 in US units. Text that is not a number gives NaN
            // rather than an exception.
            density.SetMetric("50");
            density.Unit = UsCustomarySystemResources.Density;
            Assert.Equal(3.121398, density.Value, 6);
            density.SetMetric("not a number");
            Assert.True(double.IsNaN(density.Value));
        }
    }
}
