/*
 * Semantic hints for trace geometry numbered 0 to 5, with Default as 0.
 */
namespace calnera.eveviewer.geometry.Objects.Geometry
{
	internal enum TraceGeometrySemanticHint
	{
		Default = 0,
		StartPoint = 1,
		BranchPoint = 2,
		TerminalPoint = 3,
		CellBody = 4,
		Spine = 5,
	}
}
