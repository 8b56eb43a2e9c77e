/*
 * Applies a 3D shear to an image stack about its physical center as an affine transformation. The
 * six shear factors build a shearing matrix, and its 3x3 block is inverted explicitly. Both
 * matrices are wrapped between translations by the center and its negation to form the forward and
 * inverse matrices. Equality checks cover the six factors plus the scaling Percentage and
 * Interpolation, and the audit trail records the six factors before the base entries.
 */
using calnera.geometry.transformation;
using calnera.objectstore.math;
using imagecore.interop;
using System.Linq;

namespace calnera.data.transformation.geometry
{
	class FreeDataShearing : AffineDataTransformation
	{
		public double ShearXY
		{
			get;
			set;
		}
		public double ShearXZ
		{
			get;
			set;
		}
		public double ShearYX
		{
			get;
			set;
		}
		public double ShearYZ
		{
			get;
			set;
		}
		public double ShearZX
		{
			get;
			set;
		}
		public double ShearZY
		{
			get;
			set;
		}

		public FreeDataShearing()
		{
			Description = "Shearing Data";
		}

		public override bool equalsTransformation(DataTransformation transformation)
		{
			if (transformation == null)
				return false;
			if (!(transformation is FreeDataShearing))
				return false;
			FreeDataShearing f = (FreeDataShearing)transformation;
			// Factors are compared with exact double equality, so values that differ only by
			// rounding count as different transformations.
			if (ShearXY != f.ShearXY)
				return false;
			if (ShearXZ != f.ShearXZ)
				return false;
			if (ShearYX != f.ShearYX)
				return false;
			if (ShearYZ != f.ShearYZ)
				return false;
			if (ShearZX != f.ShearZX)
				return false;
			if (ShearZY != f.ShearZY)
				return false;
			if (!Percentage.EqualsTriplet(f.Percentage))
				return false;
			if (Interpolation != f.Interpolation)
				return false;
			return true;
		}

		public override void fillAuditTrailEntry(AuditTrailEntry entry)
		{
			entry.AddProperty("Shear x by y", ShearXY.ToString());
			entry.AddProperty("Shear x by z", ShearXZ.ToString());
			entry.AddProperty("Shear y by x", ShearYX.ToString());
			entry.AddProperty("Shear y by z", ShearYZ.ToString());
			entry.AddProperty("Shear z by x", ShearZX.ToString());
			entry.AddProperty("Shear z by y", ShearZY.ToString());
			base.fillAuditTrailEntry(entry);
		}


		/// <summary>
		/// The center is the midpoint of the source bounds and plane range scaled by pixel size.
		/// For example, Left 0, Right 100 and PixelSize.X 0.5 give center.X = (0 + 100) * 0.5 / 2 =
		/// 25.
		/// </summary>
		protected override void initializeMatrices()
		{
			//translate to the center
			Point3D center = new Point3D(
				(float)((m_sourceRange.Bounds.Left + m_sourceRange.Bounds.Right) * m_sourceRange.Image.PixelSize.X / 2),
				(double)(float)((m_sourceRange.Bounds.Top + m_sourceRange.Bounds.Bottom) * m_sourceRange.Image.PixelSize.Y) / 2,
				(double)(float)((m_sourceRange.Planes.First + m_sourceRange.Planes.Last) * m_sourceRange.Image.PixelSize.Z) / 2);
			TransformationMatrix t1 = TransformationMatrix.getTranslationMatrix(center.X, center.Y, center.Z);
			TransformationMatrix t2 = TransformationMatrix.getTranslationMatrix(-(center.X), -(center.Y), -(center.Z));

			//shear
			TransformationMatrix rotate = TransformationMatrix.getShearingMatrix(
				ShearXY,
				ShearXZ,
				ShearYX,
				ShearYZ,
				ShearZX,
				ShearZY);
			// The inverse is the adjugate of the shear divided by its determinant, so it also undoes
			// several factors that are non-zero at once.
			TransformationMatrix invRotate = TransformationMatrix.getIdentityMatrix();
			// The cyclic indices (i+1)%3 and (i+2)%3 give each cofactor its sign without a
			// separate term. For example, i = j = 0 yields rotate[1,1]*rotate[2,2] -
			// rotate[1,2]*rotate[2,1]. Only the 3x3 block is written, and the other entries keep
			// their starting values from getIdentityMatrix.
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					invRotate[j, i] = rotate[(i + 1) % 3, (j + 1) % 3] * rotate[(i + 2) % 3, (j + 2) % 3]
						- rotate[(i + 1) % 3, (j + 2) % 3] * rotate[(i + 2) % 3, (j + 1) % 3];
			// This is an expansion along row 0, since invRotate[k,0] holds the cofactor of
			// rotate[0,k].
			double determinant = rotate[0, 0] * invRotate[0, 0] + rotate[0, 1] * invRotate[1, 0] + rotate[0, 2] * invRotate[2, 0];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					invRotate[i, j] /= determinant;

			//combine
			m_matrix = t1 * rotate * t2;
			// t2 is the negation of t1, so t1*invRotate*t2 is exactly the inverse of t1*rotate*t2
			// whatever the multiplication convention.
			m_inverseMatrix = t1 * invRotate * t2;
		}
	}
}
