/*
 * Uses a signal label, as produced by DiagnosticSignalHeader.ToString, as a CSV column heading
 * that TryParse can read back.
 */
namespace InstrumentManager.Core.Models.DiagnosticSignalModels.Serialization
{
    public class DiagnosticSignalCsvHeader : CsvHeader
    {
        public DiagnosticSignalCsvHeader(DiagnosticSignalHeader header)
        {
            Header = header;
        }

        public DiagnosticSignalHeader Header { get; set; }
        
        protected override string GetString()
        {
            return Header.ToString();
        }
    }
}
