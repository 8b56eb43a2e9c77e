/*
 * Exposes Texture2DSettings (feature type, diameter, threshold and normalization) as filter
 * properties, starting from a diameter of 5, the edge feature and normalization on. Each setter
 * writes only on change and then clears the processing buffer. The filter reports work only for
 * step 4.
 */
using calnera.analysis.core;
using calnera.analysis.imageProcessing.processing;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.processing;
using calnera.processing.settings;

namespace calnera.analysis.imageToImage.filters;

public class Texture2DFilter :
    FullIntensityRangeImageToImageFilter
{
    public Texture2DFilter() :
        base(ImageToImageIdentifiers.Texture2DFilterId)
    {
        // Threshold is not set here and keeps whatever default the settings type gives it.
        m_settings = new Texture2DSettings
        {
            Diameter = 5,
            Feature = Texture2DFeatureType.Edge,
            Normalize = true
        };
    }
    
    public Texture2DFeatureType Feature
    {
        get => (m_settings as Texture2DSettings)!.Feature;
        set
        {
            // Comparing first avoids clearing cached results when the same feature is assigned
            // again.
            if (Feature != value)
            {
                (m_settings as Texture2DSettings)!.Feature = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public double Diameter
    {
        get => (m_settings as Texture2DSettings)!.Diameter;
        set
        {
            if (Diameter != value)
            {
                (m_settings as Texture2DSettings)!.Diameter = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Like the other setters, a Threshold change clears the processing buffer, so cached
    /// results are recomputed.
    /// </summary>
    public double Threshold
    {
        get => (m_settings as Texture2DSettings)!.Threshold;
        set
        {
            if (Threshold != value)
            {
                (m_settings as Texture2DSettings)!.Threshold = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public bool Normalize
    {
        get => (m_settings as Texture2DSettings)!.Normalize;
        set
        {
            if (Normalize != value)
            {
                (m_settings as Texture2DSettings)!.Normalize = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// Step 4 counts 10 units of work and all other steps count none, unlike
    /// ObjectnessMeasureFilter, which also weights step 2.
    /// </summary>
    public override double RequiredWorkAmount(Extent extent, int filterStep)
    {
        return filterStep switch
        {
            4 => 10,
            _ => 0
        };
    }
    
}
