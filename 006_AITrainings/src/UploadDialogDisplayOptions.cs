/*
 * Init-only settings handed to the upload dialog: the dataset name and training id, the matching
 * image sets, channel, pixel and model descriptions, and the class list as id and name pairs. Most
 * values must be given at initialization. The hidden-sets warning, single-set mode, plane and
 * time-point flags default to false.
 */
using System;
using System.Collections.Generic;

namespace AITrainings {
  public class UploadDialogDisplayOptions {
    public required string DataSetName { get; init; }
    public required Guid TrainingGuid { get; init; }
    public bool ShowHiddenImageSetsWarning { get; init; }
    public required List<UploadImageSetItem> MatchingImageSets { get; init; }
    public bool SingleImageSetModeActive { get; init; }
    public bool HasPlanes { get; init; }
    public bool HasTimepoints { get; init; }
    public required string ChannelNames { get; init; }
    public required int[] ChannelIds { get; init; }
    public required string PixelType { get; init; }
    public required string ModelType { get; init; }
    public required bool IsSemanticSegmentation { get; init; }
    public required (string classId, string className)[] Classes { get; init; }
  }
}
