using System.Text;
using imagecore.interop;

namespace calnera.data.transformation.geometry
{
  /// <summary>
  /// Mirrors the data about the centre of the source range along x, y and the planes: an affine
  /// map with -1 on each flipped axis, so the target keeps the source's size.
  /// </summary>
  internal class DataFlipping : AffineDataTransformation
  {
    public bool FlipX { get; set; }
    public bool FlipY { get; set; }
    public bool FlipPlanes { get; set; }
    public bool FlipFrames { get; set; }

    public DataFlipping()
    {
      Description = "Flipping Data";
    }

    public override bool validateParameters(StringBuilder error)
    {
      // The time points are not part of the affine map.
      if (FlipFrames)
      {
        error.AppendLine("Flipping the time points is not supported.");
        return false;
      }
      return base.validateParameters(error);
    }

    public override bool equalsTransformation(DataTransformation transformation)
    {
      return transformation is DataFlipping other && other.FlipX == FlipX && other.FlipY == FlipY && other.FlipPlanes == FlipPlanes && other.FlipFrames == FlipFrames;
    }

    public override void fillAuditTrailEntry(AuditTrailEntry entry)
    {
      entry.AddProperty("Flipped", (FlipX ? "x " : "") + (FlipY ? "y " : "") + (FlipPlanes ? "z" : ""));
      base.fillAuditTrailEntry(entry);
    }

    protected override void initializeMatrices()
    {
      // The centre of the first and last pixel: pixel i maps onto pixel (first + last - i).
      double centerX = (m_sourceRange.Bounds.Left + m_sourceRange.Bounds.Right - 1) * m_sourceRange.Image.PixelSize.X / 2;
      double centerY = (m_sourceRange.Bounds.Top + m_sourceRange.Bounds.Bottom - 1) * m_sourceRange.Image.PixelSize.Y / 2;
      double centerZ = (m_sourceRange.Planes.First + m_sourceRange.Planes.Last) * m_sourceRange.Image.PixelSize.Z / 2;
      TransformationMatrix toCenter = TransformationMatrix.getTranslationMatrix(centerX, centerY, centerZ);
      TransformationMatrix fromCenter = TransformationMatrix.getTranslationMatrix(-centerX, -centerY, -centerZ);
      // A mirror is its own inverse.
      m_matrix = toCenter * TransformationMatrix.getScalingMatrix(FlipX ? -1 : 1, FlipY ? -1 : 1, FlipPlanes ? -1 : 1) * fromCenter;
      m_inverseMatrix = m_matrix;
    }
  }
}
