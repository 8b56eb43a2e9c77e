/*
 * Builds product-usage log entries for uploads of deep-learning training data. CreateLogEntry
 * captures the upload dialog's settings and counts, and SetUploadState later appends the outcome
 * to that same entry.
 */
using System.Linq;

using Newtonsoft.Json;

using Vision.ProductUsage;

namespace AITrainings {
  public static class UploadDLDataPALogging {
    const string SemanticModel = "SemanticCloud";
    const string InstanceModel = "InstanceCloud";

    /// <summary>
    /// When the data is serialized with Newtonsoft.Json, the outcome appears as its name instead of
    /// its number.
    /// </summary>
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum UploadState {
      Succeeded,
      CreateDataFailed,
      UploadDataFailed,
      Canceled
    }

    internal static UsageLogEntry CreateLogEntry(UploadDLDataToCloudViewModel dialogViewModel,IProductUsageLog? log = null){
      // If no log is supplied, a default product-usage log is created.
      log ??= new DefaultProductUsageLog();
      var logEntry = new UsageLogEntry(log) {
        ComponentId = dialogViewModel.Options.TrainingGuid.ToString(),
        EventName = "calnera_cloud_upload",
        EventSource = "dl_trainer"
      };
      // custom is true only when custom mode is neither the only mode nor selected. In that case
      // the annotated image-set count is reported; otherwise the number of selected sets is
      // reported.
      bool custom = !dialogViewModel.OnlyCustomModeAvailable && !dialogViewModel.IsCustomModeSelected;
      var numberOfAcceptedImages = custom ? dialogViewModel.AnnotatedImageSetCount : dialogViewModel.AvailableImageSets.Count(imageSet => imageSet.IsSelected);
      var numberOfFoundImages = dialogViewModel.AvailableImageSets.Count();
      // The ratio is a percentage of all available sets: 3 of 12 gives 25.0, and zero available
      // sets give 0.0 instead of a division by zero. Empty-area skipping is reported as true only
      // in the custom case.
      logEntry.AddData (new {
        TrainerHasObjects = dialogViewModel.TrainingHasObjects,
        UploadNonAnnotatedImages = custom,
        CropToObjects = dialogViewModel.CropInXAndY,
        SkipEmptyObjects = custom && dialogViewModel.SkipEmptyAreas,
        CreateObjectsOfMissingClasses = dialogViewModel.IncludeObjectsOfClasses,
        UploadedImages = numberOfAcceptedImages,
        UploadedImagesAsRatio = numberOfFoundImages == 0 ? 0.0 : ((double)numberOfAcceptedImages)/numberOfFoundImages*100,
        UploadedClasses = dialogViewModel.Options.Classes.Length,
        UploadedObjects = dialogViewModel.NumberOfAnnotationsToBeUploaded,
        TrainingModel = dialogViewModel.Options.IsSemanticSegmentation ? SemanticModel : InstanceModel,
        TargetPixelType =  dialogViewModel.PixelType
      });
      return logEntry;
    }

    /// <summary>
    /// A null entry is ignored, so callers can pass an entry that was never created.
    /// </summary>
    internal static void SetUploadState (UsageLogEntry? logEntry,UploadState state) {
      logEntry?.AddData (new {
        UploadState = state
      });
    }
  }
}
