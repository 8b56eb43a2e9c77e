/*
 * Records, for one trace component, the trace edges and component connections that enter and leave
 * it, held in four separate arrays. Each add or remove method passes the current array to Add or
 * Remove and stores the returned array back into the matching property.
 */
namespace calnera.objectstore.trace;

class NodeInformation {
	public TraceComponent Component { get; internal set; }

	/// <summary>
	/// The edge arrays start as Trace.NoEdges rather than null, so the first Add call has an array
	/// to work on.
	/// </summary>
	public TraceEdge[] IncomingEdges { get; internal set; } = Trace.NoEdges;
	public TraceEdge[] OutgoingEdges { get; internal set; } = Trace.NoEdges;

	public TraceComponentConnection[] IncomingConnections { get; internal set; } = Trace.NoConnections;
	public TraceComponentConnection[] OutgoingConnections { get; internal set; } = Trace.NoConnections;

	public NodeInformation(TraceComponent component) {
		Component = component;
	}

	/// <summary>
	/// The params and IEnumerable overloads both hand the whole batch to a single Add call.
	/// </summary>
	public void AddIncoming(params TraceEdge[] edge) {
		IncomingEdges = IncomingEdges.Add(edge);
	}
	public void AddIncoming(IEnumerable<TraceEdge> edge) {
		IncomingEdges = IncomingEdges.Add(edge);
	}
	public void AddOutgoing(params TraceEdge[] edge) {
		OutgoingEdges = OutgoingEdges.Add(edge);
	}
	public void AddOutgoing(IEnumerable<TraceEdge> edge) {
		OutgoingEdges = OutgoingEdges.Add(edge);
	}
	/// <summary>
	/// These overloads take connections, despite the parameter name edge; the argument type decides
	/// whether the edge or connection arrays change.
	/// </summary>
	public void AddIncoming(params TraceComponentConnection[] edge) {
		IncomingConnections = IncomingConnections.Add(edge);
	}
	public void AddIncoming(IEnumerable<TraceComponentConnection> edge) {
		IncomingConnections = IncomingConnections.Add(edge);
	}
	public void AddOutgoing(params TraceComponentConnection[] edge) {
		OutgoingConnections = OutgoingConnections.Add(edge);
	}
	public void AddOutgoing(IEnumerable<TraceComponentConnection> edge) {
		OutgoingConnections = OutgoingConnections.Add(edge);
	}

	/// <summary>
	/// Each Remove method passes one item and keeps whatever array Remove returns.
	/// </summary>
	public void RemoveIncoming(TraceEdge edge) {
		IncomingEdges = IncomingEdges.Remove(edge);
	}
	public void RemoveOutgoing(TraceEdge edge) {
		OutgoingEdges = OutgoingEdges.Remove(edge);
	}
	public void RemoveIncoming(TraceComponentConnection edge) {
		IncomingConnections = IncomingConnections.Remove(edge);
	}
	public void RemoveOutgoing(TraceComponentConnection edge) {
		OutgoingConnections = OutgoingConnections.Remove(edge);
	}
}
