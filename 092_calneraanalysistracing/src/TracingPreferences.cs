/*
 * Gives static access to persisted tracing parameters. PreferencesNode fetches the preferences
 * root node named by TRACING_PREFERENCES on first use and caches it. Each property reads its value
 * under its own name with a built-in default and writes back through the same node. The two
 * percentile setters clamp to the range 0 to 1. Writing MaxNumSmoothIterations or
 * SimplificationThresholdRate also raises the static PropertyChanged event.
 */
using System;
using System.ComponentModel;
using calnera.browser.preferences;

namespace calnera.analysis.tracing;

public static class TracingPreferences
{
    public const string TRACING_PREFERENCES = "calnera.analysis.Tracing";
    private static IPreferencesNode m_preferenceNode;

    public static IPreferencesNode PreferencesNode
    {
        get
        {
            // A failed lookup returns null without caching anything, so the next access tries the
            // service again.
            if (m_preferenceNode == null)
            {
                try
                {
                    m_preferenceNode = Browser.PreferencesService.getPreferencesRootNode(TRACING_PREFERENCES);
                }
                catch
                {
                    return null;
                }
            }
            return m_preferenceNode;
        }
    }
    /// <summary>
    /// A fraction with default 0.8. A write of 1.5 is stored as 1.0, and a write of -0.2 as 0.0.
    /// </summary>
    public static double MinThresholdPercentile
    {
        get => PreferencesNode.getDouble(nameof(MinThresholdPercentile), 0.8);
        set
        {
            value = Math.Min(1.0, Math.Max(0.0, value));
            PreferencesNode.setDouble(nameof(MinThresholdPercentile), value);
        }
    }

    /// <summary>
    /// Clamped the same way as MinThresholdPercentile, with default 0.6.
    /// </summary>
    public static double ErrorThresholdPercentile
    {
        get => PreferencesNode.getDouble(nameof(ErrorThresholdPercentile), 0.6);
        set
        {
            value = Math.Min(1.0, Math.Max(0.0, value));
            PreferencesNode.setDouble(nameof(ErrorThresholdPercentile), value);
        }
    }

    public static bool UseViewBoundsForAutoThreshold
    {
        get => PreferencesNode.getBoolean(nameof(UseViewBoundsForAutoThreshold), false);
        set => PreferencesNode.setBoolean(nameof(UseViewBoundsForAutoThreshold), value);
    }

    public static bool AdvancedTracingParameters
    {
        get => PreferencesNode.getBoolean(nameof(AdvancedTracingParameters), false);
        set => PreferencesNode.setBoolean(nameof(AdvancedTracingParameters), value);
    }

    public static bool ResolvePixelSizeAware
    {
        get => PreferencesNode.getBoolean(nameof(ResolvePixelSizeAware), false);
        set => PreferencesNode.setBoolean(nameof(ResolvePixelSizeAware), value);
    }

    public static bool ExportPerTileRawData
    {
        get => PreferencesNode.getBoolean(nameof(ExportPerTileRawData), false);
        set => PreferencesNode.setBoolean(nameof(ExportPerTileRawData), value);
    }

    /// <summary>
    /// From here on, setters store values unchecked; only the two percentile setters clamp.
    /// </summary>
    public static double RadiusModifier
    {
        get => PreferencesNode.getDouble(nameof(RadiusModifier), 1.0);
        set => PreferencesNode.setDouble(nameof(RadiusModifier), value);
    }

    public static double VTraceRadiusFactor
    {
        get => PreferencesNode.getDouble(nameof(VTraceRadiusFactor), 2.0);
        set => PreferencesNode.setDouble(nameof(VTraceRadiusFactor), value);
    }

    public static double SigmaToRadius
    {
        get => PreferencesNode.getDouble(nameof(SigmaToRadius), 1.66);
        set => PreferencesNode.setDouble(nameof(SigmaToRadius), value);
    }

    public static double MeanshiftEpsilon
    {
        get => PreferencesNode.getDouble(nameof(MeanshiftEpsilon), 0.0001);
        set => PreferencesNode.setDouble(nameof(MeanshiftEpsilon), value);
    }

    public static double GroupingRadius
    {
        get => PreferencesNode.getDouble(nameof(GroupingRadius), 2);
        set => PreferencesNode.setDouble(nameof(GroupingRadius), value);
    }

    public static int MeanshiftIterations
    {
        get => PreferencesNode.getInt32(nameof(MeanshiftIterations), 4);
        set => PreferencesNode.setInt32(nameof(MeanshiftIterations), value);
    }

    public static int MinimumTreeSize
    {
        get => PreferencesNode.getInt32(nameof(MinimumTreeSize), 5);
        set => PreferencesNode.setInt32(nameof(MinimumTreeSize), value);
    }

    public static int PredictionStep
    {
        get => PreferencesNode.getInt32(nameof(PredictionStep), 2);
        set => PreferencesNode.setInt32(nameof(PredictionStep), value);
    }

    public static int NumIterations
    {
        get => PreferencesNode.getInt32(nameof(NumIterations), 100);
        set => PreferencesNode.setInt32(nameof(NumIterations), value);
    }

    public static int NumParticles
    {
        get => PreferencesNode.getInt32(nameof(NumParticles), 20);
        set => PreferencesNode.setInt32(nameof(NumParticles), value);
    }

    public static int MaxNodeCoverage
    {
        get => PreferencesNode.getInt32(nameof(MaxNodeCoverage), 8);
        set => PreferencesNode.setInt32(nameof(MaxNodeCoverage), value);
    }

    public static bool CoverNeighbors
    {
        get => PreferencesNode.getBoolean(nameof(CoverNeighbors), false);
        set => PreferencesNode.setBoolean(nameof(CoverNeighbors), value);
    }

    /// <summary>
    /// The value is stored before the event is raised, so handlers reading the property see the new
    /// value.
    /// </summary>
    public static int MaxNumSmoothIterations
    {
        get => PreferencesNode.getInt32(nameof(MaxNumSmoothIterations), 10);
        set
        {
            PreferencesNode.setInt32(nameof(MaxNumSmoothIterations), value);
            OnPropertyChanged(nameof(MaxNumSmoothIterations));
        }
    }

    /// <summary>
    /// Raises PropertyChanged after storing, like MaxNumSmoothIterations.
    /// </summary>
    public static int SimplificationThresholdRate
    {
        get => PreferencesNode.getInt32(nameof(SimplificationThresholdRate), 2);
        set
        {
            PreferencesNode.setInt32(nameof(SimplificationThresholdRate), value);
            OnPropertyChanged(nameof(SimplificationThresholdRate));
        }
    }

    public static double AutoGammaModifier
    {
        get => PreferencesNode.getDouble(nameof(AutoGammaModifier), 1.0);
        set => PreferencesNode.setDouble(nameof(AutoGammaModifier), value);
    }

    public static double MaxNodeConverageRatio
    {
        get => PreferencesNode.getDouble(nameof(MaxNodeConverageRatio), 0.1);
        set => PreferencesNode.setDouble(nameof(MaxNodeConverageRatio), value);
    }

    public static double SRRatio
    {
        get => PreferencesNode.getDouble(nameof(SRRatio), 0.12);
        set => PreferencesNode.setDouble(nameof(SRRatio), value);
    }

    public static double SmoothDev
    {
        get => PreferencesNode.getDouble(nameof(SmoothDev), 1.70);
        set => PreferencesNode.setDouble(nameof(SmoothDev), value);
    }

    public static bool AcceptBreaks
    {
        get => PreferencesNode.getBoolean(nameof(AcceptBreaks), false);
        set => PreferencesNode.setBoolean(nameof(AcceptBreaks), value);
    }

    public static double DefaultThresholdRatio
    {
        get => PreferencesNode.getDouble(nameof(DefaultThresholdRatio), 0.35);
        set => PreferencesNode.setDouble(nameof(DefaultThresholdRatio), value);
    }

    /// <summary>
    /// event if the preferences MaxNumSmoothIterations or SimplificationThresholdRate are changed
    /// </summary>
    public static event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raised with a null sender because the class is static; handlers get only the property name.
    /// </summary>
    private static void OnPropertyChanged(string propertyName)
    {
        TracingPreferences.PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
    }
}
