/*
 * Defines the trainer setup that is persisted as JSON: its classes, channels, training option,
 * model and checkpoint fields. CreateDefaultSetup builds a new setup from the active viewer, and
 * ToJson and FromJson convert it with Json.NET. ValidateClasses normalizes the class list in place
 * before it is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using calnera;
using calnera.ImageAbstraction;
using AITrainings;
using DeepLearningTrainer.Resources;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DeepLearningTrainer
{
    /// <summary>
    /// Class entry stored in the .dltrainer.json configuration file
    /// </summary>
    [Obfuscation]
    class DlTrainerSetupClass
    {
        public string Name { get; set; }
        public bool IsBackground { get; set; }

        /// <summary>
        /// Stored as a color string through ColorJsonConverter rather than as separate channel
        /// fields.
        /// </summary>
        [JsonConverter(typeof(ColorJsonConverter))]
        public Color Color { get; set; }
    }

    /// <summary>
    /// Data stored in the .dltrainer.json configuration file
    /// </summary>
    [Obfuscation]
    class DLTrainerSetup
    {
        #region Public members

        public static DLTrainerSetup CreateDefaultSetup(DLTrainingOption trainingOption)
        {
            int[] allVisibleChannels;
            try
            {
                // The channels visible in the active viewer become the default input channels.
                allVisibleChannels = BrowserUI.ViewerManager.getActiveViewerContext().getStackViewModel().getVisibleChannels()
                    .Select(c => (int)c).ToArray();
            }
            catch
            {
                // Any exception from the viewer chain falls back to a one-element array holding
                // channel 0.
                allVisibleChannels = new int[1];
            }

            var setup = new DLTrainerSetup
            {
                Version = WriteVersion,
                Title = ResourceStrings.DLTrainer_Title,
                Guid = Guid.NewGuid(),
                Classes = GetDefaultClasses(),
                TrainingOption = trainingOption,
                Channels = allVisibleChannels,
                UseAllPlanesWithAnyObject = true,
            };
            return setup;
        }

        /// <summary>
        /// Validates all classes and ensures that there are at least two classes present. The first class is always the background class.
        /// </summary>
        public DlTrainerSetupClass[] ValidateClasses()
        {
            // Null entries are dropped first, so they neither count toward the minimum nor receive
            // a background flag.
            DlTrainerSetupClass[] classes = GetClassesNotNull().ToArray();

            // Make sure there are always at least two classes
            if (classes.Length < 2)
            {
                // The whole list is replaced, so a lone remaining class is discarded; for example,
                // [Cells, null] becomes Background and Class 1.
                classes = GetDefaultClasses();
            }

            // Make sure, that the first listed class is always the background class
            classes[0].IsBackground = true;
            for (int i = 1; i < classes.Length; i++)
            {
                classes[i].IsBackground = false;
            }

            // ensure unique class names
            SortedSet<string> uniqueNames = new SortedSet<string>();
            // One set is shared across the loop, so each call sees the names already given to
            // earlier classes.
            foreach (var item in classes)
                item.Name = TrainingNaming.CreateUniqueClassName(uniqueNames, item.Name);

            // The normalized array is written back, so Classes holds no nulls after this call.
            Classes = classes;
            return classes;
        }

        public string ToJson()
        {
            // Produces single-line JSON of the public properties; constants are not written.
            return JsonConvert.SerializeObject(this, Formatting.None);
        }

        public static DLTrainerSetup FromJson(string json)
        {
            // Properties missing from the JSON keep their defaults; for example, Classes stays
            // null, which ValidateClasses handles.
            return JsonConvert.DeserializeObject<DLTrainerSetup>(json);
        }

        #endregion

        #region Private members

        private static DlTrainerSetupClass[] GetDefaultClasses()
        {
            return new DlTrainerSetupClass[] {
                new DlTrainerSetupClass{ Name = "Background", IsBackground=true, Color = ObjectsHelper.GetClassificationColor(0) },
                new DlTrainerSetupClass{ Name = "Class 1", IsBackground=false, Color = ObjectsHelper.GetClassificationColor(1)},
            };
        }

        /// <summary>
        /// A lazy iterator; a null Classes array yields an empty sequence.
        /// </summary>
        private IEnumerable<DlTrainerSetupClass> GetClassesNotNull()
        {
            if (this.Classes == null)
            {
                yield break;
            }
            foreach (var item in this.Classes)
            {
                if (item != null)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Get-only and always empty, so it is written as an empty array.
        /// </summary>
        [Obsolete("Only for 4.3 backwards compatibility.")]
        public long[] ScopeNumericIds { get; } = Array.Empty<long>();

        #endregion

        #region json properties

        public string Version { get; set; }
        public string Title { get; set; }
        public PixelType? PixelType { get; set; }
        public Guid Guid { get; set; }
        public string Description { get; set; }
        public DlTrainerSetupClass[] Classes { get; set; }

        /// <summary>
        /// Written as the enum member's name instead of its number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public DLTrainingOption? TrainingOption { get; set; }
        public int[] Channels { get; set; }

        public string TrainingFolder { get; set; }
        public const string SetupFileExtension = ".dltrainer.json";
        public const string ONNXFileExtension = ".onnx";
        public const string CZANNFileExtension = ".czann";

        /// <summary>
        /// Stamped into Version by CreateDefaultSetup.
        /// </summary>
        public const string WriteVersion = "1.2.0";

        public string Checkpoint { get; set; }
        public string BackendVersion { get; set; }
        public float? CheckpointIoU { get; set; }
        public string OnnxModel { get; set; }
        /// <summary>
        /// CreateDefaultSetup sets this to true for new setups.
        /// </summary>
        public bool UseAllPlanesWithAnyObject { get; set; }

        #endregion
    }
}
