/*
 * String identifiers for the tracked-object features: lineage, cell cycle, displacement in several
 * directions and variants, mean squared displacement and speed.
 */
namespace calnera.objectstore.featureprovider.trackedObject;

/// <summary>
/// The values are the feature IDs themselves, so editing a string changes which feature it names.
/// </summary>
public class FeatureIds
{
    public const String TrackedLineage = "calnera.analysis.features.tracked.lineage";
    public const String TrackedLineageAdvanced = "calnera.analysis.features.tracked.lineage-advanced";
    public const String TrackedCellCycle = "calnera.analysis.features.tracked.cell-cycle";
    public const String TrackedDisplacement = "calnera.analysis.features.tracked.displacement";
    public const String TrackedDisplacementAdvanced = "calnera.analysis.features.tracked.displacement-advanced";
    public const String TrackedDisplacementBackwards = "calnera.analysis.features.tracked.displacement-backwards";
    public const String TrackedDisplacementBackwardsAdvanced = "calnera.analysis.features.tracked.displacement-backwards-advanced";
    public const String TrackedDisplacementForwardsAdvanced = "calnera.analysis.features.tracked.displacement-forwards-advanced";
    /// <summary>
    /// This ID and the three after it use "analysis.feature." where the others use
    /// "analysis.features."; each string must be kept exactly as written.
    /// </summary>
    public const String TrackedMeanSquaredDisplacement = "calnera.analysis.feature.tracked.mean-squared-displacement";
    public const String TrackedSuccessiveMeanSquaredDisplacement = "calnera.analysis.feature.tracked.successive-mean-squared-displacement";
    public const String TrackedSpeed = "calnera.analysis.feature.tracked.speed";
    public const String TrackedSpeedAdvanced = "calnera.analysis.feature.tracked.speed-advanced";
}
