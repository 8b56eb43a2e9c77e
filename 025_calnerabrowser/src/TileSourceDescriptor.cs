/*
 * An immutable record of where a tile's data lives: document, 5D scope, frame, plane and
 * zero-based tile index, plus a one-based display label. IsValid checks that a scope exists and
 * that frame and plane fall inside its bounds, and IsEmpty is simply the negation.
 */
using System;
using calnera.ImageAbstraction;

namespace calnera.browser
{
  /// <summary>
  /// Extended class which can store all minimum requirements to access the image scope
  /// </summary>
  public class TileSourceDescriptor
  {
    private Document m_document;
    private IImage5D m_scope;
    private uint m_frame;
    private uint m_plane;
    private string m_label;
    private uint m_tileIdx;

    public TileSourceDescriptor(uint tileIdx, Document doc, IImage5D scope, uint frame, uint plane)
    {
      this.m_tileIdx = tileIdx;
      this.m_document = doc;
      this.m_scope = scope;
      this.m_frame = frame;
      this.m_plane = plane;
      // The label is one-based, so tile index 0 shows as "1".
      this.m_label = Convert.ToString(tileIdx + 1);
    }

    public uint TileIdx { get => m_tileIdx; }
    public Document Document { get => m_document; }
    public IImage5D Scope { get => m_scope; }
    public uint Frame { get => m_frame; }
    public uint Plane { get => m_plane; }
    public string Label { get => m_label; }
    /// <summary>
    /// Short-circuit order matters here. The null check comes first, and the frame is bounded by
    /// SizeT before GetSizeZ is asked for that frame's plane count. For example, with SizeT 3,
    /// frame 3 is invalid and GetSizeZ is never called.
    /// </summary>
    public bool IsValid { get => m_scope != null && m_frame < m_scope.Bounds.SizeT && m_plane < m_scope.GetSizeZ((int)m_frame); }
    public bool IsEmpty { get => !IsValid; }
  }
}
