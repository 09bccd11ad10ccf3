/*
 * Backs the export dialog by listing the fixed format names and holding the chosen one, which
 * defaults to the first entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace InstrumentManager.UI.ViewModels.Aga10ViewModels
{
    public class Aga10ExportViewModel
    {
        public static IReadOnlyCollection<string> Formats = new[]
        {
            "TCPL GC", "ABB GC", "Daniel Emerson GC"
        };

        public IReadOnlyCollection<string> AvailableFormats => Formats;

        public string SelectedFormat { get; set; } = Formats.FirstOrDefault();
    }
}
