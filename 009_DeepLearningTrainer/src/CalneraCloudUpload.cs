using AITrainings;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
using System.Collections.Generic;
using System.Linq;

namespace DeepLearningTrainer
{
    // Collects the training data of the trainer view model and hands it to the
    // upload dialog of the AITrainings module.
    internal class CalneraCloudUpload
    {
        private readonly TrainerViewModel m_viewModel;
        private readonly calnera.browser.Document m_document;

        public CalneraCloudUpload(TrainerViewModel viewModel, calnera.browser.Document document)
        {
            m_viewModel = viewModel;
            m_document = document;
        }

        public void ShowUploadDialog()
        {
            // Prepare the dialog options including metadata about the current training
            UploadDialogDisplayOptions options = GetUploadDialogOptions();
            if (options == null){
                return;
            }
            // Open the dialog to choose what image sets to upload
            UploadManager uploadManager = new UploadManager();
            uploadManager.ShowUploadDialog(m_document, options);
        }

        // Builds one upload-dialog list entry for an image set.
        private static UploadImageSetItem CreateUploadItem(calnera.ImageAbstraction.IImage5D image, int objectCount, bool isCurrent)
        {
            return new UploadImageSetItem
            {
                Id = image.Id,
                Name = ScopeLabelProvider.GetLabel(image),
                ObjectCount = objectCount,
                IsCurrent = isCurrent,
                IsSelected = objectCount > 0
            };
        }

        // Generates UploadDialogDisplayOptions from the current trainer state, including
        // the usable image sets with their assigned object counts and the classes.
        private UploadDialogDisplayOptions GetUploadDialogOptions()
        {
            // Reads the channels through m_viewModel before the null check below, so a null view
            // model throws here instead of returning null. A null or empty channel list means
            // there is nothing to upload and yields null.
            int[] selectedChannelIds = m_viewModel.TrainingSetup.Channels;
            if (m_viewModel == null || m_document == null || selectedChannelIds == null || selectedChannelIds.Length == 0)
            {
                return null;
            }

            // List all image sets usable for training
            var usable = ValidationHelper.GetImagesetsUsableForTraining(
                m_viewModel.PixelType, m_document, selectedChannelIds, m_viewModel.IsLocalTraining, false);

            // Count the assigned objects per image set
            var classAssignedObjectsPerImageSet = m_viewModel.Classes
                .SelectMany(c => c.AssignedObjects)     // TrainerClassViewModel -> IEnumerable<TrainerClassItem>
                .GroupBy(classItem => classItem.ImageId)
                .ToDictionary(g => g.Key, g => g.Count());

            var matchingImageSets = new List<UploadImageSetItem>();
            bool hasTimepoints = false;
            bool hasPlanes = false;
            // Iterate all of the usable image sets and create upload items for them.
            foreach (var usableEntry in usable)
            {
                calnera.ImageAbstraction.IImage5D image = usableEntry.Image;
                // Image sets without any assigned objects are absent from the dictionary, so
                // TryGetValue leaves the count at 0 and the item starts unselected.
                classAssignedObjectsPerImageSet.TryGetValue(image.Id, out int assignedObjectCountin);
                // Reference comparison: only the exact image instance the trainer currently shows
                // is marked as current.
                var formatiertesImageset = CreateUploadItem(image, assignedObjectCountin, m_viewModel.CurrentImage == image);
                matchingImageSets.Add(formatiertesImageset);

                // Detect high-dimensional input
                hasPlanes |= image.Bounds.SizeZ > 1;
                // Flags stay true once any usable image set has more than one plane or timepoint,
                // e.g. one set with SizeT = 5 marks the whole upload as time-resolved.
                hasTimepoints |= image.Bounds.SizeT > 1;
            }

            // Pre-select the current image set if there are no training image sets
            if (m_viewModel.TrainingImagesets.Length == 0)
            {
                // With no training image sets yet, the current image set is selected even when it
                // has zero objects; if it is not usable for training, nothing is selected.
                var newImageset = matchingImageSets.FirstOrDefault(x => x.IsCurrent);
                if (newImageset != null)
                {
                    newImageset.IsSelected = true;
                }
            }

            // Each class becomes a pair of its tag name, derived from the training title, and its
            // display name, with background classes always named "background".
            var classes = m_viewModel.Classes.Select(c => (ObjectsHelper.GetClassTagName(m_viewModel.Title, c.Name),
                                                             c.IsBackgroundClass ? "background" : c.Name)).ToArray();

            // The hidden-sets warning appears when some image sets of the document were filtered
            // out as unusable, e.g. 3 usable of 5.
            UploadDialogDisplayOptions options = new UploadDialogDisplayOptions()
            {
                DataSetName = m_viewModel.Title,
                ShowHiddenImageSetsWarning = usable.Length < m_document.ImageContainer.ImageCount,
                SingleImageSetModeActive =  m_document.ImageContainer.ImageCount <= 1,
                MatchingImageSets = matchingImageSets,
                HasPlanes = hasPlanes,
                HasTimepoints = hasTimepoints,
                ChannelNames = string.Join(", ", m_viewModel.SelectedChannels.Select(channel => channel.Name)),
                ChannelIds = m_viewModel.SelectedChannels.Select(c => c.Id).ToArray(),
                PixelType = m_viewModel.PixelType.Info().Name,
                ModelType = m_viewModel.IsSemanticSegmentation ? Resources.ResourceStrings.DLTrainer_ModelType_Semantic : Resources.ResourceStrings.DLTrainer_ModelType_Instance,
                IsSemanticSegmentation = m_viewModel.IsSemanticSegmentation,
                Classes = classes,
                TrainingGuid = m_viewModel.Guid
            };
            // Never null on this path; null is returned only when the channel setup is missing,
            // and ShowUploadDialog then opens no dialog.
            return options;
        }
    }
}
