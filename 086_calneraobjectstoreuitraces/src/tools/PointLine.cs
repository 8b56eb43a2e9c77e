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
		Waiting,
		// The line being drawn: while the smart tracer works, a straight preview, a free line.
		FreeLineSmart = Waiting, FreeLineStraight = NoProposal, FreeLine = Proposal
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
		ActiveNode = Node, ActiveEdge = Point, // the pointer and selection markers: on a node, on a point of an edge
	}
}
