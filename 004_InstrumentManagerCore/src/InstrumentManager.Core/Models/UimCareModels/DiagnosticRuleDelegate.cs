/*
 * Internal rule signature: a predicate over a DiagnosticRuleContext that returns true or false.
 */
namespace InstrumentManager.Core.Models.UimCareModels
{
	internal delegate bool DiagnosticRuleDelegate(DiagnosticRuleContext context);
}
