using System;
using imagecore.interop;

namespace calnera.data.transformation.geometry
{
  /// <summary>
  /// Rotates the data about the centre of the source range by Rotations (degrees about X, Y and
  /// Z; the rotation about Z is applied to a point first, as TransformationMatrix composes them).
  /// The target is the rotated volume's bounding box.
  /// </summary>
  internal class FreeDataRotation : AffineDataTransformation
  {
    public TripletDouble Rotations { get; set; } = new TripletDouble(0, 0, 0);

    public FreeDataRotation()
    {
      Description = "Rotating Data";
    }

    public override bool equalsTransformation(DataTransformation transformation)
    {
      FreeDataRotation other = transformation as FreeDataRotation;
      if (other == null)
        return false;
      return Rotations.EqualsTriplet(other.Rotations) && Percentage.EqualsTriplet(other.Percentage) && Interpolation == other.Interpolation;
    }

    public override void fillAuditTrailEntry(AuditTrailEntry entry)
    {
      entry.AddProperty("Rotation", Rotations.ToString("°"));
      base.fillAuditTrailEntry(entry);
    }

    protected override void initializeMatrices()
    {
      double centerX = (m_sourceRange.Bounds.Left + m_sourceRange.Bounds.Right) * m_sourceRange.Image.PixelSize.X / 2;
      double centerY = (m_sourceRange.Bounds.Top + m_sourceRange.Bounds.Bottom) * m_sourceRange.Image.PixelSize.Y / 2;
      double centerZ = (m_sourceRange.Planes.First + m_sourceRange.Planes.Last + 1) * m_sourceRange.Image.PixelSize.Z / 2;
      TransformationMatrix toCenter = TransformationMatrix.getTranslationMatrix(centerX, centerY, centerZ);
      TransformationMatrix fromCenter = TransformationMatrix.getTranslationMatrix(-centerX, -centerY, -centerZ);
      double x = Rotations.X * Math.PI / 180.0, y = Rotations.Y * Math.PI / 180.0, z = Rotations.Z * Math.PI / 180.0;
      m_matrix = toCenter * TransformationMatrix.getRotationMatrix(x, y, z) * fromCenter;
      m_inverseMatrix = toCenter * TransformationMatrix.getInverseRotationMatrix(x, y, z) * fromCenter;
    }
  }
}
