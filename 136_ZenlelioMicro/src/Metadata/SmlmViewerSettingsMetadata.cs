/*
 * Groups six persistable SMLM settings objects, all created in the constructor so that none starts
 * null. GetClone derives a new record from this one and gives it a separate filter options object.
 */
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// This class contains some general SMLM meta data class.
/// </summary>
public record SmlmViewerSettingsMetadata
{
    public PersistableSmlmRendererSettings SmlmRendererSettings { get; private init; }
    
    public PersistableSmlmFilterOptionsSettings SmlmFilterOptionsSettings { get; private init; }

    public PersistableSmlmDriftCorrectionSettings SmlmDriftCorrectionSettings { get; private set; }

    public PersistableSmlmGroupingSettings SmlmGroupingSettings { get; private set; }

    public PersistableSmlmRemoveOutliersSettings SmlmRemoveOutliersSettings { get; private set; }

    public PersistableSmlmLiveSettings SmlmLiveProcessingSettings { get; private set; }

    public SmlmViewerSettingsMetadata()
    {
        this.SmlmRendererSettings = new PersistableSmlmRendererSettings();
        this.SmlmFilterOptionsSettings = new PersistableSmlmFilterOptionsSettings();
        this.SmlmDriftCorrectionSettings = new PersistableSmlmDriftCorrectionSettings();
        this.SmlmGroupingSettings = new PersistableSmlmGroupingSettings();
        this.SmlmRemoveOutliersSettings = new PersistableSmlmRemoveOutliersSettings();
        this.SmlmLiveProcessingSettings = new PersistableSmlmLiveSettings();
    }

    /// <summary>
    /// The with expression copies the record's member references, so the clone shares five settings
    /// objects with the original. Only SmlmFilterOptionsSettings gets its own copy through
    /// GetClone; a change to, say, the grouping settings shows in both records.
    /// </summary>
    public SmlmViewerSettingsMetadata GetClone()
    {
        return this with
        {
            SmlmFilterOptionsSettings = this.SmlmFilterOptionsSettings.GetClone()
        };
    }
}
