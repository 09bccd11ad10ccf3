/*
 * Binds a diagnostic test to a delegate that runs it. Each call to Update replaces Result with a
 * fresh outcome for the given device state. A null delegate leaves Result null after Update. The
 * optional path sets a short display title.
 */
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.UimCareModels.DiagnosticTests;
using System;

namespace InstrumentManager.Core.Models.UimCareModels
{
    public class UimCareResultModel
    {
        public BaseDiagnosticTest Test { get; set; }
        public UimCareResult Result { get; set; }
        public string ParameterDescription { get; set; }
        public string Name { get; set; }
        public PathType? Path { get; set; }
        public PathType? ShortPath { get; set; }
        public PathType? LongPath { get; set; }

        private readonly Func<BaseDiagnosticTest, MeterState, UimCareResult> _getResult;

        public UimCareResultModel(string testName, PathType? path, BaseDiagnosticTest test, Func<BaseDiagnosticTest, MeterState, UimCareResult> getResult)
        {
            Test = test;
            // With no path, the description stays null. With a path, it becomes the PathToTitle
            // text.
            ParameterDescription = !path.HasValue ? null : PathToTitle(path.Value);
            Path = path;
            _getResult = getResult;
            // The explicit name wins. If it is null, the test's own name is used, and both being
            // null leaves Name null.
            Name = testName ?? test?.TestName;
        }

        public virtual void Update(MeterState device)
        {
            Result = _getResult?.Invoke(Test, device);
        }

        /// <summary>
        /// The title counts from one. For example, a path whose enum value is 0 becomes "P1".
        /// </summary>
        public static string PathToTitle(PathType path)
        {
            return $"P{(int)path + 1}";
        }
    }

}
