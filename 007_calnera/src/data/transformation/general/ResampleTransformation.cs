/*
 * Resamples data through the affine transformation base using an identity matrix. Two resamplings
 * are equal when their percentages and interpolation match.
 */
using imagecore.interop;
using calnera.data.transformation.geometry;

namespace calnera.data.transformation.general
{
	internal class ResampleTransformation: AffineDataTransformation
	{
		#region Constructors
		public ResampleTransformation(): base()
		{
			Description = "Resampling Data";
		}
		#endregion

		#region Transformation equals

		public override bool equalsTransformation(DataTransformation transformation)
		{
			if (transformation == null)
			{
				return false;
			}

			if (!(transformation is ResampleTransformation))
			{
				return false;
			}

			ResampleTransformation rt = (ResampleTransformation)transformation;
			// Percentages are compared as a triplet, one value per axis.
			if (!Percentage.EqualsTriplet(rt.Percentage))
			{
				return false;
			}

			if (Interpolation != rt.Interpolation)
			{
				return false;
			}

			return true;
		}
		#endregion

        #region Matrix
        protected override void initializeMatrices()
	    {
	        // The forward and inverse fields refer to the same identity matrix object.
	        m_inverseMatrix = m_matrix = TransformationMatrix.getIdentityMatrix();
	    }
        #endregion

    }
}
