/*
 * Base for CSV column headers: ToString returns the subclass text, and a plain string converts
 * implicitly into a SimpleCsvHeader.
 */
namespace InstrumentManager.Core.Models.DiagnosticSignalModels.Serialization
{
    public abstract class CsvHeader
    {
        public override string ToString()
        {
            return GetString();
        }

        protected abstract string GetString();

        public static implicit operator CsvHeader(string text)
        {
            return new SimpleCsvHeader(text);
        }
    }
}
