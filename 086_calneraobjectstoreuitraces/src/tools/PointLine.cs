namespace calnera.objectstoreui.traces.tools
{
	public enum PointLineType
	{
		/// <summary>
		/// Unknown at 0 is the default; later members are numbered in order.
		/// </summary>
		Unknown = 0,
		Selection,
		PrimarySelection,
		Proposal,
		NoProposal,
		Waiting
	}

	public enum PointMarkerType
	{
		Unknown = 0,
		Point,
		Node,
		StartNode,
		EndNode,
		New,
		Region,
	}
}
