/*
 * Wraps one diagnostic test with a caller-supplied evaluation function and keeps its most recent
 * result. Each Update call replaces LastState with the new result, or with an error result if
 * evaluation throws.
 */
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Models.UimCareModels.DiagnosticTests;
using System;

namespace InstrumentManager.Core.Models.UimCareModels
{
    public class UimCareTestState
    {
        private readonly Func<BaseDiagnosticTest, MeterState, UimCareResult> _getResult;

        public string Name { get; set; }
        public BaseDiagnosticTest Test { get; set; }
        public UimCareResult LastState { get; set; }

        public void Update(MeterState model)
        {
            try
            {
                // Any exception from evaluation becomes an Error result with an empty context and
                // the exception message. Update therefore does not pass exceptions from _getResult
                // on to its caller.
                LastState = _getResult(Test, model);
            }
            catch(Exception ex)
            {
                LastState = new UimCareResult(UimCareState.Error, new DiagnosticRuleContext(), ex.Message);
            }
        }

        public UimCareTestState(BaseDiagnosticTest test, Func<BaseDiagnosticTest, MeterState, UimCareResult> getResult)
        {
            Test = test;
            // The name is copied once, so a later change to the test's TestName is not reflected
            // here.
            Name = test.TestName;
            _getResult = getResult;
            // Stays Unset, with an empty context and no message, until the first Update.
            LastState = new UimCareResult(UimCareState.Unset, new DiagnosticRuleContext(), null);
        }
    }
}
