/*
 * Immutable record of one traced spine: its own label, the label of the trace it joins, and its
 * path points.
 */
namespace calnera.ipl;

/// <summary>Represents a traced dendritic spine.</summary>
public class Spine
{
    public Spine(uint label, uint traceLabel, SpinePoint[] path)
    {
        this.Label = label;
        this.TraceLabel = traceLabel;
        this.Path = path;
    }

    public uint Label { get; }
    public uint TraceLabel { get; }
    public SpinePoint[] Path { get; }
}
