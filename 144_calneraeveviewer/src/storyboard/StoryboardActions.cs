/*
 * Provides the storyboard commands of the volume viewer: adding, replacing, loading, inserting,
 * editing and clearing keyframes, adding sequences, refreshing thumbnails, loading storyboard
 * files and exporting movies. Each command is a StoryboardAction subclass created once in the
 * static constructor of StoryboardActionList. RegisterActions wraps a chosen set of them in
 * ActionInfo entries for the ActionManager. When an entry runs, ActionInfo finds the EveViewer for
 * the context and checks that it can act. It then calls the action's Run on the viewer's
 * Storyboard, with headless mode when a ScriptingActionResult is passed in. Parameters are set on
 * the shared action instances before a run. The sequence and export actions reset their Settings
 * after a completed run, so the next interactive run prompts again. Movie export copies the model
 * into an offline model with its own data reader, tunes its quality settings and schedules a modal
 * MovieExportJob.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.runtime;
using calnera.eve;
using calnera.eve.data;
using calnera.eve.model;
using calnera.eveviewer.actions;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.core;
using calnera.eveviewer.geometry;
using calnera.eveviewer.geometry.Objects;
using calnera.eveviewer.preferences;
using calnera.eveviewer.tools;
using calnera.eveviewer.viewer;
using calnera.eveviewer.storyboard.wpf;
using calnera.ImageAbstraction;
using SharpDX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;

namespace calnera.eveviewer.storyboard
{

    /// <summary>
    /// Holds one shared instance per storyboard command. Because the instances are static,
    /// parameter properties set on them stay in place between runs until they are overwritten or
    /// reset.
    /// </summary>
    internal static class StoryboardActionList
    {
        /// <summary>
        /// Prepended to each action Id in ActionInfo to form the registered id, e.g.
        /// "eveviewer.storyboard.AddKeyFrame".
        /// </summary>
        public const string PREFIX = "eveviewer.storyboard.";

        /// <summary>
        /// Runs once before the first use of the class and fills every property. Only AddKeyFrame
        /// gets a default shortcut (Ctrl+Shift+K); the others register without one.
        /// </summary>
        static StoryboardActionList()
        {
            AddKeyFrame = new AddKeyFrameAction
            {
                Id = "AddKeyFrame",
                Name = "Add Keyframe",
                Shortcut = Keys.Control | Keys.Shift | Keys.K
            };
            SetKeyFrame = new SetKeyFrameAction
            {
                Id = "SetKeyFrame",
                Name = "Set Keyframe"
            };
            LoadKeyFrame = new LoadKeyFrameAction
            {
                Id = "LoadKeyFrame",
                Name = "Load Keyframe"
            };
            // The Id differs from the property name, so this command registers as
            // "eveviewer.storyboard.DeleteKeyFrame".
            RemoveKeyFrame = new RemoveKeyFrameAction
            {
                Id = "DeleteKeyFrame",
                Name = "Delete Keyframe"
            };
            AddSequence = new AddSequenceAction
            {
                Id = "AddSequence",
                Name = "Add Keyframe Sequence"
            };
            InsertKeyFrame = new InsertKeyFrameAction
            {
                Id = "InsertKeyFrame",
                Name = "Insert Keyframe"
            };
            ModifyKeyFrame = new ModifyKeyFrameAction
            {
                Id = "ModifyKeyFrame",
                Name = "Modify Keyframe"
            };
            ClearKeyFrames = new ClearKeyFramesAction
            {
                Id = "ClearKeyFrames",
                Name = "Remove all Keyframes"

            };
            // Registers as "eveviewer.storyboard.Refresh", not under the property name.
            RefreshThumbnails = new RefreshThumbnailsAction()
            {
                Id = "Refresh",
                Name = "Refresh all Keyframes"

            };
            QuickExportMovie = new QuickExportMovieAction
            {
                Id = "QuickExportMovie",
                Name = "Quick export movie"
            };
            // The dialog-based, full-quality export; QuickExportMovie derives from the same class
            // and reuses its pipeline.
            ExportMovie = new ExportMoviewAction
            {
                Id = "ExportMovie",
                Name = "Export Movie"
            };
            LoadStoryboard = new LoadStoryboardAction
            {
                Id = "LoadStoryboard",
                Name = "Load Storyboard"
            };
            SaveStoryboard = new SaveStoryboardAction
            {
                Id = "SaveStoryboard",
                Name = "Save Storyboard"
            };
            SetStoryboardDuration = new SetStoryboardDurationAction
            {
                Id = "SetStoryboardDuration",
                Name = "Set Storyboard duration"
            };
        }

        public static AddKeyFrameAction AddKeyFrame { get; private set; }
        public static SetKeyFrameAction SetKeyFrame { get; }
        public static LoadKeyFrameAction LoadKeyFrame { get; }
        public static RemoveKeyFrameAction RemoveKeyFrame { get; }
        public static AddSequenceAction AddSequence { get; private set; }
        public static ClearKeyFramesAction ClearKeyFrames { get; private set; }
        public static QuickExportMovieAction QuickExportMovie { get; private set; }
        public static ExportMoviewAction ExportMovie { get; private set; }
        public static InsertKeyFrameAction InsertKeyFrame { get; private set; }
        public static ModifyKeyFrameAction ModifyKeyFrame { get; private set; }
        public static LoadStoryboardAction LoadStoryboard { get; private set; }
        public static RefreshThumbnailsAction RefreshThumbnails { get; private set; }
        public static SaveStoryboardAction SaveStoryboard { get; private set; }
        public static SetStoryboardDurationAction SetStoryboardDuration { get; private set; }

        /// <summary>
        /// Wraps each action in the array in an ActionInfo and adds it with the given validator.
        /// QuickExportMovie and ModifyKeyFrame are not in this array, so they can only be reached
        /// through their static properties.
        /// </summary>
        public static void RegisterActions(ActionManager actionManager, UIContributionValidator validator)
        {
            foreach (StoryboardAction action in new StoryboardAction[] { AddKeyFrame, SetKeyFrame, LoadKeyFrame, RemoveKeyFrame, AddSequence, ClearKeyFrames, ExportMovie, InsertKeyFrame, LoadStoryboard, RefreshThumbnails, SaveStoryboard, SetStoryboardDuration })
            {
                var info = new ActionInfo(action);
                actionManager.addAction(info, validator: validator);
            }
        }

        /// <summary>
        /// Adapts a StoryboardAction to a UI contribution, carrying its prefixed id, its
        /// "Storyboard: " label and its optional shortcut.
        /// </summary>
        private class ActionInfo : UIContributionInfo
        {
            private StoryboardAction m_action;


            public ActionInfo(StoryboardAction action)
            {
                id = PREFIX + action.Id;
                label = "Storyboard: " + action.Name;

                // Shortcut is nullable, so ShortcutKeys is assigned only for actions that define
                // one.
                if (action.Shortcut != null)
                {
                    ShortcutKeys = action.Shortcut.Value;
                }

                m_action = action;
            }

            /// <summary>
            /// A ScriptingActionResult passed as userData marks a scripted call. That switches the
            /// action to headless mode, where no dialogs or confirmations are shown.
            /// </summary>
            public override void Run(ViewerContext viewerContext, object userData)
            {
                var context = userData as ScriptingActionResult;
                bool headless = context is not null;

                // Contexts whose viewer control is not an EveViewer are ignored.
                if (BrowserUI.ViewerManager.getViewer(viewerContext).getViewerControl() is not EveViewer viewer)
                {
                    return;
                }

                // Interactive runs need the storyboard panel to be visible. Headless runs skip
                // this check, so scripts can drive a hidden storyboard.
                if (!headless && viewer.StoryboardVisible == false)
                {
                    return;
                }

                // A viewer without a scope has nothing to record or export, so no action runs.
                if (viewer.ViewModel.getScope() is null)
                    return;

                // Exceptions thrown by an action stop here. A scripted caller receives them in
                // context.Exception; in interactive runs context is null and the exception goes no
                // further than this handler.
                try
                {
                    var sb = viewer.Storyboard;
                    m_action.Run(sb, headless);
                }
                catch (Exception e)
                {
                    if (context != null)
                    {
                        context.Exception = e;
                    }
                }

            }
        }
    }



    /// <summary>
    /// Passed in by a scripted caller. Its presence makes the run headless, and Exception stays
    /// null unless the action threw.
    /// </summary>
    internal class ScriptingActionResult
    {
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// isHeadless tells an action not to open dialogs or message boxes. Actions that would need
    /// user input then return or act without asking.
    /// </summary>
    internal abstract class StoryboardAction
    {
        public abstract void Run(Storyboard storyboard, bool isHeadless = false);
        public string Id { get; set; }
        public string Name { get; set; }
        public Keys? Shortcut { get; set; }
    }

    /// <summary>
    /// Appends a new keyframe built by the storyboard. Timepoint and Duration are passed to
    /// CreateKeyFrame as they are, null included.
    /// </summary>
    internal class AddKeyFrameAction : StoryboardAction
    {
        public int? Timepoint { get; set; }
        public double? Duration { get; set; }

        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            Keyframe keyframe = storyboard.CreateKeyFrame(Timepoint, Duration);
            storyboard.KeyFrames.Add(keyframe);
        }
    }

    /// <summary>
    /// Replaces the keyframe at Index with a freshly created one rather than editing it.
    /// </summary>
    internal class SetKeyFrameAction : StoryboardAction
    {
        public int Index { get; set; }
        public double? Duration { get; set; }
        public int? Timepoint { get; set; }

        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            // An Index equal to or past Count throws with a message; e.g. with 3 keyframes, Index
            // 3 throws.
            if (Index >= storyboard.KeyFrames.Count)
            {
                throw new IndexOutOfRangeException("Keyframe index out of range while trying to set keyframe");
            }

            var frame = storyboard.KeyFrames[Index];
            // Keeps the old duration when none is given: if the frame lasts 3.0 s and Duration is
            // null, the replacement also gets 3.0 s.
            double newDuration = Duration ?? frame.DurationSeconds;
            Keyframe keyframe = storyboard.CreateKeyFrame(Timepoint, newDuration);
            storyboard.KeyFrames[Index] = keyframe;
            // Thumbnails are refreshed so the list shows the replaced frame.
            storyboard.RefreshThumbnails();
        }
    }

    /// <summary>
    /// Works the opposite way to SetKeyFrame: it pushes a stored keyframe back into the live model.
    /// </summary>
    internal class LoadKeyFrameAction : StoryboardAction
    {
        public int Index { get; set; }

        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {

            if (Index >= storyboard.KeyFrames.Count)
            {
                throw new IndexOutOfRangeException("Keyframe index out of range while trying to load keyframe");
            }

            var frame = storyboard.KeyFrames[Index];

            EveViewerModel viewModel = storyboard.ViewModel;
            // The channel mapping from the data reader is passed to ApplyTo together with the
            // model.
            var channelMap = viewModel.DataReader.GetChannelMapping();
            frame.ApplyTo(viewModel.InternalModel, channelMap, true);
            // Clipping planes are rebuilt from the bookmark's three slices once the frame has been
            // applied.
            Bookmark.RefreshClippingPlanes(viewModel, frame.Bookmark.Slice1, frame.Bookmark.Slice2, frame.Bookmark.Slice3);
            // Raised last, so listeners see the model with both the frame and the clipping planes
            // applied.
            viewModel.InternalModel.RaiseModelChanges(EveModelChanges.RenderSettings);
        }
    }

    internal class RemoveKeyFrameAction : StoryboardAction
    {
        public int Index { get; set; }

        /// <summary>
        /// Looks up the keyframe object at Index and passes it to Remove.
        /// </summary>
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            storyboard.KeyFrames.Remove(storyboard.KeyFrames[Index]);
        }
    }



    internal class AddSequenceAction : StoryboardAction
    {
        public KeyFrameSequence Settings { get; set; }

        /// <summary>
        /// With no preset Settings, headless runs do nothing. Interactive runs ask for the settings
        /// in a dialog seeded from the view model.
        /// </summary>
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            if (Settings is null)
            {
                if (isHeadless)
                    return;

                using (var dialog = new AddSequenceDialog())
                {
                    dialog.InitFrames(storyboard.ViewModel);

                    // Cancelling leaves Settings null and adds nothing.
                    if (dialog.ShowDialog(storyboard) != DialogResult.OK)
                    {
                        return;
                    }
                    Settings = dialog.Settings;
                }
            }

            storyboard.AddSequence(Settings);
            // Reset after each run, so settings given by a script apply to one sequence only.
            Settings = null;
        }
    }

    internal class InsertKeyFrameAction : StoryboardAction
    {
        public int? Index { get; set; }
        public double? Duration { get; set; }
        public int? Timepoint { get; set; }

        /// <summary>
        /// Needs a selected KeyFrameView even when Index is given. Without an Index, the selected
        /// frame's position is used, and nothing happens if that frame is not in the list. An index
        /// below Count inserts before the frame at that position; any larger index appends. E.g.
        /// with 4 frames, Index 1 puts the new frame at 1 and shifts the old one to 2, while Index
        /// 4 or 10 appends.
        /// </summary>
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            if (storyboard.SelectedItem is not KeyFrameView selected)
            {
                return;
            }

            int index = Index ?? storyboard.KeyFrames.IndexOf(selected.Model);
            if (Index is null && index < 0)
                return;

            if (index < storyboard.KeyFrames.Count)
            {
                storyboard.KeyFrames.Insert(index, storyboard.CreateKeyFrame(Timepoint, Duration));
            }
            else
            {
                storyboard.KeyFrames.Add(storyboard.CreateKeyFrame(Timepoint, Duration));
            }
        }
    }

    internal class ModifyKeyFrameAction : StoryboardAction
    {
        public int? Index { get; set; }
        public double? Duration { get; set; }
        public int? Timepoint { get; set; }

        /// <summary>
        /// Edits the keyframe in place; only the properties given as non-null change. Without an
        /// Index, the selected item's model picks the frame, and the action returns if that model
        /// is not in the list.
        /// </summary>
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            int? index = Index;

            if (index == null)
            {
                index = storyboard.KeyFrames.IndexOf(storyboard.SelectedItem.Model);
                if (index < 0)
                    return;
            }

            // A position past the end throws a plain Exception.
            if (index >= storyboard.KeyFrames.Count)
            {
                throw new Exception("No Keyframe to modify at this position");
            }
            Keyframe keyframe = storyboard.KeyFrames[(int)index];

            if (Duration is not null)
            {
                keyframe.DurationSeconds = (double)Duration;
            }

            if (Timepoint is not null)
            {
                // The timepoint is written straight onto the bookmark. Unlike SetKeyFrame, no
                // thumbnail refresh follows.
                keyframe.Bookmark.Timepoint = (int)Timepoint;
            }
        }
    }

    internal class ClearKeyFramesAction : StoryboardAction
    {
        /// <summary>
        /// Interactive runs ask Yes/No, with the application name as the caption, and any answer
        /// but Yes cancels. Headless runs clear without asking.
        /// </summary>
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            if (!isHeadless && MessageBox.Show("This will remove all keyframes from the storyboard. Do you want to continue?", Browser.Product.GetApplicationName(), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            storyboard.KeyFrames.Clear();
        }
    }

    internal class RefreshThumbnailsAction : StoryboardAction
    {
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            storyboard.RefreshThumbnails();
        }
    }

    /// The Settings that have to be present to define the quality of an offline rendered image.
    public record struct MovieQualitySettings(
        float SamplingFactor,
        int AccumulationCount,
        bool UseSuperSampling
    );

    /// <summary>
    /// Reuses the export pipeline with a WPF dialog that asks only for the target file. The
    /// resolution is computed, the offline step size is coarser (0.75 against 0.25) and
    /// supersampling is off.
    /// </summary>
    internal class QuickExportMovieAction : ExportMoviewAction
    {
        /// <summary>
        /// Written to OfflineStepsize through SamplingFactor; it is three times the full-quality
        /// value.
        /// </summary>
        private const float QuickExportOfflineStepsize = 0.75f;

        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            // Initial Checks
            if (!InitExport(storyboard))
                return;

            // get viewmodel
            var viewModel = storyboard.ViewModel;

            // get save dialog
            var vm = new QuickMovieExportDialogViewmodel(viewModel.getDocument());
            var dialog = new QuickMovieExportDialog
            {
                DataContext = vm
            };

            // ShowDialog returns a nullable bool, so both cancelling and closing the dialog abort
            // the export.
            if (dialog.ShowDialog(true) != true)
                return;

            // get information
            var targetFile = vm.SaveFileInfo.TargetFile;
            // If the target file does not end with an extension of any file type in the list, the
            // path is rewritten to a unique .mp4 name.
            if (!vm.SaveFileInfo.FileTypes.Any(fileType => fileType.Extensions.Any(ext => targetFile.EndsWith("." + ext, StringComparison.OrdinalIgnoreCase))))
            {
                // The path is changed to .mp4 and made unique by the location service; e.g.
                // "clip.xyz", with xyz not among the listed types, becomes "clip.mp4" or a unique
                // variant of it.
                targetFile = Browser.LocationService.CreateUniqueFilename(Path.ChangeExtension(vm.SaveFileInfo.TargetFile, "mp4"));
            }

            // VideoSettings
            // draft quality: max 800**3
            var scope = storyboard.ViewModel.getScope();
            // Only the first cache entry is used for the dataset size.
            var cacheInfo = viewModel.InternalModel.GetCacheInfo().First().Value;
            // Casting to long before multiplying keeps large volumes from overflowing int.
            var nVoxelDataset = cacheInfo.DataSizeX * (long)cacheInfo.DataSizeY * cacheInfo.DataSizeZ;
            var nVoxelView = (long) scope.Bounds.SizeX * scope.Bounds.SizeY * scope.Bounds.SizeZ;
            var maxVoxel = Math.Min(nVoxelDataset, (long)Math.Pow(800, 3));
            // The per-axis scale, as a percentage, that keeps rendered voxels within the smaller
            // of the dataset size and 800³. A cube root is taken because the scale applies to all
            // three axes. E.g. a 1600³ view of a 1600³ dataset gives 512e6 / 4.096e9 = 0.125,
            // whose cube root is 0.5, so res = 50. Views already under the cap stay at 100 because
            // of Min(1, …).
            int res = (int)Math.Round((float)Math.Pow(Math.Min(1f, (float)maxVoxel / nVoxelView), 1/3f) * 100);

            Settings = MovieExportSettings.QuickMovieExportSettings(targetFile, res);

            // MOVIE QUALITY
            var movieQualitySettings = new MovieQualitySettings(
               QuickExportOfflineStepsize,
               0,
               false
            );

            // now run everything
            InternalRun(Settings, movieQualitySettings, viewModel, storyboard.KeyFrames, isHeadless);
            // Reset so the next run builds new settings.
            Settings = null;
        }
    }

    /// The custom Export Movie Action, when run will open a Dialog where the user can specify the necessary
    /// Export Settings. It can then run this movie with precomputed Export Settings.
    internal class ExportMoviewAction : StoryboardAction
    {
        /// <summary>
        /// Finer sampling than the quick export's 0.75; it reaches OfflineStepsize through
        /// MovieQualitySettings.SamplingFactor.
        /// </summary>
        private const float FullQualityOfflineStepsize = 0.25f;

        /// The settings for a movie export. If <see cref="Settings"/> is previously set, the ExportMovieDialog
        /// with option to select the export settings will not pop up and precomputed Export Settings will be used.
        public MovieExportSettings Settings { get; set; }

        /// <summary>
        /// The memory budget starts at MaxVideoMemoryBytes and is replaced by the custom preference
        /// unless that is -1. The dialog is shown only when no Settings are preset and the run is
        /// interactive.
        /// </summary>
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            // Initial checks
            if(!InitExport(storyboard))
                return;

            var viewModel = storyboard.ViewModel;

            // Determine Channels used in Keyframes
            var clippingRegion = viewModel.ClippingRegion;
            // The number of channels visible in any keyframe; it feeds the dialog's size estimate.
            int channelCount = CalculateVisibleChannels(viewModel, storyboard.KeyFrames).Length;
            var totalSize = new[] { clippingRegion.SizeX, clippingRegion.SizeY, clippingRegion.SizeZ };

            var dataSettings = viewModel.InternalModel.RenderSettings.DataSettings;
            long maximumBytes = dataSettings.MaxVideoMemoryBytes;

            // But we may want to override the limit with a custom one
            long cvmb = EvePreferences.CustomVideoMemory;
            if (cvmb != -1)
                maximumBytes = cvmb;


            // Show an Export Dialog where the user can specify the Movie config
            if (Settings is null && !isHeadless)
            {
                using (var dialog = new MovieExportDialog(viewModel))
                {
                    // With fixed LOD the dialog gets the cached data size. With dynamic LOD it
                    // gets none; the quality is derived from LodBias, and the budget is capped at
                    // the smaller of GetMaxOverallSize and budget × adjustment factor, then
                    // preselected. E.g. 8 GB × 0.5 against a 6 GB maximum gives 4 GB.
                    if (viewModel.DataReader.UseDynamicLod == false)
                    {
                        var cacheInfo = viewModel.InternalModel.GetCacheInfo().First().Value;
                        int[] datasize = [cacheInfo.DataSizeX, cacheInfo.DataSizeY, cacheInfo.DataSizeZ];
                        dialog.SetDateSize(totalSize, datasize, channelCount, viewModel.InternalModel.Border, maximumBytes);
                    }
                    else
                    {
                        var viewSettings = viewModel.InternalModel.RenderSettings;
                        dialog.SetDateSize(totalSize, null, channelCount, viewModel.InternalModel.Border, maximumBytes);
                        // This writes to the live model's render settings, not to the offline
                        // copy.
                        viewSettings.DataSettings.DataQuality = BiasToQuality(viewSettings.DataSettings.LodBias);
                        maximumBytes = Math.Min(viewSettings.DataSettings.GetMaxOverallSize(), (long)(maximumBytes * EvePreferences.VideoMemoryAdjustmentFactor));
                        dialog.SelectDataSize(maximumBytes);
                    }

                    if (dialog.ShowDialog(storyboard) != DialogResult.OK)
                        return;

                    Settings = dialog.Settings;
                }
            }

            // Supersampling follows the user preference; no accumulation is requested.
            var movieQualitySettings = new MovieQualitySettings(
               FullQualityOfflineStepsize,
               0,
               EvePreferences.UseOfflineSupersampling
           );

            InternalRun(Settings, movieQualitySettings, viewModel, storyboard.KeyFrames, isHeadless);
            Settings = null;
        }

        /// <summary>
        /// Runs the export for both actions. It first ends momentum and any active interactor on
        /// the live view, then copies the model without a scalebar and configures the copy. After
        /// that it builds a data reader for the chosen volume size and channels, sets up the
        /// legend, scalebar and job, and schedules the job modally, with preferences restored
        /// afterwards.
        /// </summary>
        public static void InternalRun(MovieExportSettings settings, MovieQualitySettings movieQualitySettings, EveViewerModel viewModel, KeyFrameList keyframes, bool isHeadless)
        {
            if (viewModel.InternalModel.RenderSettings.MomentumModeActive)
            {
                viewModel.InternalModel.RenderSettings.resetMomentum();
                viewModel.InternalModel.EndInteractiveOperation();
            }

            viewModel.EveCore.DisengageActiveInteractor(true);

            // The scalebar is taken off before CreateOfflineModel so the copy carries none, and it
            // is put back right after.
            viewModel.RemoveScalebarFromView();

            // Create an Offline EveModel Copy that will be deleted after the Export has finished
            var offlineModel = viewModel.InternalModel.CreateOfflineModel(createScalebar:false);
            viewModel.AddScalebarToView();

            // Adjust the Settings offline
            offlineModel.InternalModel.SceneGeometry.Settings.LevelsOfTranslucency = Math.Max(offlineModel.InternalModel.SceneGeometry.Settings.LevelsOfTranslucency, EvePreferences.MinLevelsOfTranslucencyOffline);
            offlineModel.InternalModel.RenderSettings.PerformanceSettings.OfflineStepsize = movieQualitySettings.SamplingFactor;
            offlineModel.InternalModel.RenderSettings.MaxAccumulationCount = movieQualitySettings.AccumulationCount;
            offlineModel.InternalModel.RenderSettings.DataSettings.Cache16Bit = false;
            offlineModel.InternalModel.RenderSettings.UI.UIScaling = settings.UIScaling;

            // DataSettings
            offlineModel.InternalModel.RenderSettings.DataSettings.LodBias = EvePreferences.LodBias;

            // Number of "pixels per voxel" -> smaller value -> more steps but better quality
            offlineModel.InternalModel.RenderSettings.PerformanceSettings.StepsizeFactor = 0.5f;
            // Create a new data reader that will be used for the Export
            if (settings.DataResolution == 0)
            {
                var props = viewModel.DataReader.VolumeProperties;
                offlineModel.InternalModel.RenderSettings.DataSettings.OfflineVolumeSize = new BlockSize(props.SizeX, props.SizeY, props.SizeZ);
            }
            else
            {
                var viewSize = viewModel.getScope().Bounds;
                var vecSize = new Vector3(viewSize.SizeX, viewSize.SizeY, viewSize.SizeZ);
                float ratio = settings.DataResolution / 100f;
                offlineModel.InternalModel.RenderSettings.DataSettings.OfflineVolumeSize = new BlockSize(Math.Max(1, (int)(vecSize.X * ratio)), Math.Max(1, (int)(vecSize.Y * ratio)), Math.Max(1, (int)(vecSize.Z * ratio)));
            }

            // The export reads through its own reader on the offline model, with LOD use and
            // override taken from the settings.
            var offlineDataReader = new SisDataReader(offlineModel.InternalModel, settings.UseLod, settings.LodLevelOverride);
            offlineDataReader.Interpolation = viewModel.DataInterpolation;

            // Determine the channels in the storyboard and use just the information
            var channels = CalculateVisibleChannels(viewModel, keyframes);

            // If a specific channel is set in the scripting, use only this channel for the export
            if (settings.ChannelOverride >= 0)
                channels = new uint[] { (uint)settings.ChannelOverride };

            // Data is loaded at the first keyframe's timepoint; the Run paths reach this only
            // after InitExport has ensured at least two keyframes.
            offlineDataReader.SetData(viewModel, viewModel.getDocument(), viewModel.getScope(), keyframes[0].Bookmark.Timepoint, channels, false, viewModel.ClippingRegion, viewModel.GetObjectClipping());

            // Scene geometry and tracks copied from the live model are cleared from the offline
            // model.
            offlineModel.InternalModel.SceneGeometry.ClearAll();
            offlineModel.InternalModel.RenderSettings.TrackCollection.ClearTrackCollection();

            // Legend
            offlineModel.InternalModel.RenderSettings.PerformanceSettings.ScissoringEnablement = ScissoringEnablement.Legend;
            viewModel.RemoveLegendFromModel(offlineModel.InternalModel);
            var legend = new EveLegend(viewModel, offlineModel.InternalModel);
            legend.UpdateLegend(viewModel);


            // Scalebar
            var scalebar = new OfflineScalebar(viewModel.getScope().Bounds.SizeX, viewModel.getScope().PixelSize.X);
            scalebar.IsVisible = viewModel.GetAdapter<RenderSettingsModel>().IsScalebarVisible;

            settings.BlockCacheSize = AbstractHighResolutionAction.DetermineBLockCacheSize(viewModel, offlineModel.InternalModel);

            var job = new MovieExportJob();
            job.InitKeyframes(keyframes, settings, scalebar, movieQualitySettings.UseSuperSampling);
            job.InitEveCore(offlineModel.InternalModel, offlineDataReader);
            job.InitObjectHandler(new OfflineObjectHandler(viewModel, offlineModel.InternalModel));
            job.SetLegend(legend);

            // Only interactive runs listen for completion, so a failure message is never shown to
            // scripts.
            if (!isHeadless)
                job.JobFinished += OnExportJobFinished;

            // At first we increase the max vram just like in offline
            // Later settings are restored to the original ones
            var derivedQuality = EvePreferences.DataQuality;
            // When GPU purging is on, online rendering is suspended and data quality is dropped to
            // Draft while the job is scheduled. The saved quality is put back in the block below.
            if (PerformancePreferences.Current.PurgeGpuStorageOnOffline)
            {
                viewModel.Controller.SuspendOnlineRendering();
                EvePreferences.DataQuality = DataQualitySetting.Draft;
                EvePreferences.RaisePreferencesChanged();
            }

            Browser.JobManager.schedule(job, JobSchedulingFlags.Modal); // <-- CHANGED TO MODAL BECAUSE WHEN DONE WITH OFFLINE DATASET FILTERING WON'T BY POSSIBLE -> DOESN'T CALL RESUMEONLINERENDERING()

            // Restore the original settings
            if (PerformancePreferences.Current.PurgeGpuStorageOnOffline)
            {
                EvePreferences.DataQuality = derivedQuality;
                EvePreferences.RaisePreferencesChanged();
                viewModel.Controller.ResumeOnlineRendering(false);
            }
        }

        /// <summary>
        /// Refuses export with fewer than two keyframes, with a missing scope or one with zero T, Z
        /// or C size, or with no data loaded. Preview and movie player are stopped only when every
        /// check passes.
        /// </summary>
        public bool InitExport(Storyboard storyboard)
        {
            // Some initial checks to ensure the movie can be exported
            if (storyboard.KeyFrames.Count < 2)
                return false;

            var scope = storyboard.ViewModel.getScope();
            if (scope is null || scope.Bounds.SizeT == 0 || scope.Bounds.SizeZ == 0 || scope.Bounds.SizeC == 0)
                return false;

            if (storyboard.ViewModel.InternalModel.RenderSettings.HasData == false)
                return false;

            storyboard.StopPreview();
            storyboard.ViewModel.MoviePlayerRunning = false;

            return true;
        }

        private static void OnExportJobFinished(Job job)
        {

            // Only Failure produces a message; other results finish silently.
            if (job.Result == JobResult.Failure)
            {
                BrowserUI.RunAsync(ShowExportErrorMessage);
            }
        }

        private static void ShowExportErrorMessage()
        {
            var MB = new BrowserControls.MessageBox(
                string.Empty,
                "The Movie Export was not successful. Please check your settings and try again.",
                "Movie export failed",
                null,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error,
                2022
                );
            BrowserUI.WindowManager.showDialog(MB);
        }

        /// <summary>
        /// Collects, in first-seen order, every channel that is visible in any keyframe, below the
        /// scope's channel count and below 8. E.g. with SizeC 3, frames showing {0, 2} and {2, 5}
        /// give {0, 2}. The result is empty when no channel is visible.
        /// </summary>
        protected static uint[] CalculateVisibleChannels(EveViewerModel viewModel, KeyFrameList keyframes)
        {
            var list = new List<uint>();
            uint channelCount = Math.Min(8, (uint)viewModel.getScope().Bounds.SizeC);

            foreach (var frame in keyframes)
            {
                list.AddRange(
                    from chan in frame.Bookmark.Channels
                    where chan.Visible && chan.SisChannel < channelCount
                    select chan.SisChannel
                );
            }

            return list.Distinct().ToArray();
        }

        /// <summary>
        /// Maps the LOD bias to a data quality; any value not listed maps to Standard.
        /// </summary>
        internal static DataQualitySetting BiasToQuality(LodBias bias)
        {
            return bias switch
            {
                LodBias.High => DataQualitySetting.Draft,
                LodBias.Medium => DataQualitySetting.Preview,
                LodBias.Adaptive => DataQualitySetting.Adaptive,
                LodBias.Auto => DataQualitySetting.Auto,
                _ => DataQualitySetting.Standard,
            };
        }
    }

    internal class LoadStoryboardAction : StoryboardAction
    {
        public string Filename { get; set; }

        /// <summary>
        /// An existing Filename is loaded directly. Otherwise headless runs return, and interactive
        /// runs ask for a .storyboard file starting at the last known configuration path;
        /// cancelling loads nothing.
        /// </summary>
        public override void Run(Storyboard storyboard, bool isHeadless = false)
        {
            var filename = Filename;
            if (!File.Exists(filename))
            {
                if (isHeadless)
                    return;

                using (var loadDialog = new OpenFileDialog())
                {
                    var document = storyboard.ViewModel.getDocument();
                    loadDialog.InitialDirectory =
                        Browser.LocationService.GetLastKnownDocumentPath(document, KnownPaths.Configuration);
                    loadDialog.Filter = "Storyboard files (*.storyboard)|*.storyboard|All files (*.*)|*.*";
                    if (loadDialog.ShowDialog(storyboard) != DialogResult.OK)
                    {
                        return;
                    }

                    filename = loadDialog.FileName;
                }
            }

            storyboard.LoadKeyframesFromFile(filename);
        }
    }
}
