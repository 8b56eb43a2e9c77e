/*
 * Shared base for the local mean and variance threshold filters; the shown subclasses only pass
 * their own thinning and local threshold values to the constructor. This class holds
 * MeanVarianceLocalThresholdBinarizerSettings and maps its properties onto them. Configure checks
 * those values against the pixel size before running.
 */
using System;

using calnera.analysis.core;
using calnera.processing;
using calnera.processing.settings;
using calnera.units;

namespace calnera.analysis.imageToImage.filters.threshold;

public abstract class MeanVarianceLocalThresholdFilterBase :
    ImageToImageFilter
{
    /// <summary>
    /// Largest kernel in pixels; Configure turns it into a maximum Diameter by multiplying it by
    /// the smallest pixel size.
    /// </summary>
    public const int MaxKernelSize = 255;
    
    protected MeanVarianceLocalThresholdFilterBase(
        double denoisingFactor,
        double minimumSignalStrength) :
        base(ImageToImageIdentifiers.MeanVarianceLocalThresholdFilterID)
    {
        m_settings = new MeanVarianceLocalThresholdBinarizerSettings
        {
            BrightObjects = true,
            DenoisingFactor = denoisingFactor * 2 - 1,
            MinimumSignalStrength = minimumSignalStrength,
            Diameter = 3,
            Binarize = false
        };
    }

    #region Filter Processing Properties

    public bool BrightObjects
    {
        get => (m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.BrightObjects;
        set
        {
            if (BrightObjects != value)
            {
                (m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.BrightObjects = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }
    
    /// <summary>
    /// Thinning is the 0..1 view of DenoisingFactor. The getter undoes 2x − 1, so a stored 0.1
    /// reads back as 0.55.
    /// </summary>
    public double Thinning
    {
        get => (((m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.DenoisingFactor + 1) / 2);
        set
        {
            if (Thinning != value)
            {
                (m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.DenoisingFactor = 2 * value - 1;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    public double Diameter
    {
        get => (m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.Diameter;
        set
        {
            if (Diameter != value)
            {
                (m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.Diameter = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }

    /// <summary>
    /// LocalThreshold reads and writes MinimumSignalStrength.
    /// </summary>
    public double LocalThreshold
    {
        get => (m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.MinimumSignalStrength;
        set
        {
            if (LocalThreshold != value)
            {
                (m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.MinimumSignalStrength = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }
    
    public bool Binarize
    {
        get => (m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.Binarize;
        set
        {
            if (Binarize != value)
            {
                (m_settings as MeanVarianceLocalThresholdBinarizerSettings)!.Binarize = value;
                CleanProcessingPropertiesBuffer();
            }
        }
    }
    
    #endregion

    public override OperationResult Configure(Extent extent, bool runsIn3D)
    {
        // In 3D, Z joins the minimum, so a finer Z spacing lowers both limits. For example, X = Y
        // = 0.2 in 2D gives a maximum Diameter of 255 × 0.2 = 51 and a minimum of 0.2.
        var minPixelSize = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
        if (runsIn3D)
            minPixelSize = Math.Min(minPixelSize, extent.PixelSize.Z);

        var maxDiameter = MaxKernelSize * minPixelSize;
        // The messages format the limits as micrometers. The checks run in order, and the first
        // failure is returned.
        if (Diameter > maxDiameter)
            return OperationResult.Error($"Diameter has to be equal to or less than {Length.Micrometers(maxDiameter).AsUnitValue().StringValue}");

        if (Diameter < minPixelSize)
            return OperationResult.Error($"Diameter has to be at least {Length.Micrometers(minPixelSize).AsUnitValue().StringValue}");
        
        if (Thinning is < 0 or > 1)
            return OperationResult.Error("Thinning has to be between 0 and 100 %.");
        
        if (LocalThreshold < 0)
            return OperationResult.Error("Local threshold has to be at least 0.");
        
        return OperationResult.Ok();
    }
}
