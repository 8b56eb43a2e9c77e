/*
 * Converts between a saved training setup and the trainer view model, in both directions. Load
 * copies the setup's fields and then rebuilds the classes and their style rules. It then resolves
 * the training folder, model, checkpoint and version paths against the document folder, picks the
 * pixel type, channels and training imagesets, and checks the backend version before validating
 * the model. Save builds a new setup from the view model, storing paths as relative ones where
 * they lie inside their base folder. Load must set TrainingFolder before it resolves the model and
 * checkpoint paths, because both are combined with it.
 */
using AITrainings;
using calnera.browser;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.commands;
using calnera.objectstore.features;
using DeepLearningTrainer.data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Vision.Wpf.Controls;

namespace DeepLearningTrainer;

internal static partial class DLTrainerSetupConverter
{
    /// <summary>
    /// A checkpoint counts as compatible only if its major version equals this one and it is not
    /// older. For example, "2.1.3" passes, while "1.9.0" and "3.0.0" both fail.
    /// </summary>
    public static readonly Version ExpectedBackendVersion = new Version(2, 0, 0);

    public static void Load(DLTrainerSetup setup, TrainerViewModel viewModel, Document document, IImage5D image, bool useAnalysis)
    {
        // Sorting matches the order Save writes, so ids compare the same after a round trip; a
        // null array stays null.
        setup.Channels = setup.Channels?.OrderBy(c => c).ToArray();

        viewModel.TrainingSetup = setup;
        viewModel.Title = setup.Title ?? "Generic Training";
        viewModel.Guid = setup.Guid;
        viewModel.Description = setup.Description ?? "Generic Setup";
        viewModel.CheckpointIoU = setup.CheckpointIoU;
        viewModel.UseAllPlanesWithAnyObject = setup.UseAllPlanesWithAnyObject;
        viewModel.CurrentImage = image;

        viewModel.Preview.IsPreviewOn = false;
        viewModel.Preview.PreviewOpacity = 0.5f;
        viewModel.Preview.SelectedPreviewClass = viewModel.Preview.PreviewClasses.FirstOrDefault();

        // Starts as true and becomes false only in the version check below, when both model and
        // checkpoint are present.
        viewModel.HasCompatibleVersion = true;

        viewModel.TrainingOption = setup.TrainingOption.GetValueOrDefault();

        var setupClasses = setup.ValidateClasses();

        // Each converted class has no StyleRule yet, so the loop below creates one for it.
        viewModel.SetClasses(setupClasses.Select(ConvertClass));

        // restore classes and corresponding StyleRules
        var objectStore = document.GetObjectStoreFactory(useAnalysis);

        // Note: no need to pass a pixel type to get a ScopeID...
        ScopeID scopeId = objectStore.GetScopeID(image);
        for (int i = 0; i < viewModel.Classes.Count; i++)
        {
            // The ??= keeps any existing rule, and the class position i becomes the style's
            // z-index.
            viewModel.Classes[i].StyleRule ??= ObjectsHelper.CreateStyleRule(viewModel.Title, viewModel.Classes[i], i, scopeId);
        }
        // enable the first actual class
        viewModel.Classes.Skip(1).First().IsActive = true;

        // Note: setup.TrainingFolder is in v1 relative to the document folder and in later versions full path is expected
        string? imageFilePath = document.getFilePath();
        // This is null when the document has no file path or the path is a root, which is why the
        // branches below handle a null base.
        string? baseFolder = Path.GetDirectoryName(imageFilePath);

        if (string.IsNullOrEmpty(setup.TrainingFolder))
        {
            string backupFolderName = Path.GetFileNameWithoutExtension(imageFilePath) + ".trainings";
            viewModel.TrainingFolder = baseFolder is null ?
                Path.Combine(backupFolderName, setup.Guid.ToString()) :
                Path.Combine(baseFolder, backupFolderName, setup.Guid.ToString());
        }
        else if (IsFullPath(setup.TrainingFolder))
        {
            // An absolute path is used unchanged.
            viewModel.TrainingFolder = setup.TrainingFolder;
        }
        else
        {
            // A relative path is taken as relative to the document folder.
            viewModel.TrainingFolder = baseFolder is null ? setup.TrainingFolder :
                Path.Combine(baseFolder, setup.TrainingFolder);
        }

        // get pixel type from setup or default to first available imageset
        var setupPixelType = GetSavedTrainingPixelType(setup, document);
        // This has to run after Title and Classes are set, because it finds images by the class
        // tags built from them.
        var imagesetsForTraining = GetImagesetsWithCurrentTrainingTags(viewModel, document, useAnalysis);
        if (setupPixelType is null)
        {
            // With no saved pixel type, the first image that already has class objects decides it,
            // and the current image is the fallback.
            viewModel.PixelType = imagesetsForTraining.Length > 0 ? imagesetsForTraining.First().Image.PixelType : image.PixelType;
        }
        else viewModel.PixelType = setupPixelType.Value;

        // setup available channels and targets
        int[] setupChannels = setup.Channels ?? Array.Empty<int>();
        viewModel.Channels = CreateChannelViewModels(image);
        // Only image channels whose id is listed in the setup are selected; setup ids outside the
        // image's channel range are dropped.
        viewModel.SelectedChannels = viewModel.Channels.Where(c => setupChannels.Any(sc => sc == c.Id)).ToList();

        ImageWithScopeID[] compatibleImagesets = ValidationHelper.GetCompatibleImagesets(viewModel.PixelType, document, setupChannels, useAnalysis);
        // Contains relies on the record's value equality, so an imageset is kept only if both its
        // image and its ScopeID match a compatible entry.
        viewModel.TrainingImagesets = imagesetsForTraining.Where(x => compatibleImagesets.Contains(x))
            .Select(x => TrainerImagesetItem.Create(x.Image, x.ScopeID)).ToArray();
        viewModel.PrimaryImage = viewModel.TrainingImagesets.Length > 0 ? viewModel.TrainingImagesets[0] : null;

        try
        {
            // Relative model and checkpoint paths are read as relative to the training folder,
            // which is how Save writes them. Any exception clears both paths.
            viewModel.OnnxModel = string.IsNullOrEmpty(setup.OnnxModel) || IsFullPath(setup.OnnxModel) ? setup.OnnxModel :
                Path.Combine(viewModel.TrainingFolder, setup.OnnxModel);
            viewModel.Checkpoint = string.IsNullOrEmpty(setup.Checkpoint) || IsFullPath(setup.Checkpoint) ? setup.Checkpoint :
                Path.Combine(viewModel.TrainingFolder, setup.Checkpoint);
        }
        catch
        {
            viewModel.OnnxModel = null;
            viewModel.Checkpoint = null;
        }

        // Three cases follow: with both paths valid the version file is checked; with only the
        // model valid the checkpoint is dropped; otherwise both are cleared.
        if (viewModel.OnnxModel.IsValid() && viewModel.Checkpoint.IsValid())
        {
            try
            {
                viewModel.CheckpointVersionPath = string.IsNullOrEmpty(setup.BackendVersion) || IsFullPath(setup.BackendVersion)
                    ? setup.BackendVersion : Path.Combine(viewModel.TrainingFolder, setup.BackendVersion);
                // A missing version file yields an empty string, which fails to parse and so marks
                // the checkpoint incompatible.
                string versionString = File.Exists(viewModel.CheckpointVersionPath) ? File.ReadAllText(viewModel.CheckpointVersionPath) : string.Empty;
                viewModel.HasCompatibleVersion = Version.TryParse(versionString.Trim(), out Version modelCheckpointVersion)
                    && modelCheckpointVersion.Major == ExpectedBackendVersion.Major
                    && modelCheckpointVersion >= ExpectedBackendVersion;
            }
            catch
            {
                viewModel.HasCompatibleVersion = false;
            }
        }
        else if (viewModel.OnnxModel.IsValid() && !viewModel.Checkpoint.IsValid())
        {
            viewModel.Checkpoint = null;
        }
        else
        {
            viewModel.OnnxModel = null;
            viewModel.Checkpoint = null;
        }

        // Validation runs last, on the fully populated view model.
        ValidationHelper.ValidateViewModel(viewModel, document);
    }

    /// <summary>
    /// The version is always written as "1.2.0", which the descriptor's migration accepts. Model,
    /// checkpoint and version paths become relative to the training folder, and the training folder
    /// becomes relative to the document folder unless the document is null.
    /// </summary>
    public static DLTrainerSetup Save(TrainerViewModel viewModel, Document document)
    {
        return new DLTrainerSetup
        {
            Title = viewModel.Title,
            Guid = viewModel.Guid,
            TrainingOption = viewModel.TrainingOption,
            Description = viewModel.Description,
            Channels = viewModel.SelectedChannels.Select(ch => ch.Id).OrderBy(id => id).ToArray(),
            OnnxModel = ResolvePath(viewModel.TrainingFolder, viewModel.OnnxModel),
            Checkpoint = ResolvePath(viewModel.TrainingFolder, viewModel.Checkpoint),
            CheckpointIoU = viewModel.CheckpointIoU,
            Classes = viewModel.Classes.Select(ConvertClass).ToArray(),
            TrainingFolder = document is null ? viewModel.TrainingFolder : ResolvePath(Path.GetDirectoryName(document.getFilePath()), viewModel.TrainingFolder),
            PixelType = viewModel.PixelType,
            UseAllPlanesWithAnyObject = viewModel.UseAllPlanesWithAnyObject,
            BackendVersion = ResolvePath(viewModel.TrainingFolder, viewModel.CheckpointVersionPath),
            Version = "1.2.0",
        };
    }

    /// <summary>
    /// Creates one channel per C index from 0 to SizeC-1. Only unnamed channels take numbers, in
    /// sequence, so the names "", "Red", "" become "Channel #1", "Red", "Channel #2".
    /// </summary>
    public static List<Channel> CreateChannelViewModels(IImage5D image)
    {
        var channels = Enumerable.Range(0, image.Bounds.SizeC).Select(id => new Channel(id)).ToList();
        int channelNumber = 1;
        foreach (var channelViewModel in channels)
        {
            ChannelSettings channel = image.GetChannelSettings(channelViewModel.Id);
            channelViewModel.Name = !string.IsNullOrEmpty(channel.Name) ? channel.Name : $"Channel #{channelNumber++}";
            channelViewModel.ChannelColor = channel.Gradient.CreateBrush(createCheckerboard: true);
        }
        return channels;
    }

    /// <summary>Get the filtered images with their ScopeIds that have objects for the current setup.</summary>
    private static ImageWithScopeID[] GetImagesetsWithCurrentTrainingTags(TrainerViewModel viewModel, Document document, bool useAnalysis)
    {
        List<ImageWithScopeID> compatibleImagesets = new();
        // The using declaration disposes the commands after the scan completes.
        using var commands = DocumentObjectStore.GetStore(document, useAnalysis).CreateCommands();
        for (int idx = 0; idx < document.ImageContainer.ImageCount; idx++)
        {
            var image = document.ImageContainer.GetImageAt(idx);
            // The scan stops at the first null image, so images at later indices are never
            // checked.
            if (image is null)
                break;

            var imageScopeId = commands.GetScopeID(image);
            foreach (var classViewModel in viewModel.Classes)
            {
                string classTagName = ObjectsHelper.GetClassTagName(viewModel.Title, classViewModel.Name);
                int classObjectsCount = ObjectsHelper.GetObjectCountForClass(commands.Store, imageScopeId, classTagName);
                if (classObjectsCount > 0)
                {
                    compatibleImagesets.Add(new ImageWithScopeID
                    {
                        Image = image,
                        ScopeID = imageScopeId
                    });
                    // Stops at the first class that has objects, so each image is added at most
                    // once.
                    break;
                }
            }
        }
        return compatibleImagesets.ToArray();
    }

    /// <summary>
    /// Strips the base folder from a path inside it, comparing without regard to case, and returns
    /// any other path unchanged. With base "C:\t", "C:\t\m.onnx" gives "m.onnx" and "C:\t" itself
    /// gives "", while "C:\tx\m.onnx" stays whole because the character after the prefix is not a
    /// separator. An empty target gives null.
    /// </summary>
    private static string ResolvePath(string? baseFolder, string? targetFileFolder)
    {
        if (string.IsNullOrEmpty(targetFileFolder) || targetFileFolder is null)
            return null;

        if (string.IsNullOrEmpty(baseFolder) || baseFolder is null)
            return targetFileFolder!;

        if (targetFileFolder.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase)
            && (targetFileFolder.Length == baseFolder.Length
                || baseFolder[baseFolder.Length - 1] == Path.DirectorySeparatorChar
                || targetFileFolder[baseFolder.Length] == Path.DirectorySeparatorChar))
            return targetFileFolder.Substring(baseFolder.Length).TrimStart(Path.DirectorySeparatorChar);

        return targetFileFolder!;
    }

    /// <summary>
    /// This and the overload below copy the same three fields in opposite directions, so a class
    /// survives a Load/Save round trip without its style rule.
    /// </summary>
    private static TrainerClassViewModel ConvertClass(DlTrainerSetupClass setup)
    {
        return new TrainerClassViewModel
        {
            Name = setup.Name,
            Color = setup.Color,
            IsBackgroundClass = setup.IsBackground,
        };
    }
    private static DlTrainerSetupClass ConvertClass(TrainerClassViewModel viewModel)
    {
        return new DlTrainerSetupClass
        {
            Name = viewModel.Name,
            IsBackground = viewModel.IsBackgroundClass,
            Color = viewModel.Color,
        };
    }

    /// <summary>
    /// A path counts as full only if GetFullPath returns it unchanged, ignoring case. A relative
    /// "models\a.onnx" or an unnormalized "C:\a\..\b" therefore returns false, as does any path
    /// that makes GetFullPath throw.
    /// </summary>
    private static bool IsFullPath(string path)
    {
        if (path is null)
            return false;

        try
        {
            return string.Equals(Path.GetFullPath(path), path, StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception)
        {
            return false;
        }
    }
}
