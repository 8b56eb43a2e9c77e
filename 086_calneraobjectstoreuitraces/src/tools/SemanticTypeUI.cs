using System.ComponentModel;

namespace calnera.objectstoreui.traces.tools
{
	/// <summary>
	/// Backed by a byte with gaps in the values; 0 has no member.
	/// </summary>
	public enum SemanticTypeUI : byte
	{
		Neurite = 1,
		[Description("Cell Body")]
		CellBody = 10,
		Axon = 11,
		Dendrite = 12,
		[Description("Apical Dendrite")]
		ApicalDendrite = 13,
		Spine = 14,
		// The choices offered without ShowAllSemanticTypes: no common type of the selected points
		// (SemanticType.Unknown), and the plain type (SemanticType.Segment).
		Unknown = (byte)calnera.objectstore.SemanticType.Unknown, Normal = (byte)calnera.objectstore.SemanticType.Segment,
	}
}
