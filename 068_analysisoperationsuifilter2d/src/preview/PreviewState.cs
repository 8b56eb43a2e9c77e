/*
 * Enumerates three preview conditions: notExecuted, notSelected and accurate.
 */
namespace analysis.operations.ui.filter2d.preview;

public enum PreviewState
{
	notExecuted,
	notSelected,
	accurate
}
