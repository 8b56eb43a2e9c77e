using System;
using System.Drawing;
using System.Text;
using System.Collections.Generic;

using calnera.ImageAbstraction;
using calnera.browser.filter;
using Range = calnera.browser.filter.Range;

namespace calnera.data.transformation
{
  using geometry;
  using control.interaction;
  using util;

  /// <summary>Interface of image transformations to create scopes or alter data within existing one</summary>
  /// <remarks> <para>This abstract class defines the interface for DataTransformation. It allows to alter existing datasets or create new datasets from them.</para>
  ///           <para> A DataTransformation always requires a <see cref="DataTransformationRange"/> to define the data-region as the source for this DataTransformation.</para>
  ///           <para> Implementations are subjectet to share DataTransformationRanges, to allow partial combining datasets.</para>
  ///           <para> To allow working on a destination other then itself, the DataTransformation has two ways to define the target.</para>
  ///           <list type="bullet">
  ///             <item>The Method setTargetDocument will only set the document as target where the target scope should be added when run.</item>
  ///             <item>The Method setTargetScope will set the scope as target to work on.</item>
  ///           </list>
  /// </remarks>
  public abstract class DataTransformationBase : DataTransformation
  {

    #region Properties

    /// <summary>gets a short description of this transformation type</summary>
    /// <returns>a description</returns>
    public string Description { get; protected set; }

    /// <summary>
    /// Null until a transformation range has been set.
    /// </summary>
    public calnera.browser.Document SourceDocument
    {
      get
      {
        return m_sourceRange != null ? m_sourceRange.Document : null;
      }
    }

    /// <summary>Called whenever the Range for this Transformation has changed</summary>
    public void setTransformationRange(DataTransformationRange sourceRange)
    {
      // The input volume is rebuilt on every range change. Subclass overrides of
      // checkInitialization decide whether it is created.
      m_sourceRange = sourceRange;
      checkInitialization();

      if (m_initialized)
      {
        m_input = new ScopeVolumeData(m_sourceRange.Document, m_sourceRange.Image, m_sourceRange.Bounds,
                                      m_sourceRange.Planes, m_sourceRange.Frames, m_sourceRange.Channels);
      }
      else
      {
        m_input = null;
      }
    }

    public void setTransformationSubSet(DataTransformationResultSubset subset)
    {
      m_resultSubSet = subset;
    }

    public double ScaleX
    {
      get
      {
        // With no result subset, no scaling is performed, giving a factor of 1.
        return m_resultSubSet == null ? 1 : m_resultSubSet.PerformedScaling.X;
      }
    }

    public double ScaleY
    {
      get
      {
        return m_resultSubSet == null ? 1 : m_resultSubSet.PerformedScaling.Y;
      }
    }

    public double ScaleZ
    {
      get
      {
        return m_resultSubSet == null ? 1 : m_resultSubSet.PerformedScaling.Z;
      }
    }

    /// <summary>Called, when data for this transformation should be added to a given document.
    /// The Method setTargetDocument will only set the document as target where the target scope should be added when run</summary>
    /// <param name="document"> the traget document</param>
    public void setTargetDocument(calnera.browser.Document document)
    {
      m_targetDocument = document;
    }

    /// <summary>Called, when data for this transformation should be stored in a given scope container.
    /// The Method setTargetScope will set the scope as target to work on.</summary>
    /// <param name="targetScope"> the target scope </param>
    public void setTargetScope(IImage5D targetScope)
    {
      // Output is only created when the target document was set first, so setTargetDocument must
      // precede this call.
      m_targetScope = targetScope;

      if (m_targetDocument != null)
      {
        m_output = new ScopeVolumeData(m_targetDocument, m_targetScope);
      }
    }

    /// <summary>(re)checks whether the DataTransformation was set up correctly. Overall method for overwriting checkInitialization per subclass</summary>
    protected virtual void checkInitialization()
    {
      m_initialized = (m_sourceRange != null) && (m_sourceRange.Document != null) && (m_sourceRange.Image != null);
    }

    /// <summary>checks whether the DataTransformation was set up correctly. Additionally validates Subtype specific parameters</summary>
    /// <param name="error">an error message containing all errors</param>
    /// <returns>true, if this transformating was setup correctly</returns>
    public bool validateArguments(StringBuilder error)
    {
      bool valid = validateSources(error);
      // Non-short-circuit AND, so parameter errors are collected even when the sources are already
      // invalid.
      valid &= validateParameters(error);

      return valid;
    }

    /// <summary>Validate if the source properties are valid as a dependency for the transformation</summary>
    /// <param name="error">the error log for source property validation errors</param>
    /// <returns>true if properties are valid as a dependency</returns>
    public virtual bool validateSources(StringBuilder error)
    {
      if (!m_initialized)
      {
        error.AppendLine("Source data transformation range has to be set first.");
        return false;
      }

      bool valid = true;

      if (m_sourceRange.Bounds.Width == 0 || m_sourceRange.Bounds.Height == 0)
      {
        error.AppendLine("Invalid source bounds.");
        valid = false;
      }

      if (m_sourceRange.Planes == null || m_sourceRange.Planes.Count == 0)
      {
        error.AppendLine("Invalid plane range.");
        valid = false;
      }

      if (m_sourceRange.Frames == null || m_sourceRange.Frames.Count == 0)
      {
        error.AppendLine("Invalid time range.");
        valid = false;
      }

      if (m_sourceRange.Channels == null || m_sourceRange.Channels.Count == 0)
      {
        error.AppendLine("Invalid channel range.");
        valid = false;
      }

      return valid;
    }

    /// <summary>Validate the parameters of the transformation subclasses</summary>
    /// <param name="error">the error log for parameter validation errors</param>
    /// <returns>true if the parameters are valid</returns>
    public abstract bool validateParameters(StringBuilder error);

    #endregion

    #region Methods

    /// <summary>used to store meta-data to generated scope</summary>
    /// <param name="entry">container for parameters to be stored in the tiff image</param>
    public abstract void fillAuditTrailEntry(imagecore.interop.AuditTrailEntry entry);

    /// <summary>apply transformation reoutines changing the size of the images</summary>
    public abstract calnera.ImageAbstraction.ScopeDescription transformRange();

    /// <summary>apply transformation reoutines</summary>
    /// <param name="monitor">used to decribe the progress</param>
    public abstract void run(IProgressMonitor monitor);

    /// <summary>Compares this transformation with a transformation for equal properties</summary>
    /// <param name="transformation">the transformation to compare with</param>
    /// <returns>true, if the transformations have the same properties</returns>
    public abstract bool equalsTransformation(DataTransformation transformation);

    /// <summary>
    /// Shrinks bounds and enlarges pixel size in place by the subset scaling. Sizes never exceed
    /// the original extent. With updatePerformedScaling set, each size is raised to at least
    /// MaximumResolution and the achieved ratio is stored. Otherwise the stored ratio is reused and
    /// the minimum is 1.
    /// </summary>
    internal static void ScaleBounds(BoxInt bounds, TripletDouble pixelSize, DataTransformationResultSubset subset, bool updatePerformedScaling)
    {
      // A negative scaling marks none or dynamic scaling.
      if (subset.Scaling < 0)
      {
        // none or dynamic -> do not adopt anything
        return;
      }

      int w, h, d;

      if (updatePerformedScaling)
      {
        // Example: width 1000 at scaling 0.25 with MaximumResolution 512 gives max(512, 250) =
        // 512, then min(1000, 512) = 512, so sw = 0.512.
        w = Math.Min(bounds.Width, Math.Max(subset.MaximumResolution, (int)Math.Round(bounds.Width * subset.Scaling)));
        h = Math.Min(bounds.Height, Math.Max(subset.MaximumResolution, (int)Math.Round(bounds.Height * subset.Scaling)));
        d = Math.Min(bounds.Depth, Math.Max(subset.MaximumResolution, (int)Math.Round(bounds.Depth * subset.Scaling)));
      }
      else
      {
        w = Math.Min(bounds.Width, Math.Max(1, (int)Math.Round(bounds.Width * subset.PerformedScaling.X)));
        h = Math.Min(bounds.Height, Math.Max(1, (int)Math.Round(bounds.Height * subset.PerformedScaling.Y)));
        d = Math.Min(bounds.Depth, Math.Max(1, (int)Math.Round(bounds.Depth * subset.PerformedScaling.Z)));
      }

      // A zero-sized dimension divides by zero here. The ratio uses the rounded size, so the pixel
      // size matches the integer extent.
      double sw = (double)w / (double)(bounds.Width);
      double sh = (double)h / (double)(bounds.Height);
      double sd = (double)d / (double)(bounds.Depth);

      double pw = pixelSize.X / sw;
      double ph = pixelSize.Y / sh;
      double pd = pixelSize.Z / sd;

      // The lower corner is scaled and the upper corner is derived from the new size, so the
      // extent is exactly w, h and d.
      bounds.Lower.X = (int)Math.Round((double)bounds.Lower.X * sw);
      bounds.Lower.Y = (int)Math.Round((double)bounds.Lower.Y * sh);
      bounds.Lower.Z = (int)Math.Round((double)bounds.Lower.Z * sd);
      bounds.Upper.X = bounds.Lower.X + w;
      bounds.Upper.Y = bounds.Lower.Y + h;
      bounds.Upper.Z = bounds.Lower.Z + d;

      pixelSize.X = pw;
      pixelSize.Y = ph;
      pixelSize.Z = pd;

      if (updatePerformedScaling)
      {
        subset.PerformedScaling = new TripletDouble(sw, sh, sd);
      }
    }

    /// <summary>
    /// Applies the performed scaling to a region's volume and 2D bounds, then pushes the result to
    /// the region. This relies on PerformedScaling having been set earlier.
    /// </summary>
    internal static void ScaleTransformationRegion(ScopeVolumeData region, DataTransformationResultSubset subset)
    {
      if (subset.Scaling < 0)
      {
        // none or dynamic -> do not adopt anything
        return;
      }

      System.Drawing.Rectangle bounds = region.ScopeBounds;
      var outer = region.Volume;
      var pixelSize = region.PixelSize;
      var z = region.Z;

      // The width and height are captured before ScaleBounds changes the volume, so the later
      // ratio is new size over old size.
      double w = region.Width;
      double h = region.Height;

      double s = 1;

      // The volume and pixel size are changed in place, which is why region.Width reads the scaled
      // value afterwards.
      ScaleBounds(outer, pixelSize, subset, false);
      bounds = new System.Drawing.Rectangle((int)Math.Round((double)bounds.X * (double)region.Width / w), (int)Math.Round((double)bounds.Y * (double)region.Height / h),
                                            (int)Math.Round((double)bounds.Width * (double)region.Width / w), (int)Math.Round((double)bounds.Height * (double)region.Height / h));
      // The Z step factor is the inverse of the Z scaling. For example, a Z scaling of 0.5 gives s
      // = 2.
      s = 1 / subset.PerformedScaling.Z;

      // finally update the associated container
      region.updateScalingInformation(bounds, s, z);
    }

    /// <summary>
    /// Treats the subset as indices into origin and returns the selected origin values.
    /// Out-of-range indices are dropped silently. For example, origin [4, 7, 9] with subset [2, 5]
    /// gives [9].
    /// </summary>
    internal static Range ExtractRange(Range origin, Range subset)
    {
      List<int> channels = new List<int>();

      foreach (int c in subset)
      {
        if (c >= 0 && c < origin.Count)
        {
          channels.Add(origin[c]);
        }
      }

      return new Range(channels);
    }

    #endregion

    #region Members

    /// <summary>Contains information about the needed source data for this transformation</summary>
    protected DataTransformationRange m_sourceRange;

    /// <summary>Defines the result dataset size and thus scaling and output formats</summary>
    protected DataTransformationResultSubset m_resultSubSet = null;

    /// <summary>Defines the target document where the new scope shall be placed</summary>
    protected calnera.browser.Document m_targetDocument = null;

    /// <summary>Defines the target scope where the result data shall be stored into</summary>
    protected IImage5D m_targetScope = null;

    /// <summary>Defines whether the transformation was initialized with a valid source range</summary>
    protected bool m_initialized;

    /// <summary>The input data to work on</summary>
    protected ScopeVolumeData m_input;

    /// <summary>The output data to write to</summary>
    protected ScopeVolumeData m_output;

    #endregion

    #region Constructors

    /// <summary>Constructor of the class</summary>
    protected DataTransformationBase()
    {
    }

    #endregion
  }
}
