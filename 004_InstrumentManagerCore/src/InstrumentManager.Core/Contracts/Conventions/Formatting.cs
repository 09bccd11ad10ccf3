/*
 * Names the cultures for formatting: UI follows the current culture, reports use the invariant
 * one, and Default keeps the culture current at type initialization.
 */
using System.Globalization;

namespace InstrumentManager.Contracts.Conventions
{
    public static class Formatting
    {
        public static CultureInfo Default { get; } = CultureInfo.CurrentCulture;

        public static CultureInfo Invariant => CultureInfo.InvariantCulture;

        public static CultureInfo UiCulture => CultureInfo.CurrentCulture;

        public static CultureInfo ReportsCulture => CultureInfo.InvariantCulture;
    }
}
