/*
 * Describes the region of a transformation result to compute and how far it may be scaled down.
 * MaximumResolution and Scaling each set the other, and both read Bounds and Planes, which must be
 * set first.
 */
using System;
using System.Drawing;
using calnera.browser.filter;
using calnera.data.transformation.geometry;
using Range = calnera.browser.filter.Range;

namespace calnera.data.transformation;

public class DataTransformationResultSubset
{
    public Rectangle Bounds { get; set; }
    public Range Planes { get; set; }
    
    /// <summary>
    /// Z runs from Planes.First up to an exclusive Planes.Last + 1, so planes 2 to 5 give Z from 2
    /// to 6.
    /// </summary>
    public BoxInt Volume => new BoxInt(Bounds.Left, Bounds.Top, Planes.First, Bounds.Right, Bounds.Bottom, Planes.Last + 1);
    
    public Range Channels { get; set; }
    public Range Frames { get; set; }

    public int MaximumResolution
    {
        get
        {
            return m_maximumResolution;
        }
        set
        {
            m_maximumResolution = value;
            // The factor fits the largest extent into the limit. Width 1000, height 500, planes 0
            // to 100 and a limit of 250 give min(0.25, 0.5, 2.5) = 0.25.
            m_scalingFactor = Math.Min(Math.Min((double)m_maximumResolution / Bounds.Width, 
                (double)m_maximumResolution / Bounds.Height), (double)m_maximumResolution / (Planes.Last - Planes.First));
            // A factor of 1 or more means no reduction, and -1 marks that case; a limit of 2000 on
            // the same data gives 2 and therefore -1.
            if (m_scalingFactor <= 0 || m_scalingFactor >= 1)
            {
                m_scalingFactor = -1;
            }
        }
    }

    public double Scaling
    {
        get
        {
            return m_scalingFactor;
        }
        set
        {
            m_scalingFactor = value;
            // This is the inverse of the setter above: a scaling of 0.25 on that data gives
            // ceil(max(250, 125, 25)) = 250.
            m_maximumResolution = (int) Math.Ceiling(Math.Max(Math.Max(Bounds.Width * m_scalingFactor, Bounds.Height * m_scalingFactor),
                (Planes.Last - Planes.First) * m_scalingFactor));
        }
    }
    
    public TripletDouble PerformedScaling { get; set; }

    public DataTransformationResultSubset()
    {
        PerformedScaling = new TripletDouble(1,1,1);
    }

    private int m_maximumResolution;
    private double m_scalingFactor;
}
