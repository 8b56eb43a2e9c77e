/*
 * Resamples a 3D image stack through a 4x4 affine matrix pair that a subclass builds in
 * initializeMatrices. transformRange must run after the source range is set. It builds the
 * matrices, then sizes the output either for the whole transformed volume or, when a result subset
 * is set, for that subset alone. Along the way it composes extra translations into m_matrix and
 * m_inverseMatrix so that the output grid starts at plane zero and at a rounded pixel origin. run
 * then needs those matrices and an output scope, and hands the forward matrix, input, output and
 * interpolation to an AffineTransformation that does the resampling.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using calnera.alignment;
using calnera.data.transformation.util;
using calnera.geometry.transformation;
using calnera.ImageAbstraction;
// using calnera.Units; (not in this code base; nothing of it is used here)
using imagecore.interop;

namespace calnera.data.transformation.geometry
{
  // *******************************************************************************************************************
  /// <summary>A <see cref="DataTransformation"/> applying a 3D affine transformation.</summary>
  // -------------------------------------------------------------------------------------------------------------------
  abstract class AffineDataTransformation : DataTransformationBase
  {
    /// <summary>
    /// Forward mapping from source to output physical coordinates; transformRange composes
    /// translations onto it from the left, so it is only final after that call.
    /// </summary>
    protected TransformationMatrix m_matrix = null;
    /// <summary>
    /// Kept as the inverse of m_matrix: each translation composed onto m_matrix from the left is
    /// composed here, negated, from the right.
    /// </summary>
    protected TransformationMatrix m_inverseMatrix = null;

    public InterpolationMode Interpolation { get; set; }
    /// <summary>
    /// Per-axis resampling factor applied to the voxel size derived in createFullScopeDescription;
    /// the voxel size is divided by it, so 2 doubles the pixel count along that axis and 0.5 halves
    /// it.
    /// </summary>
    public TripletDouble Percentage { get; set; }
    
    /// <summary>Initialize the two 4x4 transformation matrices m_matrix und m_inverseMatrix.</summary>
    protected abstract void initializeMatrices();
    
    // *****************************************************************************************************************
    #region Constructor
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    protected AffineDataTransformation()
    {
      // The defaults give linear interpolation and factors of 1, which leave the derived voxel
      // size unchanged.
      Interpolation = InterpolationMode.INTER_LINEAR;
      Percentage = new TripletDouble(1, 1, 1);
    }
    #endregion
    
    // *****************************************************************************************************************
    #region Overriden DataTransformation methods
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override bool validateSources(StringBuilder error)
    {
      if (!base.validateSources(error))
        return false;
      
      // Only a contiguous ascending plane list passes: previousPlane starts one below the first
      // plane so the first iteration passes, and each later plane must be exactly one above its
      // predecessor. Planes 3,4,5 pass; 3,5 or 5,4 fail.
      bool validPlaneRange = true;
      int previousPlane = m_sourceRange.Planes.First - 1;
      foreach (int plane in m_sourceRange.Planes)
      {
        if (previousPlane + 1 != plane)
        {
          validPlaneRange = false;
          break;
        }
        previousPlane = plane;
      }
      if (validPlaneRange)
        return true;

      error.AppendLine("This transformation only supports a plane range in the form \"min - max\".");
      return false;
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override bool validateParameters(StringBuilder error)
    {
      // The affine base itself has no parameters to check, so it accepts whatever is set.
      return true;
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override void fillAuditTrailEntry(AuditTrailEntry entry)
    {
      entry.AddProperty("Interpolation", new InterpolationModeEnumConverter().ConvertToInvariantString(Interpolation));
      // The factors are logged as percentages, so a Percentage of 0.5 is recorded as 50.
      TripletDouble resamplingFactors = new TripletDouble(
        Percentage.X * 100,
        Percentage.Y * 100,
        Percentage.Z * 100);
      entry.AddProperty("Resampling factors", resamplingFactors.ToString("%"));//relative resolution change
    }
    // -----------------------------------------------------------------------------------------------------------------
    /// <summary>Determine the size and pixelsize of the transformation result.</summary>
    // -----------------------------------------------------------------------------------------------------------------
    public override ScopeDescription transformRange()
    {
      // m_initialized must already be set from the source range; the matrices are then rebuilt
      // before the scope helpers compose translations onto them.
      if (!m_initialized)
        throw new Exception("Source data transformation range has to be set first.");

      // create transformation matrices
      initializeMatrices();
      
      // Without a result subset, the whole transformed volume becomes the output; with one, the
      // full scope is computed first and then cut down to the subset.
      if (m_resultSubSet == null)
        return createFullScopeDescription();
      else
        return createSubsetScopeDescription();
    }
    #endregion

    // *****************************************************************************************************************
    #region Helpers
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    internal ScopeDescription createFullScopeDescription()
    {
      // input volume in actual coordinates (not pixel coordinates)
      BoxDouble innerInputVolume = new BoxDouble();
      // Subtracting half a pixel from an index gives the lower edge of that pixel in physical
      // units. Rectangle.Right and Bottom are exclusive, so Right - 0.5 is the upper edge of the
      // last column, while Planes.Last is the last plane itself and needs +0.5. Example: Left 0,
      // Right 100 and pixel size 0.2 span -0.1 to 19.9.
      innerInputVolume.Lower.X = (m_sourceRange.Bounds.Left - 0.5) * m_sourceRange.Image.PixelSize.X;
      innerInputVolume.Lower.Y = (m_sourceRange.Bounds.Top - 0.5) * m_sourceRange.Image.PixelSize.Y;
      innerInputVolume.Lower.Z = (m_sourceRange.Planes.First - 0.5) * m_sourceRange.Image.PixelSize.Z;
      innerInputVolume.Upper.X = (m_sourceRange.Bounds.Right - 0.5) * m_sourceRange.Image.PixelSize.X;
      innerInputVolume.Upper.Y = (m_sourceRange.Bounds.Bottom - 0.5) * m_sourceRange.Image.PixelSize.Y;
      innerInputVolume.Upper.Z = (m_sourceRange.Planes.Last + 0.5) * m_sourceRange.Image.PixelSize.Z;
      
      // transformed input volume in actual coordinates
      BoxDouble rotatedInputVolume = m_matrix.transformBox(innerInputVolume);
      // The bounding box of the transformed input is shifted back by half a pixel, undoing the
      // half-pixel offset used to build the input box.
      rotatedInputVolume.Lower.X += 0.5 * m_sourceRange.Image.PixelSize.X;
      rotatedInputVolume.Lower.Y += 0.5 * m_sourceRange.Image.PixelSize.Y;
      rotatedInputVolume.Lower.Z += 0.5 * m_sourceRange.Image.PixelSize.Z;
      rotatedInputVolume.Upper.X += 0.5 * m_sourceRange.Image.PixelSize.X;
      rotatedInputVolume.Upper.Y += 0.5 * m_sourceRange.Image.PixelSize.Y;
      rotatedInputVolume.Upper.Z += 0.5 * m_sourceRange.Image.PixelSize.Z;

      // size of input and output volume in voxels
      long inPixelCount = (long)m_sourceRange.Bounds.Width *
                          (long)m_sourceRange.Bounds.Height * m_sourceRange.Planes.Count;
      double inVolume = innerInputVolume.Width * innerInputVolume.Height * innerInputVolume.Depth;
      double outVolume = rotatedInputVolume.Width * rotatedInputVolume.Height * rotatedInputVolume.Depth;

      ulong outPixelCount = (ulong)Math.Round((ulong)inPixelCount / inVolume * outVolume);
      
      TripletDouble maxVoxelSize;
      
      // The per-axis voxel counts are scaled by the matrix's scaling part, and their product,
      // origOutPixelCount, is the upper reference for the size search below.
      TripletDouble outDims = new TripletDouble(m_sourceRange.Bounds.Width, m_sourceRange.Bounds.Height, m_sourceRange.Planes.Count);
      outDims = m_matrix.transformScalingVector(outDims);
      ulong origOutPixelCount = (ulong)Math.Round(outDims.X * outDims.Y * outDims.Z);
      
      // Dividing the transformed extents by the scaled input voxel sizes gives per-axis pixel
      // counts whose product, minInPixelCount, is the lower reference.
      TripletDouble inVoxels = new TripletDouble(m_sourceRange.Image.PixelSize.X, m_sourceRange.Image.PixelSize.Y, m_sourceRange.Image.PixelSize.Z);
      inVoxels = m_matrix.transformScalingVector(inVoxels);
      TripletDouble minInPixels = new TripletDouble(rotatedInputVolume.Width / inVoxels.X,                                        // minimum size (e.g. #pixels in x after
                                                      rotatedInputVolume.Height / inVoxels.Y,                                      // transformation
                                                      rotatedInputVolume.Depth / inVoxels.Z);
      ulong minInPixelCount = (ulong)Math.Round(minInPixels.X * minInPixels.Y * minInPixels.Z);
      
      //find the maximum pixel dimensions of the output volume such that its number of voxels is between the extreme cases - minPixels and maxPixels.

      if (outPixelCount >= origOutPixelCount)
        maxVoxelSize = new TripletDouble(rotatedInputVolume.Width / outDims.X, rotatedInputVolume.Height / outDims.Y, rotatedInputVolume.Depth / outDims.Z);
      else
      {
        // When the estimate reaches origOutPixelCount, the voxel size is simply the extent over
        // outDims. Otherwise r places the estimate between minInPixelCount and origOutPixelCount
        // and rr is its cube root. The loop grows every axis linearly from minInPixels toward
        // outDims by f, stepping 0.01 from r, and stops at the first size whose product exceeds
        // the estimate or when f reaches rr. Example: min 1000, orig 9000 and estimate 2000 give r
        // 0.125 and rr 0.5.
        double r = (float) (outPixelCount - minInPixelCount) / (float) (origOutPixelCount - minInPixelCount);
        double rr = (float) Math.Pow(r, 1d/3d);

        double scaleFactorX = outDims.X - minInPixels.X;
        double scaleFactorY = outDims.Y - minInPixels.Y;
        double scaleFactorZ = outDims.Z - minInPixels.Z;

        TripletDouble newPixels = new TripletDouble(minInPixels.X, minInPixels.Y, minInPixels.Z);
        for (double f = r; f < rr; f += 0.01)
        {
          newPixels.X = minInPixels.X + f * scaleFactorX;
          newPixels.Y = minInPixels.Y + f * scaleFactorY;
          newPixels.Z = minInPixels.Z + f * scaleFactorZ;
          double t = newPixels.X * newPixels.Y * newPixels.Z; 
          if (t > outPixelCount )          
            break;
        }
        // newPixels holds the last size the loop tried, so the voxel size is the transformed
        // extent divided by it.
        maxVoxelSize = new TripletDouble(rotatedInputVolume.Width / newPixels.X, rotatedInputVolume.Height / newPixels.Y, rotatedInputVolume.Depth / newPixels.Z);
      }
      // Percentage refines the resolution per axis; for example, a voxel size of 0.4 with
      // Percentage.X 2 becomes 0.2.
      maxVoxelSize.X /= Percentage.X;
      maxVoxelSize.Y /= Percentage.Y;
      maxVoxelSize.Z /= Percentage.Z;

      // The output starts at plane zero, so a nonzero lower z is removed by translating m_matrix
      // down by it, with the opposite translation appended to m_inverseMatrix; the box is then
      // moved to start at 0.
      if (rotatedInputVolume.Lower.Z != 0)
      {
        // transform only in positive z direction
        TransformationMatrix toZeroMatrix = TransformationMatrix.getTranslationMatrix(0, 0, -rotatedInputVolume.Lower.Z);
        TransformationMatrix toZeroInverseMatrix = TransformationMatrix.getTranslationMatrix(0, 0, rotatedInputVolume.Lower.Z);

        m_matrix = toZeroMatrix * m_matrix;
        m_inverseMatrix = m_inverseMatrix * toZeroInverseMatrix;

        rotatedInputVolume.Upper.Z -= rotatedInputVolume.Lower.Z;
        rotatedInputVolume.Lower.Z = 0;
      }

      // The half-source-pixel shift is applied only on the axes whose factor exceeds 1; the other
      // axes get a zero offset.
      if (Percentage.X > 1 || Percentage.Y > 1 || Percentage.Z > 1)
      {
        //transform the result to have voxels at the upper half -> the result is the same as with the calculation of UP_SAMPLE_FACTORS
        double off_x = (Percentage.X > 1) ? m_sourceRange.Image.PixelSize.X * 0.5f : 0.0;
        double off_y = (Percentage.Y > 1) ? m_sourceRange.Image.PixelSize.Y * 0.5f : 0.0;
        double off_z = (Percentage.Z > 1) ? m_sourceRange.Image.PixelSize.Z * 0.5f : 0.0;

        TransformationMatrix toMiddleMatrix = TransformationMatrix.getTranslationMatrix(off_x, off_y, off_z);
        TransformationMatrix toMiddleInverseMatrix = TransformationMatrix.getTranslationMatrix(-off_x, -off_y, -off_z);

        m_matrix = toMiddleMatrix * m_matrix;
        m_inverseMatrix = m_inverseMatrix * toMiddleInverseMatrix;
      }
      // number of pixels in output
      int outputWidth = (int)Math.Max(1, Math.Round(rotatedInputVolume.Width / maxVoxelSize.X));
      // Each count is rounded and kept at least 1, so a flat box still yields one pixel on that
      // axis.
      int outputHeight = (int)Math.Max(1, Math.Round(rotatedInputVolume.Height / maxVoxelSize.Y));
      int outputDepth = (int)Math.Max(1, Math.Round(rotatedInputVolume.Depth / maxVoxelSize.Z));

      //adjust the new voxel-sizes respective to the number of voxels - to fit the output volume exactly
      maxVoxelSize.X = rotatedInputVolume.Width / outputWidth;
      // The voxel size is refitted so that count times size equals the extent exactly; for
      // example, extent 10 and size 0.3 give round(33.3) = 33 pixels and a size of 10/33 ≈ 0.303.
      maxVoxelSize.Y = rotatedInputVolume.Height / outputHeight;
      maxVoxelSize.Z = rotatedInputVolume.Depth / outputDepth;

      // shift origin of output to [0, 0, 0]
      double left = (rotatedInputVolume.Lower.X / maxVoxelSize.X);
      double top = (rotatedInputVolume.Lower.Y / maxVoxelSize.Y);

      // create top-left point (in pixel)
      Rectangle rectangle;
      // The lower x and y, expressed in output voxels, are rounded to give the rectangle origin.
      // The remainder, converted back to physical units below, is how far the grid sits from that
      // whole-pixel origin. Example: Lower.X 2.45 with voxel size 0.5 gives 4.9, origin 5 and a
      // remainder of -0.05.
      rectangle = new Rectangle((int) Math.Round(left), (int) Math.Round(top), outputWidth, outputHeight);

      left = (left - rectangle.Left) * maxVoxelSize.X;
      top = (top - rectangle.Top) * maxVoxelSize.Y;
      
      //correct origin -> offset transformation matrix
      if (Math.Abs(left) != 0 || Math.Abs(top) != 0)
      {
        // Translating by minus the remainder moves the transformed data so that the rounded origin
        // falls on an output pixel boundary; the example above shifts x by +0.05.
        TransformationMatrix toOriginMatrix = TransformationMatrix.getTranslationMatrix(-left, -top, 0);
        TransformationMatrix toOriginInverseMatrix = TransformationMatrix.getTranslationMatrix(left, top, 0);

        m_matrix = toOriginMatrix * m_matrix;
        m_inverseMatrix = m_inverseMatrix * toOriginInverseMatrix;
      }


      // The result keeps the source channels, pixel type and frames, and takes its planes,
      // rectangle and refitted voxel size from the calculation above.
      ScopeDescription result = new ScopeDescription("temporary",
                                                      m_sourceRange.Channels.Count,
                                                      m_sourceRange.Image.PixelType,
                                                      m_sourceRange.Frames.Count,
                                                      outputDepth,
                                                      rectangle);
      result.SetPixelSize(maxVoxelSize.X, maxVoxelSize.Y, maxVoxelSize.Z);
      return result;
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    internal ScopeDescription createSubsetScopeDescription()
    {
      // Computing the full scope first also composes the z and origin translations into the
      // matrices; the subset is then expressed in that output grid.
      ScopeDescription result = createFullScopeDescription();
      
      // outer bounding box for subset volume (in target pixel coordinates)
      BoxInt subsetOuterVolume = m_resultSubSet.Volume;
      TripletDouble targetPixelSize = new TripletDouble(result.PixelSize.X, result.PixelSize.Y, result.PixelSize.Z);
      // ScaleBounds receives the subset volume and the target pixel size before both are read for
      // the result bounds, planes and pixel size.
      ScaleBounds(subsetOuterVolume, targetPixelSize, m_resultSubSet, true);

      result.Bounds = new Rectangle(subsetOuterVolume.Lower.X, subsetOuterVolume.Lower.Y, subsetOuterVolume.Width, subsetOuterVolume.Height);
      result.Planes = subsetOuterVolume.Depth;
      result.Frames = m_resultSubSet.Frames.Count;
      result.Channels = m_resultSubSet.Channels.Count;
      result.SetPixelSize(targetPixelSize.X, targetPixelSize.Y, targetPixelSize.Z);

      // A subset that starts above plane zero is moved down to plane zero by its lower plane times
      // the output z voxel size; for example, plane 4 at 0.5 gives a shift of 2.0.
      int zOffset = subsetOuterVolume.Lower.Z;
      
      if (zOffset != 0)
      {
        double off = result.PixelSize.Z * zOffset;
        TransformationMatrix toZeroMatrix = TransformationMatrix.getTranslationMatrix(0, 0, -off);
        TransformationMatrix toZeroInverseMatrix = TransformationMatrix.getTranslationMatrix(0, 0, off);
        m_matrix = toZeroMatrix * m_matrix;
        m_inverseMatrix = m_inverseMatrix * toZeroInverseMatrix;
        subsetOuterVolume.Upper.Z -= zOffset;
        subsetOuterVolume.Lower.Z = 0;
      }

      //enforce new data restrictions for channel etc.
      restrictTransformationRange();

      // determine actual source volume (in source pixel coordinates) necessary for transformation to fill subset outer volume
      BoxInt sourceVolume = new BoxInt(m_sourceRange.Bounds.Left, m_sourceRange.Bounds.Top, m_sourceRange.Planes.Min(), m_sourceRange.Bounds.Right, m_sourceRange.Bounds.Bottom, m_sourceRange.Planes.Max() + 1);
      // The source box uses Planes.Max() + 1 as an exclusive upper plane, like Bounds.Right and
      // Bottom. The inverse matrix maps the subset, from target pixel size to source pixel size,
      // back to the source region it needs.
      BoxInt requiredVolume = m_inverseMatrix.transformBox(subsetOuterVolume, targetPixelSize, new TripletDouble(m_sourceRange.Image.PixelSize.X, m_sourceRange.Image.PixelSize.Y, m_sourceRange.Image.PixelSize.Z));
      // The required box is grown by 32 whenever previewExpansionRequired returns true, which is
      // the base default, and is then intersected with the source box.
      if (previewExpansionRequired())
        requiredVolume = requiredVolume.Expand(32);
      BoxInt intersection = sourceVolume.Intersection(requiredVolume);
      
      // m_input is replaced with only that intersected region, using m_sourceRange's frames and
      // channels as they stand after restrictTransformationRange.
      m_input = new ScopeVolumeData(m_sourceRange.Document, m_sourceRange.Image, intersection, m_sourceRange.Frames, m_sourceRange.Channels);

      // translate transformation region (from target pixel coordinates) into source pixel coordinates 
      ScaleTransformationRegion(m_input, m_resultSubSet);

      return result;
    }
    // -----------------------------------------------------------------------------------------------------------------
    /// <summary>Determine whether the region which has to be transformed has to extended in order to aleviate preview artifacts.</summary>
    // -----------------------------------------------------------------------------------------------------------------
    internal virtual bool previewExpansionRequired()
    {
      // The base class always asks for the 32-pixel margin; an override can turn it off.
      return true;
    }
    // -----------------------------------------------------------------------------------------------------------------
    /// <summary>Restrict the channels and frames of the source range to those of the result subset.</summary>
    // -----------------------------------------------------------------------------------------------------------------
    internal virtual void restrictTransformationRange()
    {
      // A clone is changed rather than m_sourceRange itself, and the restricted range is then
      // applied through setTransformationRange.
      DataTransformationRange modifiedRange = m_sourceRange.clone();
      modifiedRange.Channels = ExtractRange(m_sourceRange.Channels, m_resultSubSet.Channels);
      modifiedRange.Frames = ExtractRange(m_sourceRange.Frames, m_resultSubSet.Frames);
      setTransformationRange(modifiedRange);
    }
    #endregion
    
    // *****************************************************************************************************************
    #region Execution
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    public override void run(IProgressMonitor monitor)
    {
      // Together these checks enforce the call order: first a source range and an output scope,
      // then transformRange, which builds the matrices.
      if (!m_initialized || m_output == null)
        throw new Exception("Source data transformation range and target scope have to be set first.");
      
      if (null == m_matrix || null == m_inverseMatrix)
        throw new Exception("Matrices have not been initialized.");

      transform(monitor);
      
      // Done is reached only after transform returns normally.
      monitor.Done();
    }
    // -----------------------------------------------------------------------------------------------------------------
    // -----------------------------------------------------------------------------------------------------------------
    protected virtual void transform(IProgressMonitor monitor)
    {
      TransformationMatrix matrix = m_matrix;
      RegistrationTransformation transformation = new RegistrationTransformation();
      // Only the top three rows of the 4x4 matrix are used: the 3x3 block becomes the linear part
      // and the fourth column the offset, so the bottom row is not passed on.
      for (int r = 0; r < 3; r++) {
        for (int c = 0; c < 3; c++) {
          transformation.Matrix[r, c] = matrix[r, c];
          }

        transformation.Offset[r] = matrix[r, 3];
      }
      
      // The composed forward matrix, including each translation added in transformRange, drives
      // the resampling of m_input into m_output.
      AffineTransformation affine = new AffineTransformation(transformation);
      affine.setSource(m_input);
      affine.setOutput(m_output);
      affine.setInterpolationMode(Interpolation);
      affine.setDescription(Description);
      affine.run(monitor);
    }
    #endregion
  }
}
