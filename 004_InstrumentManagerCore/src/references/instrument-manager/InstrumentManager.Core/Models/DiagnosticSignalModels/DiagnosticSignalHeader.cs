/*
 * Identifies one signal by type, path and direction, and converts it to and from a text label.
 * ToString formats the label, and TryParse reads it back through a regex built from the enum
 * names.
 */
using System;
using InstrumentManager.Core.Contracts.DiagnosticSignals;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Exceptions;
using InstrumentManager.Core.Utilities;
using System.Text.RegularExpressions;

namespace InstrumentManager.Core.Models.DiagnosticSignalModels
{
    public struct DiagnosticSignalHeader
    {
        public DiagnosticSignalHeader(SignalType signalType, PathType pathType, TransducerType direction)
        {
            SignalType = signalType;
            PathType = pathType;
            Direction = direction;
        }

        public SignalType SignalType;
        public PathType PathType;
        public TransducerType Direction;

        public override string ToString()
        {
            var sigtype = SignalType.ToString().ToUpper();
            var dir = Direction.ToString().ToUpper();
            // Paths print one-based: a PathType with underlying value 0 appears as [1], after the
            // upper-case type and direction names.
            var n = (ushort)PathType + 1;
            return $"{sigtype}{dir}[{n}]";
        }

        /// <summary>
        /// Built once on first use; the alternations list every enum name and matching ignores
        /// case, so lower-case labels also parse.
        /// </summary>
        private static readonly Lazy<Regex> _parser = new Lazy<Regex>(() =>
        {
            var types = string.Join("|", Enum.GetNames(typeof(SignalType)));
            var directions = string.Join("|", Enum.GetNames(typeof(TransducerType)));
            return new Regex($"(?<type>{types})(?<direction>{directions})\\[(?<path>\\d+)\\]",
                RegexOptions.Compiled | RegexOptions.IgnoreCase);
        });

        public static bool TryParse(string input, out DiagnosticSignalHeader result)
        {
            result = default(DiagnosticSignalHeader);
            // The pattern is not anchored, so a label embedded in longer text still matches; the
            // first match is used.
            var match = _parser.Value.Match(input);
            if (!match.Success)
            {
                return false;
            }
            if (!Enum.TryParse(match.Groups["type"].Value, true, out SignalType type))
            {
                return false;
            }
            if (!Enum.TryParse(match.Groups["direction"].Value, true, out TransducerType direction))
            {
                return false;
            }
            // Digit runs too long for an int fail here.
            if (!int.TryParse(match.Groups["path"].Value, out var pathIndex))
            {
                return false;
            }
            // Undoes the one-based numbering; [0] wraps to 65535, and any result PathType does not
            // define returns false.
            var path = (PathType)(ushort)(pathIndex - 1);
            if (!Enum.IsDefined(typeof(PathType), path))
            {
                return false;
            }
            result.PathType = path;
            result.SignalType = type;
            result.Direction = direction;
            return true;
        }
    }
}
