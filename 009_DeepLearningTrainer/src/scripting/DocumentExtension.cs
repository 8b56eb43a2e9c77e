/*
 * Adds two scripting functions on the document. The first lists stored trainings as PyTrainingInfo
 * values. The second rebuilds a ready-to-run PyTraining from one of those entries and an image
 * set. Loading reads the stored trainer setup through DLTrainerMetadata and takes class names and
 * colors from it. It fills the other TrainingSettings from DLTrainerPreferences and from the
 * script's arguments. The returned object only holds settings; nothing trains until PyTraining.run
 * is called.
 */
namespace DeepLearningTrainer.scripting
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Collections.Generic;
    using System.Drawing;

    using calnera.browser;

    using calnera.ImageAbstraction;

    using Microsoft.Extensions.Logging;

    using TeltaTec.Scripting;

    using DeepLearningTrainer.data;
    using DeepLearningTrainer.preferences;
    using DeepLearningTrainer.statistics;

    [ScriptingType("calnera_core.Document")]
    internal class DocumentExtension
    {
        /// <summary>
        /// Returns an array of all existing Deep Learning training information instances.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>An array of <see cref="PyTrainingInfo"/>.</returns>
        [ScriptingDoc("Returns an array of all existing Deep Learning training information instances.")]
        [ScriptingName("_get_dl_training_info")]
        public static PyTrainingInfo[] GetDLTrainingInfo(Document document)
        {
            var infos = new List<PyTrainingInfo>();

            // If the document holds no stored trainings, the loop does not run and an empty array
            // is returned.
            var descriptors = DLTrainerMetadata.LoadTrainingNames(document);
            foreach (var descriptor in descriptors)
            {
                infos.Add(new PyTrainingInfo(descriptor.Name, descriptor.MetadataId));
            }

            return infos.ToArray();
        }

        /// <summary>
        /// Loads existing Deep Learning training.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="imageset">The image to train on.</param>
        /// <param name="training_info">The training info to load.</param>
        /// <param name="training_base_folder">The training base directory.</param>
        /// <param name="number_of_steps"> The number of steps, an epoch consists of.</param>
        /// <param name="gpu_index">Index of the GPU device to use. Set to -1 to use the CPU.</param>
        /// <returns>An instance of <see cref="PyTraining"/>.</returns>
        [ScriptingDoc("Loads existing Deep Learning training.")]
        [ScriptingName("_load_dl_training")]
        public static PyTraining LoadDLTraining(Document document, IImage5D imageset, PyTrainingInfo training_info, string training_base_folder, int number_of_steps, int gpu_index)
        {
            // The metadata id picks the stored entry, and the same document is used again to read
            // that entry's trainer setup.
            var trainerSetup = DLTrainerMetadata.Load(document, training_info.MetadataId).LoadTrainerSetup(document);

            // Every training loaded this way runs as segmentation, whatever operation the stored
            // setup was made for.
            var trainingOperation = "Train_segmentation";

            // ValidateClasses is called once so that names and colors come from the same array.
            // That keeps them index-aligned: the class at index i owns both ClassNames[i] and
            // ClassColors[i].
            DlTrainerSetupClass[] classes = trainerSetup.ValidateClasses();
            var classNames  = classes.Select(x => x.Name).ToArray();
            // Only R, G and B are copied, so alpha is always 255. ToArgb packs the colour into a
            // signed int, so pure red (255, 0, 0) becomes 0xFFFF0000, which is -65536.
            var classColors = classes.Select(c => Color.FromArgb(c.Color.R, c.Color.G, c.Color.B).ToArgb()).ToArray();
            // The stored checkpoint is kept unchanged when it or the base folder is null or empty.
            // Otherwise it is resolved under the base folder, so base folder B and checkpoint c
            // give B\c. Path.Combine returns c alone when c is already rooted.
            var checkpoint  = string.IsNullOrEmpty(trainerSetup.Checkpoint) || string.IsNullOrEmpty(training_base_folder)
                ? trainerSetup.Checkpoint
                : Path.Combine(training_base_folder, trainerSetup.Checkpoint);

            // A negative gpu_index leaves gpuIndex null, which selects the CPU. So -1 gives null,
            // while 0 gives device 0.
            int? gpuIndex = null;
            if (gpu_index >= 0)
            {
                gpuIndex = gpu_index;
            }

            // Early stopping is always off here, and the name falls back to "Generic Training"
            // when the setup has no title. TrainingDocumentPath is a fresh temp-file name with its
            // extension changed to .sis.
            var trainingSettings = new TrainingSettings
            {
                // Document
                Document = document,

                // Setup-Tab
                SourceImagesets       = new[] { imageset },
                Channels              = trainerSetup.Channels,
                UseAllPlanesWithObject = trainerSetup.UseAllPlanesWithAnyObject,

                // Classes-Section
                ClassNames  = classNames,
                ClassColors = classColors,

                // Settings-Section
                BatchSize            = DLTrainerPreferences.BatchSize,
                LearningRate         = DLTrainerPreferences.LearningRate,
                CoverageThreshold    = DLTrainerPreferences.SamplingCoverageThreshold,
                UseSimpleSampling    = DLTrainerPreferences.UseSimpleSamplingMethod,
                TrainingDocumentPath = Path.ChangeExtension(Path.GetTempFileName(), ".sis"),
                CheckpointPath       = checkpoint,
                TrainingOperation    = trainingOperation,
                TrainingName         = trainerSetup.Title ?? "Generic Training",
                TrainingGuid         = trainerSetup.Guid.ToString(),
                TrainingBaseFolder   = training_base_folder,
                TrainingEarlyStopping = false,
                NumberOfSteps        = number_of_steps,
                MaxNumOfEpochs       = DLTrainerPreferences.MaxNumOfEpochs,
                GPUIndex             = gpuIndex
            };
            // This runs after the initializer because it combines the preferred tile size with the
            // image set's X and Y extent.
            trainingSettings.SetTileSize(DLTrainerPreferences.PreferredTileSize, imageset.Bounds.SizeX, imageset.Bounds.SizeY);

            // Both the settings and the preferences in effect are written to the log before the
            // training object is handed back.
            var logger = LogManager.GetLogger<PyTraining>();
            logger.LogInformation("Training settings:\r\n{Settings}", new TrainingSettingsLog(trainingSettings));
            logger.LogInformation("Preferences:\r\n{Preferences}", new DLTrainerPreferencesLog());

            // An empty summary is created here. The same instance goes into PyTraining and on to
            // every TrainingJob that run starts.
            var summaryData = new TrainingSummaryData();

            return new PyTraining(trainingSettings, summaryData);
        }
    }
}
