/*
 * Static helpers that connect the machine-learning palette view models to the classifier library
 * and the viewer. Class tags are built from a class name plus the panel's training name, and new
 * classes get the lowest-numbered unused default name and the first unused palette color. Feature
 * sets are compared field by field and position by position, and a fixed series of built-in
 * feature templates is produced on demand. Object helpers read the viewer context's stack model,
 * document and view selection. Deletions are packaged as one undoable history entry but are not
 * run here, and a class's object list is synchronized against a list of object infos.
 */
using calnera.analysis.classifier;
using calnera.browser.MachineLearningPalette.model.saveInMetaData;
using calnera.browser.MachineLearningPalette.Resources;
using calnera.browser.MachineLearningPalette.viewmodels;
using calnera.browser.util;
using calnera.objectstore;
using calnera.objectstore.commands;

using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser.MachineLearningPalette.model
{
    /// <summary>
    /// Derives identifying strings and default names and colors for class view models.
    /// </summary>
    internal static class ClassHelper
    {
        /// <summary>
        /// The tag joins the class name with the panel's training name through the serializer.
        /// Neither argument is null-checked.
        /// </summary>
        public static string GetClassTag(PCPanelViewModel vm, ClassItemViewModel classVM)
        {
            return MachineLearningSerializer.CreateTag(classVM.Name, vm.TrainingName);
        }

        /// <summary>
        /// Returns an empty string when the panel is missing or the index is past the end. For
        /// example, with three classes, index 3 gives an empty string and index 2 gives the last
        /// class's tag.
        /// </summary>
        public static string GetClassTag(PCPanelViewModel vm, int index)
        {
            if (vm == null || vm.Classes.Count <= index)
            {
                return string.Empty;
            }

            return MachineLearningSerializer.CreateTag(vm.Classes[index].Name, vm.TrainingName);
        }

        /// <summary>
        /// Tries the default name pattern with index 1, 2, 3 and so on, and returns the first
        /// formatted name no existing class uses. For example, if the names for 1 and 2 are taken,
        /// it returns the name for 3. A null collection gives the name for 1. Matching is exact
        /// string equality, so a name differing only in case counts as free.
        /// </summary>
        public static string GetValidClassName(IEnumerable<ClassItemViewModel> mlClasses)
        {
            var index = 1;
            var className = string.Format(ResourceStrings.ImageML_DefaultClassName, index.ToString());
            if (mlClasses != null)
            {
                // The names are copied once so the loop does not re-enumerate the source on every
                // check.
                var classNames = mlClasses.Select(cl => cl.Name).ToList();
                while (classNames.Contains(className))
                {
                    index++;
                    className = string.Format(ResourceStrings.ImageML_DefaultClassName, index.ToString());
                }
            }

            return className;
        }

        /// <summary>
        /// Returns the first palette entry, scanned from index 0 up to ColorCount - 1, that no
        /// existing class uses. For example, if palette colors 0 and 1 are taken, color 2 is
        /// returned. A null collection gives palette color 0.
        /// </summary>
        public static int GetClassColor(IEnumerable<ClassItemViewModel> mlClasses)
        {
            if (mlClasses != null)
            {
                var colors = new List<int>();
                foreach (ClassItemViewModel mlClass in mlClasses)
                {
                    // Colors are converted to integers so they can be compared directly with the
                    // integer palette entries.
                    colors.Add(ColorExtensions.ConvertToInteger(mlClass.Color));
                }

                for (int i = 0; i < ClassificationColors.ColorCount; i++)
                {
                    var nextFreeColor = ClassificationColors.GetColor(i);
                    if (!colors.Exists(existingColor => existingColor == nextFreeColor))
                    {
                        return nextFreeColor;
                    }
                }

                // Reached only when every palette entry is in use. The palette index is then the
                // class count, and the collection is enumerated a second time to get it.
                return ClassificationColors.GetColor(mlClasses.Count());
            }
            else
            {
                return ClassificationColors.GetColor(0);
            }
        }
    }

    /// <summary>
    /// Compares feature sets and provides the built-in feature-set templates.
    /// </summary>
    internal static class FeatureSetHelper
    {
        /// <summary>
        /// Two sets are equal only if both are non-null and they match in count, 3D flag, sample
        /// count, zoom, pixel sizes and every feature at the same position. Two null sets compare
        /// as unequal.
        /// </summary>
        public static bool CheckFeatureSetEquality(FeatureSet set1, FeatureSet set2)
        {
            if (set1 == null || set2 == null || set1.Count != set2.Count)
            {
                return false;
            }
            else
            {
                if (set1.Contains3DFeatures != set2.Contains3DFeatures || set1.SampleCount != set2.SampleCount)
                {
                    return false;
                }

                if(set1.FeatureZoom != set2.FeatureZoom)
                {
                    return false;
                }

                // The tolerance is one millionth of the smallest pixel size across both sets. For
                // example, if the smallest size is 0.5, the tolerance is 5e-7, so sizes 2.0 and
                // 2.0000001 still match. If any pixel size is 0, the tolerance is 0 and the sizes
                // must match exactly.
                var pixelSizeTolerance = Math.Min(
                    Math.Min(Math.Min(set1.PixelSizeX, set1.PixelSizeY), set1.PixelSizeZ),
                    Math.Min(Math.Min(set2.PixelSizeX, set2.PixelSizeY), set2.PixelSizeZ)) * 1e-6;
                if (Math.Abs(set1.PixelSizeX - set2.PixelSizeX) > pixelSizeTolerance ||
                    Math.Abs(set1.PixelSizeY - set2.PixelSizeY) > pixelSizeTolerance ||
                    Math.Abs(set1.PixelSizeZ - set2.PixelSizeZ) > pixelSizeTolerance)
                {
                    return false;
                }

                // Features are compared by position, so the same features in a different order
                // make the sets unequal.
                for (int i = 0; i < set1.Count; i++)
                {
                    // Scales are compared with exact equality, with no tolerance as used for the
                    // pixel sizes.
                    if (set1[i].Descriptor.Name != set2[i].Descriptor.Name || // check if feature names are identical
                        set1[i].Scale != set2[i].Scale || // check if feature scales are identical
                        set1[i].AllowIPLCalculations != set2[i].AllowIPLCalculations ||
                        set1[i].Is3DFeature != set2[i].Is3DFeature)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// A lazy iterator that builds fresh FeatureSet objects on every enumeration. It yields
        /// seven templates in this order: Automatic, EM_Robust, Fast, EM_Fine, EM_Large, EM_All and
        /// Custom. Each template adds entries for each listed group at each listed scale, grouped
        /// by feature group.
        /// </summary>
        internal static IEnumerable<FeatureTemplate> GetBuiltInFeatureTemplates()
        {
            // feature set with MachineLearning default values
            FeatureSet set1 = new FeatureSet(1);
            // This set covers four groups at seven scales (0.3, 0.7, 1.0, 1.6, 3.5, 5.0 and 10.0),
            // giving 28 entries.
            set1.Add(ClassifierFeatureGroup.GaussianSmoothing, 0.3, false);
            set1.Add(ClassifierFeatureGroup.GaussianSmoothing, 0.7, false);
            set1.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.0, false);
            set1.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.6, false);
            set1.Add(ClassifierFeatureGroup.GaussianSmoothing, 3.5, false);
            set1.Add(ClassifierFeatureGroup.GaussianSmoothing, 5.0, false);
            set1.Add(ClassifierFeatureGroup.GaussianSmoothing, 10.0, false);
            set1.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 0.3, false);
            set1.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 0.7, false);
            set1.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.0, false);
            set1.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.6, false);
            set1.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 3.5, false);
            set1.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 5.0, false);
            set1.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 10.0, false);
            set1.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 0.3, false);
            set1.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 0.7, false);
            set1.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.0, false);
            set1.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.6, false);
            set1.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 3.5, false);
            set1.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 5.0, false);
            set1.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 10.0, false);
            set1.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 0.3, false);
            set1.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 0.7, false);
            set1.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.0, false);
            set1.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.6, false);
            set1.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 3.5, false);
            set1.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 5.0, false);
            set1.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 10.0, false);
            yield return new FeatureTemplate(set1, "Automatic");

            // Feature set as used in EM robust mode
            FeatureSet set2 = new FeatureSet(1);
            // Same four groups but without scale 0.3, giving 24 entries.
            set2.Add(ClassifierFeatureGroup.GaussianSmoothing, 0.7, false);
            set2.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.0, false);
            set2.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.6, false);
            set2.Add(ClassifierFeatureGroup.GaussianSmoothing, 3.5, false);
            set2.Add(ClassifierFeatureGroup.GaussianSmoothing, 5.0, false);
            set2.Add(ClassifierFeatureGroup.GaussianSmoothing, 10.0, false);
            set2.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 0.7, false);
            set2.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.0, false);
            set2.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.6, false);
            set2.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 3.5, false);
            set2.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 5.0, false);
            set2.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 10.0, false);
            set2.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 0.7, false);
            set2.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.0, false);
            set2.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.6, false);
            set2.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 3.5, false);
            set2.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 5.0, false);
            set2.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 10.0, false);
            set2.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 0.7, false);
            set2.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.0, false);
            set2.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.6, false);
            set2.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 3.5, false);
            set2.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 5.0, false);
            set2.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 10.0, false);
            yield return new FeatureTemplate(set2, "EM_Robust");

            // Feature set as used in EM fast mode
            FeatureSet set3 = new FeatureSet(1);
            // Only smoothing and gradient magnitude at six scales, giving 12 entries.
            set3.Add(ClassifierFeatureGroup.GaussianSmoothing, 0.7, false);
            set3.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.0, false);
            set3.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.6, false);
            set3.Add(ClassifierFeatureGroup.GaussianSmoothing, 3.5, false);
            set3.Add(ClassifierFeatureGroup.GaussianSmoothing, 5.0, false);
            set3.Add(ClassifierFeatureGroup.GaussianSmoothing, 10.0, false);
            set3.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 0.7, false);
            set3.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.0, false);
            set3.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.6, false);
            set3.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 3.5, false);
            set3.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 5.0, false);
            set3.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 10.0, false);
            yield return new FeatureTemplate(set3, "Fast");

            // Feature set as used in EM fine mode
            FeatureSet set4 = new FeatureSet(1);
            // Four groups at the small scales 0.3 to 1.6, giving 16 entries.
            set4.Add(ClassifierFeatureGroup.GaussianSmoothing, 0.3, false);
            set4.Add(ClassifierFeatureGroup.GaussianSmoothing, 0.7, false);
            set4.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.0, false);
            set4.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.6, false);
            set4.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 0.3, false);
            set4.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 0.7, false);
            set4.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.0, false);
            set4.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.6, false);
            set4.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 0.3, false);
            set4.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 0.7, false);
            set4.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.0, false);
            set4.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.6, false);
            set4.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 0.3, false);
            set4.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 0.7, false);
            set4.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.0, false);
            set4.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.6, false);
            yield return new FeatureTemplate(set4, "EM_Fine");

            // Feature set as used in EM large mode
            FeatureSet set5 = new FeatureSet(1);
            // Four groups at the large scales 1.6 to 10.0, giving 16 entries.
            set5.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.6, false);
            set5.Add(ClassifierFeatureGroup.GaussianSmoothing, 3.5, false);
            set5.Add(ClassifierFeatureGroup.GaussianSmoothing, 5.0, false);
            set5.Add(ClassifierFeatureGroup.GaussianSmoothing, 10.0, false);
            set5.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.6, false);
            set5.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 3.5, false);
            set5.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 5.0, false);
            set5.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 10.0, false);
            set5.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.6, false);
            set5.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 3.5, false);
            set5.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 5.0, false);
            set5.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 10.0, false);
            set5.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.6, false);
            set5.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 3.5, false);
            set5.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 5.0, false);
            set5.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 10.0, false);
            yield return new FeatureTemplate(set5, "EM_Large");

            // Feature set as used in EM all
            FeatureSet set6 = new FeatureSet(1);
            // Same groups, scales and order as the EM_Robust set, giving 24 entries.
            set6.Add(ClassifierFeatureGroup.GaussianSmoothing, 0.7, false);
            set6.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.0, false);
            set6.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.6, false);
            set6.Add(ClassifierFeatureGroup.GaussianSmoothing, 3.5, false);
            set6.Add(ClassifierFeatureGroup.GaussianSmoothing, 5.0, false);
            set6.Add(ClassifierFeatureGroup.GaussianSmoothing, 10.0, false);
            set6.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 0.7, false);
            set6.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.0, false);
            set6.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.6, false);
            set6.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 3.5, false);
            set6.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 5.0, false);
            set6.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 10.0, false);
            set6.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 0.7, false);
            set6.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.0, false);
            set6.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.6, false);
            set6.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 3.5, false);
            set6.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 5.0, false);
            set6.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 10.0, false);
            set6.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 0.7, false);
            set6.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.0, false);
            set6.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.6, false);
            set6.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 3.5, false);
            set6.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 5.0, false);
            set6.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 10.0, false);
            yield return new FeatureTemplate(set6, "EM_All");

            // Custom Featureset
            FeatureSet set7 = new FeatureSet(1);
            // Same groups, scales and order as the Automatic set, giving 28 entries.
            set7.Add(ClassifierFeatureGroup.GaussianSmoothing, 0.3, false);
            set7.Add(ClassifierFeatureGroup.GaussianSmoothing, 0.7, false);
            set7.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.0, false);
            set7.Add(ClassifierFeatureGroup.GaussianSmoothing, 1.6, false);
            set7.Add(ClassifierFeatureGroup.GaussianSmoothing, 3.5, false);
            set7.Add(ClassifierFeatureGroup.GaussianSmoothing, 5.0, false);
            set7.Add(ClassifierFeatureGroup.GaussianSmoothing, 10.0, false);
            set7.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 0.3, false);
            set7.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 0.7, false);
            set7.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.0, false);
            set7.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 1.6, false);
            set7.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 3.5, false);
            set7.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 5.0, false);
            set7.Add(ClassifierFeatureGroup.HessianOfGaussianEigenvalues, 10.0, false);
            set7.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 0.3, false);
            set7.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 0.7, false);
            set7.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.0, false);
            set7.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 1.6, false);
            set7.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 3.5, false);
            set7.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 5.0, false);
            set7.Add(ClassifierFeatureGroup.GaussianGradientMagnitude, 10.0, false);
            set7.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 0.3, false);
            set7.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 0.7, false);
            set7.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.0, false);
            set7.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 1.6, false);
            set7.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 3.5, false);
            set7.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 5.0, false);
            set7.Add(ClassifierFeatureGroup.DifferenceOfGaussian, 10.0, false);
            yield return new FeatureTemplate(set7, "Custom");
        }
    }

    /// <summary>
    /// Handles help requests for the palette's controls.
    /// </summary>
    internal static class HelpHelper
    {
        /// <summary>
        /// The signature matches a WinForms help event handler. It opens a fixed context-help
        /// topic.
        /// </summary>
        public static void OnHelpRequested(object sender, System.Windows.Forms.HelpEventArgs hevent)
        {
            BrowserControls.ContextHelpProvider.ShowHelp(7009);
            // Marking the event handled stops any further default help processing for this
            // request.
            hevent.Handled = true;
        }
    }

    /// <summary>
    /// Links object item view models to the viewer's selection, the document's object store and the
    /// jump-to-object actions.
    /// </summary>
    internal static class ObjectHelper
    {
        /// <summary>
        /// Does nothing if the context, stack model or selection is missing. The item itself is not
        /// null-checked.
        /// </summary>
        public static void AddObjectToSelection(ObjectItemViewModel vm, ViewerContext viewerContext)
        {
            ViewSelection selection = viewerContext?.getStackViewModel()?.getViewSelection();
            if (selection == null)
            {
                return;
            }

            selection.Add(vm.Id);
        }

        /// <summary>
        /// Only builds the command; running it is left to the caller. Returns null when there is no
        /// document. The ids are copied into an array when the command is created.
        /// </summary>
        public static DeleteObjectsCommand CreateDeleteObjectCommand(IEnumerable<long> idsToDelete, ViewerContext viewerContext)
        {
            Document document = viewerContext?.getDocument();
            if (document == null)
            {
                return null;
            }

            DeleteObjectsCommand command = new DeleteObjectsCommand(document);
            command.SetObjectIds(idsToDelete.ToArray());

            return command;
        }

        /// <summary>
        /// Bundles the object deletion and a save of the training metadata into one combined
        /// command, so a single history entry covers both. The delete is added before the save. The
        /// command is returned for the caller to run. The viewer context must be non-null, because
        /// getDocument is called on it directly.
        /// </summary>
        public static CombinedUndoableCommand DeleteObjects(IEnumerable<long> idsToDelete, ViewerContext viewerContext, RandomForestClassifierDescriptor currentTraining)
        {
            DeleteObjectsCommand delObjCommand = CreateDeleteObjectCommand(idsToDelete, viewerContext);
            CombinedUndoableCommand combinedCommand = new CombinedUndoableCommand(viewerContext.getDocument());
            combinedCommand.AddUndoableCommand(delObjCommand);
            SaveTrainingMetadataCommand savingCommand = new SaveTrainingMetadataCommand(viewerContext.getDocument(),
                                                                                        currentTraining, false);
            combinedCommand.AddUndoableCommand(savingCommand);
            combinedCommand.Description = ResourceStrings.ImageML_HistoryEntry_DeleteObject;
            // With this flag set, the combined command is recorded under the delete-object
            // description.
            combinedCommand.PutIntoHistory = true;
            return combinedCommand;
        }

        /// <summary>
        /// Returns the scope label of the image with the given scope id. Returns an empty string
        /// when there is no context or container, or when the container holds exactly one image, so
        /// labels appear only when there are several images to tell apart.
        /// </summary>
        public static string GetImageSetName(long scopeID, ViewerContext viewerContext)
        {
            if (viewerContext == null)
            {
                return string.Empty;
            }

            var imageContainer = viewerContext?.getStackViewModel()?.getDocument()?.ImageContainer;
            if (imageContainer == null || imageContainer.ImageCount == 1)
            {
                return string.Empty;
            }

            return calnera.browser.labelprovider.ScopeLabelProvider.GetLabel(imageContainer.GetImage(scopeID));
        }

        /// <summary>
        /// Mirrors AddObjectToSelection and does nothing when there is no selection.
        /// </summary>
        public static void RemoveObjectFromSelection(ObjectItemViewModel vm, ViewerContext viewerContext)
        {
            ViewSelection selection = viewerContext?.getStackViewModel()?.getViewSelection();
            if (selection == null)
            {
                return;
            }

            selection.Remove(vm.Id);
        }

        /// <summary>
        /// Makes the class's object list match objList by id. Missing ids are appended, and items
        /// whose id is not in objList are removed. Existing items with matching ids are kept and
        /// not rebuilt. For example, a class holding ids {1, 2} synced with {2, 3} ends as {2, 3}.
        /// A duplicate id in objList is added only once, because the second check finds the item
        /// just added.
        /// </summary>
        public static void UpdateObjectStripesForClass(List<MLObjectInfo> objList, ClassItemViewModel pcClass, ViewerContext viewerContext)
        {
            foreach (var obj in objList)
            {
                if (!pcClass.Objects.Any(mlObj => mlObj.Id == obj.ID))
                {
                    AddObjectToClass(pcClass, obj, viewerContext);
                }
            }

            // Removals are collected first so the class's collection is not changed while it is
            // being enumerated.
            List<ObjectItemViewModel> objectsToRemove = new List<ObjectItemViewModel>();
            foreach (var mlObject in pcClass.Objects)
            {
                if (!objList.Any(objInList => objInList.ID == mlObject.Id))
                {
                    objectsToRemove.Add(mlObject);
                }
            }
            foreach (var object2remove in objectsToRemove)
            {
                pcClass.Objects.Remove(object2remove);
            }
        }

        /// <summary>
        /// Does nothing without a context or for id -1. Otherwise it sets the scope to the object's
        /// image, then runs the jump action, then makes this object the only selected one. When a
        /// document is present, ScopeId must have a value.
        /// </summary>
        public static void ZoomToAndSelectObject(ObjectItemViewModel vm, ViewerContext viewerContext)
        {
            if (viewerContext == null || vm.Id == -1)
            {
                return;
            }

            //First do some scope handling
            //An object cannot be visible if scope isn't set correctly
            var stackModel = viewerContext.getStackViewModel();
            // The scope is set first because the object cannot be shown while another image is in
            // scope.
            if (stackModel != null && stackModel.getDocument() != null)
            {
                calnera.browser.commands.StackViewModelCommands.SetScope(viewerContext, stackModel.getDocument().ImageContainer.GetImage(vm.ScopeId.Value));
            }

            // The eve viewer has its own jump action, and every other viewer uses the object store
            // UI's action.
            string actionId = viewerContext.getViewerFactoryId() == "eveviewerplugin.viewer.eve" ? "eveviewer.actions.JumpToObject" : "objectstoreui.actions.JumpToObject";
            calnera.browser.actions.JumpToObject showObjectsAction = new calnera.browser.actions.JumpToObject();
            showObjectsAction.ObjectId = vm.Id;
            // The action is told not to select, because the selection is replaced explicitly at
            // the end.
            showObjectsAction.SelectObject = false;
            calnera.BrowserUI.ActionManager.runActionWithLogging(actionId, viewerContext, showObjectsAction, "ml_image");

            ViewSelection selection = viewerContext?.getStackViewModel()?.getViewSelection();
            if (selection == null)
            {
                return;
            }
            // Clearing before adding leaves exactly one selected object.
            selection.Clear();
            selection.Add(vm.Id);
        }

        /// <summary>
        /// Appends a new item built from the class's Site, the object info and its image-set name.
        /// ScopeID must have a value.
        /// </summary>
        private static void AddObjectToClass(ClassItemViewModel classVM, MLObjectInfo objInfo, ViewerContext viewerContext)
        {
            ObjectItemViewModel objItem = new ObjectItemViewModel(classVM.Site, objInfo, GetImageSetName(objInfo.ScopeID.Value, viewerContext));
            classVM.Objects.Add(objItem);
        }
    }

    /// <summary>
    /// Creates the metadata helper used by the training panel.
    /// </summary>
    internal static class TrainingHelper
    {
        /// <summary>
        /// Each call wraps a new serializer in a UI adapter keyed to the panel's activation action
        /// id, and binds the result to the given document.
        /// </summary>
        public static calnera.analysis.classifier.MLMetaInfoHelper CreatePCPanelMetaInfoHelper(Document document)
        {
            var activationID = "machinelearning.actions.ShowTrainigPanel";
            var uiAdapter = new IUIAdapter<calnera.machinelearning.core.ISerializer>(new MachineLearningSerializer(), activationID);
            return new MLMetaInfoHelper(document, uiAdapter);
        }
    }
}
