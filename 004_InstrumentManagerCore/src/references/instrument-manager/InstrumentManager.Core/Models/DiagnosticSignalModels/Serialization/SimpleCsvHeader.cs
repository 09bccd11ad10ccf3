/*
 * Wraps fixed heading text; a null Text prints as an empty string, and plain strings become this
 * type through CsvHeader's implicit conversion.
 */
namespace InstrumentManager.Core.Models.DiagnosticSignalModels.Serialization
{
    public class SimpleCsvHeader : CsvHeader
    {
        public SimpleCsvHeader(string text)
        {
            Text = text;
        }

        public string Text { get; set; }

        protected override string GetString()
        {
            return Text ?? "";
        }
    }
}
