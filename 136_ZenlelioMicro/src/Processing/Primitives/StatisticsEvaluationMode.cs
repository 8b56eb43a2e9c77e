/*
 * Chooses between two statistics evaluation modes: ComponentWise 0, Absolute 1.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives;

[ScriptingAPI]
public enum StatisticsEvaluationMode
{
	ComponentWise,
	Absolute
}
