/*
 * Keeps a trace and its serialized bytes as two lazily synced views for storage: setting Trace
 * drops the bytes, setting Data drops the trace, and each getter rebuilds its side from the other
 * through TraceLayoutSerializer when missing. Code that edits the trace in place must call
 * Invalidate so the bytes are written again. GetBounds computes an integer box around all node
 * positions and supporting points, widened by each point's radius.
 */
using calnera.objectstore.geometry;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace calnera.objectstore;

public class TraceLayout
{
    private Trace? m_trace;
    private byte[] m_data;

    [Key]
    public long Id { get; set; }

    [NotMapped]
    public virtual Trace? Trace
    {
        // Deserializes on first read after Data was set; null or empty data yields null, so the
        // trace stays null and Read runs again on the next access.
        get { CheckRead(); return m_trace; }
        set { m_trace = value; Invalidate(); }
    }

    public virtual TraceObject TraceObject { get; set; }

    public byte[] Data
    {
        get { CheckWrite(); return m_data; }
        set { m_data = value; m_trace = null; }
    }

    public void Invalidate()
    {
        m_data = null;
    }

    private void CheckRead()
    {
        if (m_trace == null)
            m_trace = TraceLayoutSerializer.Read(m_data);
    }

    private void CheckWrite()
    {
        if (m_data == null)
            m_data = TraceLayoutSerializer.Write(m_trace);
    }

    public override bool Equals(object? obj)
    {
        // Two layouts are equal only when they hold the very same Trace instance, or both have
        // none; reading Trace here may deserialize.
        return obj is TraceLayout other && ReferenceEquals(Trace, other.Trace);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public GeometryBounds GetBounds(double pixelSizeX, double pixelSizeY, double pixelSizeZ)
    {
        // Radius is taken in X pixel units and rescaled for Y and Z; with pixel sizes 0.5, 1 and 2
        // the factors are 0.5 and 0.25.
        var yRadiusFactor = pixelSizeX / pixelSizeY;
        var zRadiusFactor = pixelSizeX / pixelSizeZ;

        // Special bounds x1==int.MinValue for invalid/empty case
        if (Trace == null)
            return new GeometryBounds() { X1 = int.MinValue, Y1 = int.MinValue, Z1 = int.MinValue, X2 = int.MinValue, Y2 = int.MinValue, Z2 = int.MinValue };

        // Starts inverted so the first point sets every side; with no points the box stays
        // inverted, X1 above X2.
        var bounds = new GeometryBounds() { X1 = int.MaxValue, Y1 = int.MaxValue, Z1 = int.MaxValue, X2 = int.MinValue, Y2 = int.MinValue, Z2 = int.MinValue };
        foreach (var component in Trace.Components)
        {
            foreach (var node in component.Nodes)
                AggregateBounds(bounds, node.Position, yRadiusFactor, zRadiusFactor);

            foreach (var edge in component.Edges)
                foreach (var point in edge.SupportingPoints)
                    AggregateBounds(bounds, point, yRadiusFactor, zRadiusFactor);
        }

        foreach (var connection in Trace.ComponentConnections)
            foreach (var point in connection.SupportingPoints)
                AggregateBounds(bounds, point, yRadiusFactor, zRadiusFactor);

        return bounds;
    }

    private static void AggregateBounds(GeometryBounds bounds, TracePoint point, double yRadiusFactor, double zRadiusFactor)
    {
        // Each side is widened by the scaled radius and rounded outward: X 10.2 with radius 1.5
        // gives X1 floor(8.7)=8 and X2 ceil(11.7)=12.
        bounds.X1 = Math.Min(bounds.X1, (int)Math.Floor(point.X - point.Radius));
        bounds.Y1 = Math.Min(bounds.Y1, (int)Math.Floor(point.Y - point.Radius * yRadiusFactor));
        bounds.Z1 = Math.Min(bounds.Z1, (int)Math.Floor(point.Z - point.Radius * zRadiusFactor));

        bounds.X2 = Math.Max(bounds.X2, (int)Math.Ceiling(point.X + point.Radius));
        bounds.Y2 = Math.Max(bounds.Y2, (int)Math.Ceiling(point.Y + point.Radius * yRadiusFactor));
        bounds.Z2 = Math.Max(bounds.Z2, (int)Math.Ceiling(point.Z + point.Radius * zRadiusFactor));
    }
}
