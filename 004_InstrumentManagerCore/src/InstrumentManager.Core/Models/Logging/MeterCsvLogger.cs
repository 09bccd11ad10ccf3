/*
 * Writes each meter state it receives as one delimited text row: a timestamp, then one column for
 * each value of each logged parameter. A header row of matching names is written once, before the
 * first data row. LogAsync drives the flow: GetHeaders and GetValues both pick columns through
 * GetParameters, and AppendRow joins the strings with Delimiter, ends the line and flushes. The
 * logger owns the writer and closes it in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Contracts.Meters.ParameterLogging;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Models.Logging
{
    public class MeterCsvLogger : IMeterStateLogger, IDisposable
    {
        private readonly TextWriter _writer;
        private readonly CultureInfo _cultureInfo;
        private string _delimiter;
        private bool _appendHeaders;
        readonly Func<MeterState, IEnumerable<ParameterModel>> _parametersSelector;

        public string Delimiter
        {
            // A null delimiter falls back to the culture's list separator, cached on first read;
            // for example en-US gives "," and de-DE gives ";".
            get => _delimiter ?? (_delimiter = _cultureInfo.TextInfo.ListSeparator);
            set => _delimiter = value;
        }


        public MeterCsvLogger(TextWriter writer, bool appendHeaders, Func<MeterState, IEnumerable<ParameterModel>> parametersSelector = null, CultureInfo cultureInfo = null, string delimiter = null)
        {
            _cultureInfo = cultureInfo ?? Formatting.ReportsCulture;
            _delimiter = delimiter;
            _writer = writer;
            _appendHeaders = appendHeaders;
            _parametersSelector = parametersSelector;
        }

        public async Task LogAsync(MeterState model, CancellationToken token)
        {
            if (_appendHeaders)
            {
                // The flag is cleared before writing, so headers come from the first logged state
                // only; later rows line up with them only while every state yields the same
                // parameters and value counts.
                _appendHeaders = false;

                await AppendRow(GetHeaders(model)).ConfigureAwait(false);
            }
            await AppendRow(GetValues(model)).ConfigureAwait(false);
        }

        public void Dispose()
        {
            _writer?.Dispose();
        }

        private IEnumerable<ParameterModel> GetParameters(MeterState model)
        {
            // A missing selector, or one that returns null, falls back to every parameter of every
            // group except those flagged DontLogValues.
            var parameters = _parametersSelector?.Invoke(model)
                             ?? model.ParameterGroups.SelectMany(pg => pg.Parameters)
                                 .Where(p => !p.Options.HasFlag(ParameterOptions.DontLogValues));

            return parameters;
        }



        private IEnumerable<string> GetValues(MeterState model)
        {
            // A state without StateTime is stamped with the current UTC time, written in the
            // culture's default date format.
            yield return (model.StateTime ?? TimeService.Default.GetCurrentUtcTime()).ToString(_cultureInfo);


            foreach (var parameter in GetParameters(model))
            {
                foreach (var value in parameter.Values)
                {
                    string stringValue;

                    try
                    {
                        // Hex values without ModbusULong become 0x plus at least four uppercase
                        // hex digits, so 255 becomes 0x00FF; every other value, ModbusULong hex
                        // included, takes the decimal branch.
                        if (parameter.Type == ParameterType.Hex && !parameter.Options.HasFlag(ParameterOptions.ModbusULong))
                        {
                            var format = parameter.Options.HasFlag(ParameterOptions.ModbusULong)
                                ? "X8"
                                : "X4";
                            stringValue = "0x" + ((uint)value.Numeric).ToString(format, _cultureInfo);
                        }
                        else
                        {
                            // Single values keep their fraction through "g", while others use f0,
                            // so 12.0 is written as 12.
                            var format = parameter.Type == ParameterType.Single ? "g" : "f0";
                            stringValue = value.Numeric.ToString(format, _cultureInfo);
                        }
                    }
                    catch
                    {
                        // A value that fails to convert leaves an empty cell instead of aborting
                        // the row, so later columns keep their places.
                        stringValue = "";
                    }

                    yield return stringValue;
                }
            }
        }

        private IEnumerable<string> GetHeaders(MeterState model)
        {
            yield return "Date/Time";

            foreach (var parameter in GetParameters(model))
            {
                for (int i = 0; i < parameter.Values.Length; i++)
                {
                    // There is one header per value, indexed from zero: a parameter named Temp
                    // with two values gives Temp[0] and Temp[1].
                    yield return String.Format("{0}[{1}]", parameter.Name, i);
                }
            }
        }

        private async Task AppendRow(IEnumerable<string> values)
        {
            var addDelimiter = false;

            foreach (var value in values)
            {
                if (addDelimiter)
                {
                    await _writer.WriteAsync(Delimiter).ConfigureAwait(false);
                }
                else
                {
                    addDelimiter = true;
                }

                await _writer.WriteAsync(value).ConfigureAwait(false);
            }

            await _writer.WriteLineAsync().ConfigureAwait(false);
            // Flushing after every row pushes each row to the stream as soon as it is logged.
            await _writer.FlushAsync().ConfigureAwait(false);
        }
    }
}
