/*
 * Holds one trace component's parent and child components, built from component connections.
 */
using System.Collections.Generic;

using calnera.objectstore;

namespace calnera.analysis.tracing.traceToSegment;

internal class ComponentHierarchy
{
    public TraceComponent Parent;
    public List<TraceComponent> Children = new List<TraceComponent>();
}
