/*
 * Byte tile states ordered Blank < Dirty < Updated, so invalidation lowers them by comparison.
 */
namespace analysis.operations.ui.filter2d.preview;

internal enum SubRegionState : byte
{
	Blank,
	Dirty,
	Updated
}
