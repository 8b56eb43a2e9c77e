/*
 * Describes what a transformation preview shows and where it is projected. The constructor points
 * a ProjectionInfo at the document's default image and at preview storage in a temporary document.
 * setProjectionScope then fills the X, Y, Z and T ranges and the source channels, either from the
 * scope's own bounds or from PreviewBounds, PreviewFrame and PreviewChannelRange, so those must be
 * set before the call. getBounds and getScaledBounds read the ranges back for one axis, in pixels
 * or scaled by pixel size. Only a change of the channel selection raises PreviewRangeChanged.
 */
using System.Drawing;
using calnera.browser.filter;
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.data.transformation.geometry;
// using calnera.data.transformation.interfaces; (not in this code base; nothing of it is used here)
using calnera.objectstore.math;

namespace calnera.data.transformation;

using projection;
using Range = calnera.browser.filter.Range;

public class DataTransformationPreviewRange
{
    public event EventHandler? PreviewRangeChanged;
    
    public DataTransformationRange OriginalRange
    {
        get
        {
            return m_originalRange;
        }
        set
        {
            // A value that equalsRange reports as equal is ignored. A real change drops the custom
            // channel selection, so PreviewChannelRange falls back to the default derived from
            // TransformedRange.
            if (m_originalRange.equalsRange(value))
            {
                return;
            }
            m_originalRange = value;
            m_customChannelRange = null;
        }
    }
    private DataTransformationRange m_originalRange;
    
    public ScopeDescription? TransformedRange { get; set; }
    
    /// <summary>
    /// Upper limit on the number of channels a preview projects; the default channel range and both
    /// convertToArray overloads truncate to it.
    /// </summary>
    public const int MaxPreviewChannels = 8;
    
    public ProjectionInfo ProjectionInfo => m_projectionInfo;
    private ProjectionInfo m_projectionInfo;
    public ProjectionStorage TargetStorage => m_projectionInfo.TargetStorage;
    
    public Size PreviewSize
    {
        get { return m_projectionInfo.PreviewSize; }
        set { m_projectionInfo.PreviewSize = value; }
    }
    
    public TripletDouble PerformedPreviewScaling { get; set; }
    
    public BoxInt? PreviewBounds { get; set; }

    public int PreviewFrame
    {
        get
        {
            return m_previewFrame;
        }
        set
        {
            m_previewFrame = value;
            // The frame index is zero-based, but the projection's T range is one-based and
            // inclusive, so frame 0 becomes the range 1 to 1.
            m_projectionInfo.RangeT = new projection.Range(value + 1, value + 1);
        }
    }
    private int m_previewFrame;
    /// <summary>
    /// Added to the Z start in getBounds and getScaledBounds; it is PreviewBounds.Lower.Z when the
    /// scope's own bounds are used and 0 otherwise.
    /// </summary>
    private int m_zOffset;
    
    public Range PreviewChannelRange
    {
        get
        {
            if (m_customChannelRange != null)
            {
                return m_customChannelRange;
            }
            if (TransformedRange == null)
            {
                return new Range(0, 0);
            }
            // The default selection is the first channels up to MaxPreviewChannels: 12 channels
            // give 0 to 7, and 3 give 0 to 2.
            return new Range(0, Math.Min(TransformedRange.Channels, MaxPreviewChannels) - 1);
        }
        set
        {
            // equalRange treats null as unequal, so the event fires for every assignment unless
            // the old and new selections are both non-null and match element by element.
            if (DataTransformationRangeExtensions.equalRange(m_customChannelRange, value))
            {
                return;
            }
            m_customChannelRange = value;
            PreviewRangeChanged?.Invoke(this, EventArgs.Empty);
        }
    }
    private Range? m_customChannelRange;
    
    public ProjectionAxis ProjectionAxis
    {
        get { return m_projectionInfo.ProjectionAxis; }
        set { m_projectionInfo.ProjectionAxis = value; }
    }

    public DataTransformationPreviewRange(calnera.browser.Document document)
    {
        m_projectionInfo = new ProjectionInfo();
        m_projectionInfo.Document = document;
        m_projectionInfo.ProjectionAxis = ProjectionAxis.XY;
        
        m_projectionInfo.SourceScope = document.ImageContainer.DefaultImage;
        m_projectionInfo.FullResolution = false;
        
        var projImage = new ScopeDescription("temporary", 1, m_projectionInfo.SourceScope.PixelType);
        var projDocument = Browser.DocumentHandler.createTemporaryDocument(projImage);

        m_projectionInfo.TargetStorage = ProjectionStorage.CreatePreviewStorage(projDocument);
        PerformedPreviewScaling = new TripletDouble(1,1,1);
    }

    public Rectangle getBounds(ProjectionAxis axis)
    {
        var bounds = new Rectangle(0,0,0,0);
        switch (axis)
        {
            case ProjectionAxis.YZ:
                // For YZ and XZ the rectangle's vertical axis is Z, shifted by m_zOffset; an axis
                // not listed returns an empty rectangle.
                bounds = new Rectangle(m_projectionInfo.RangeY.Start, m_projectionInfo.RangeZ.Start + m_zOffset,
                    (int)m_projectionInfo.RangeY.Size, (int)m_projectionInfo.RangeZ.Size);
                break;
            case ProjectionAxis.XZ:
                bounds = new Rectangle(m_projectionInfo.RangeX.Start, m_projectionInfo.RangeZ.Start + m_zOffset,
                    (int)m_projectionInfo.RangeX.Size, (int)m_projectionInfo.RangeZ.Size);
                break;
            case ProjectionAxis.XY:
                bounds = new Rectangle(m_projectionInfo.RangeX.Start, m_projectionInfo.RangeY.Start, 
                    (int)m_projectionInfo.RangeX.Size, (int)m_projectionInfo.RangeY.Size);
                break;
        }
        return bounds;
    }
    
    public calnera.objectstore.math.Rectangle2D getScaledBounds(ProjectionAxis axis)
    {
        var bounds = new Rectangle2D(0,0,0, 0);
        var scope = m_projectionInfo.SourceScope;
        // Stays empty when no source scope is set, for example after invalidateProjectionScope.
        if (scope == null)
        {
            return bounds;
        }
        
        switch (axis)
        {
            case ProjectionAxis.YZ:
                // Each start and size is multiplied by the pixel size on its own axis and rounded
                // to a whole number.
                bounds = new Rectangle2D(
                    (int)Math.Round(m_projectionInfo.RangeY.Start * scope.PixelSize.Y),
                    (int)Math.Round((m_projectionInfo.RangeZ.Start + m_zOffset) * scope.PixelSize.Z),
                    (int)Math.Round(m_projectionInfo.RangeY.Size * scope.PixelSize.Y),
                    (int)Math.Round(m_projectionInfo.RangeZ.Size * scope.PixelSize.Z));
                break;
            case ProjectionAxis.XZ:
                bounds = new Rectangle2D(
                    (int)Math.Round(m_projectionInfo.RangeX.Start * scope.PixelSize.X),
                    (int)Math.Round((m_projectionInfo.RangeZ.Start + m_zOffset) * scope.PixelSize.Z),
                    (int)Math.Round(m_projectionInfo.RangeX.Size * scope.PixelSize.X),
                    (int)Math.Round(m_projectionInfo.RangeZ.Size * scope.PixelSize.Z));
                break;
            case ProjectionAxis.XY:
                bounds = new Rectangle2D(
                    (int)Math.Round(m_projectionInfo.RangeX.Start * scope.PixelSize.X),
                    (int)Math.Round(m_projectionInfo.RangeY.Start * scope.PixelSize.Y), 
                    (int)Math.Round(m_projectionInfo.RangeX.Size * scope.PixelSize.X),
                    (int)Math.Round(m_projectionInfo.RangeY.Size * scope.PixelSize.Y));
                break;
        }
        return bounds;
    }
    
    public void invalidateProjectionScope()
    {
        m_projectionInfo.SourceScope = null;
    }
    
    /// <summary>
    /// Both branches read PreviewBounds, which must be set before this call.
    /// </summary>
    public void setProjectionScope(IImage5D scope, bool useScopeBounds)
    {
        m_projectionInfo.SourceScope = scope;
        if (useScopeBounds)
        {
            var r = scope.Bounds.Bounds2D;
            // A Rectangle's Right and Bottom lie one past the last pixel, while projection ranges
            // are inclusive, so Left 10 and Right 20 become 10 to 19.
            m_projectionInfo.RangeX = new projection.Range(r.Left, r.Right - 1);
            m_projectionInfo.RangeY = new projection.Range(r.Top, r.Bottom - 1);
            // Z and T cover the whole scope as one-based inclusive ranges, and the channels are
            // the first min(SizeC, 8) indices.
            m_projectionInfo.RangeZ = new projection.Range(1, scope.Bounds.SizeZ);
            m_projectionInfo.RangeT = new projection.Range(1, scope.Bounds.SizeT);
            m_projectionInfo.SourceChannels = convertToArray(scope.Bounds.SizeC);
            m_zOffset = PreviewBounds!.Lower.Z;
        }
        else
        {
            m_projectionInfo.RangeX = new projection.Range(PreviewBounds!.Lower.X, PreviewBounds.Upper.X - 1);
            m_projectionInfo.RangeY = new projection.Range(PreviewBounds!.Lower.Y, PreviewBounds.Upper.Y - 1);
            // PreviewBounds has a zero-based Z and an exclusive upper corner, so Lower.Z 2 and
            // Upper.Z 5 give the one-based range 3 to 5, which covers planes 2, 3 and 4.
            m_projectionInfo.RangeZ = new projection.Range(PreviewBounds!.Lower.Z + 1, PreviewBounds.Upper.Z);
            m_projectionInfo.RangeT = new projection.Range(PreviewFrame + 1, PreviewFrame + 1);
            m_projectionInfo.SourceChannels = convertToArray(PreviewChannelRange);
            m_zOffset = 0;
        }
    }

    /// <summary>
    /// Copies the range's channel indices in order and stops at MaxPreviewChannels, so the range 2
    /// to 11 yields 2 through 9.
    /// </summary>
    private uint[] convertToArray(Range range)
    {
        var array = new uint[Math.Min(MaxPreviewChannels, range.Count)];
        var index = 0;
        foreach (var c in range)
        {
            array[index++] = (uint)c;
            if (index >= MaxPreviewChannels)
            {
                break;
            }
        }
        return array;
    }
    
    /// <summary>
    /// Builds the indices 0 to count - 1, capped at MaxPreviewChannels, so a count of 3 gives 0, 1,
    /// 2 and a count of 20 gives 0 through 7.
    /// </summary>
    private uint[] convertToArray(int count)
    {
        count = Math.Min(MaxPreviewChannels, count);
        var array = new uint[count];
        for (var i = 0; i < count; ++i)
        {
            array[i] = (uint)i;
        }
        return array;
    }
}
