/*
 * Holds the part of a document's image that a transformation reads: channel, frame and plane
 * selections, the 2D bounds, and whether an analysis is used. Assigning Image resets every
 * selection to the image's full extent, so narrower selections must be set after it. The extension
 * methods compare two ranges field by field, and compare the selections element by element.
 */
using System.Drawing;
using calnera.browser;
using calnera.browser.filter;
using calnera.data.transformation.geometry;
using calnera.ImageAbstraction;
using Range = calnera.browser.filter.Range;

namespace calnera.data.transformation;

public class DataTransformationRange
{
    public Document Document { get; private set; }
    
    private IImage5D? scope;
    public IImage5D? Image
    {
        get
        {
            return scope;
        }
        set
        {
            scope = value;

            // Without an image every selection is empty and the bounds are zero.
            if (scope == null)
            {
                Channels = new Range();
                Frames = new Range();
                Planes = new Range();
                Bounds = new Rectangle();
            }
            else
            {
                // Selections are zero-based and inclusive, so SizeC 3 gives channels 0 to 2; a
                // size of 0 gives an empty range.
                if (scope.Bounds.SizeC > 0)
                {
                    Channels = new Range(0, scope.Bounds.SizeC - 1);
                }
                else
                {
                    Channels = new Range();
                }
                if (scope.Bounds.SizeZ > 0)
                {
                    Planes = new Range(0, scope.Bounds.SizeZ - 1);
                }
                else
                {
                    Planes = new Range();
                }
                if (scope.Bounds.SizeT > 0)
                {
                    Frames = new Range(0, scope.Bounds.SizeT - 1);
                }
                else
                {
                    Frames = new Range();
                }
                Bounds = scope.Bounds.Bounds2D;
            }
        }
    }
    
    /// <summary>
    /// The selected subset of channels
    /// </summary>
    public Range Channels { get; set; }
    
    /// <summary>
    /// The selected subset of frames
    /// </summary>
    public Range Frames { get; set; }
    
    /// <summary>
    /// The selected subset of z-frames
    /// </summary>
    public Range Planes { get; set; }
    
    /// <summary>
    /// The bounds of the image
    /// </summary>
    public Rectangle Bounds { get; set; }

    /// <summary>
    /// Flag if the DataTransformation is based on an analysis
    /// </summary>
    public bool UseAnalysis { get; set; }
    
    public DataTransformationRange()
    {
        // Document is left null here, and comparisons treat it as a null value.
        Document = null!;
        Image = null;
    }
    
    public DataTransformationRange (Document document, IImage5D? image)
    {
        Document = document;
        Image = image;
    }
    
    /// <summary>
    /// Creates a clone of the range. Note that the image will not be cloned. 
    /// </summary>
    public DataTransformationRange clone()
    {
        // The constructor sets Image and so resets the selections to their full extent; the
        // assignments that follow restore this range's own choices. The image object itself is
        // shared.
        var range = new DataTransformationRange(Document, Image);
        range.Channels = Channels; 
        range.Frames = Frames;
        range.Planes = Planes;
        range.Bounds = Bounds;
        range.UseAnalysis = UseAnalysis;
        return range;
    }
}

public static class DataTransformationRangeExtensions
{
    public static bool equalsRange(this DataTransformationRange? range1, DataTransformationRange? range2)
    {
        // A null on either side gives false, so two null ranges are not equal.
        if (range1 == null)
        {
            return false;
        }
        if (range2 == null)
        {
            return false;
        }
        if (! range1.Bounds.Equals(range2.Bounds))
        {
            return false;
        }
        // Document and image are compared with Equals here, whereas setSource compares them by
        // reference.
        if (! Equals(range1.Document, range2.Document))
        {
            return false;
        }
        if (! Equals(range1.Image, range2.Image))
        {
            return false;
        }
        if (! equalRange(range1.Channels, range2.Channels))
        {
            return false;
        }
        if (! equalRange(range1.Frames, range2.Frames))
        {
            return false;
        }
        if (! equalRange(range1.Planes, range2.Planes))
        {
            return false;
        }
        if (range1.UseAnalysis != range2.UseAnalysis)
        {
            return false;
        }
        return true;
    }

    public static bool equalRange(Range? r1, Range? r2)
    {
        // A null on either side gives false, even when both are null.
        if (r1 == null || r2 == null)
        {
            return false;
        }
        // Count, First and Last are early exits. The loop then checks every element in order, so
        // {0, 2, 3} and {0, 1, 3} differ at the second element.
        if (r1.Count != r2.Count)
        {
            return false;
        }
        if (r1.First != r2.First)
        {
            return false;
        }
        if (r1.Last != r2.Last)
        {
            return false;
        }

        var array = r1.ToArray();
        var i = 0;
        foreach (var c in r2)
        {
            if (array[i++] != c)
            {
                return false;
            }
        }
        return true;
    }
}
