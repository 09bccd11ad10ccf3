/*
 * Builds a CSV meter logger over a stream that the dialog service opens for appending, and returns
 * null when no stream is provided.
 */
using System.IO;
using System.Threading.Tasks;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.Meters.ParameterLogging;

namespace InstrumentManager.Core.Models.Logging
{
    public class SimpleMeterLoggerFactory: IMeterStateLoggerFactory
    {
        private readonly IMeterDialogService _dialogService;

        public SimpleMeterLoggerFactory(IMeterDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public async Task<IMeterStateLogger> CreateParameterLogger()
        {
            var streamDetails = await _dialogService.OpenAppendStream().ConfigureAwait(false);
            var stream = streamDetails?.Stream;
            if (stream == null)
                return null;

            // Headers are written only when the stream is at position zero, so appending to an
            // existing file continues its rows; the logger owns the StreamWriter.
            return new MeterCsvLogger(new StreamWriter(stream), stream.Position == 0);
        }
    }
}
