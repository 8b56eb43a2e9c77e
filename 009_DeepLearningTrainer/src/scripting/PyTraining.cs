/*
 * Wraps one configured training for Python as calnera_deep_learning._Training. It holds the
 * settings and summary object built by the loader. Calling run hands both to a new TrainingJob
 * through JobRunner. getSettingsLog renders selected settings as "key: value" lines, and the
 * custom Python wrapper turns that text back into a typed dictionary.
 */
namespace DeepLearningTrainer.scripting
{
    using System;
    using System.Linq;

    using calnera.browser.jobs;

    using Microsoft.Extensions.Logging;

    using TeltaTec.Scripting;

    using DeepLearningTrainer.data;
    using DeepLearningTrainer.statistics;

    /// <summary>
    /// This class represents a deep learning training in calnera Pro
    /// </summary>
    [ScriptingImport("os")]
    [ScriptingType("calnera_deep_learning._Training")]
    [ScriptingDoc("This class represents a deep learning training in calnera Pro")]
    internal class PyTraining
    {
        /// <summary>
        /// Fixed at construction. Each call to run reuses this instance rather than a copy.
        /// </summary>
        private readonly TrainingSettings        settings;
        private readonly TrainingSummaryData     summaryData;

        /// <summary>
        /// Initializes a new instance of the <see cref="PyTraining"/> class.
        /// </summary>
        /// <param name="settings">The training settings.</param>
        /// <param name="summaryData">The training statistics data.</param>
        [ScriptingIgnore]
        public PyTraining(TrainingSettings settings, TrainingSummaryData summaryData)
        {
            this.settings = settings;
            this.summaryData = summaryData;
        }

        /// <summary>
        /// Runs the training.
        /// </summary>
        [ScriptingDoc("Runs the training.")]
        public void run()
        {
            // Every call builds a new TrainingJob from the same settings and the shared summary
            // object.
            JobRunner.RunJob(new TrainingJob(this.settings, this.summaryData));
        }

        /// <summary>
        /// Get the settings used to setup and run a Deep Learning training.
        /// </summary>
        /// <returns>A dictionary containing information about training settings.</returns>
        [ScriptingName("_get_settings_log")]
        [ScriptingCustomCode(
            "def _get_settings_log(self) -> dict:",
            "\r\n" +
            "                \"\"\"\r\n" +
            "                Get the settings used to setup and run a Deep Learning training.\r\n" +
            "                :return: A dictionary containing information about training settings.\r\n" +
            "                \"\"\"\r\n" +
            "                def adaptive_cast(x):\r\n" +
            "                    x = tuple(x.split(\", \")) if len(x.split(\", \")) > 1 else x\r\n" +
            "\r\n" +
            "                    if isinstance(x, tuple):\r\n" +
            "                        return tuple([adaptive_cast(y) for y in x])\r\n" +
            "                    try:\r\n" +
            "                        return int(x)\r\n" +
            "                    except ValueError:\r\n" +
            "                        try:\r\n" +
            "                            return float(x)\r\n" +
            "                        except ValueError:\r\n" +
            "                            if x  == 'False':\r\n" +
            "                                return False\r\n" +
            "                            if x  == 'True':\r\n" +
            "                                return True\r\n" +
            "                            return x\r\n" +
            "\r\n" +
            "                log = CallRemote.call_on_object(self.instance_id, self.TYPENAME, \"_get_settings_log\", [], check_return_type=str)\r\n" +
            "                log = dict([log.split(\": \") for log in log.split(os.linesep)])\r\n" +
            "\r\n" +
            "                for k, v in log.items():\r\n" +
            "                    log[k] = adaptive_cast(v)\r\n" +
            "\r\n" +
            "                return log\r\n" +
            "            "
        )]
        public string getSettingsLog()
        {
            // The Python side splits this text on os.linesep and then on ": " to get key/value
            // pairs. Values containing ", " become tuples, and each part is tried as int, then
            // float, then the bool strings, then kept as text. For example, "Region size: 512,
            // 512" becomes the tuple (512, 512), and "Class names: A, B" becomes ("A", "B"). A
            // single class name stays a plain string.
            var result = $"Number of channels: {this.settings.Channels.Length}" + Environment.NewLine;
            result += $"Region size: {this.settings.RegionSize.Width}, {this.settings.RegionSize.Height}" + Environment.NewLine;
            // The tile size is written twice so that it parses as a width/height pair, in the same
            // shape as the region size.
            result += $"Tile size: {this.settings.TileSize}, {this.settings.TileSize}" + Environment.NewLine;
            result += $"Batch size: {this.settings.BatchSize}" + Environment.NewLine;
            result += $"Number of classes: {this.settings.ClassNames.Length}" + Environment.NewLine;
            result += $"Class names: {string.Join(", ", this.settings.ClassNames)}" + Environment.NewLine;
            result += $"Number of steps: {this.settings.NumberOfSteps}" + Environment.NewLine;
            result += $"Max number of epochs: {this.settings.MaxNumOfEpochs}" + Environment.NewLine;
            // A null GPUIndex prints as an empty value, which reaches Python as an empty string.
            result += $"GPU index: {this.settings.GPUIndex}" + Environment.NewLine;
            result += $"Training guid: {this.settings.TrainingGuid}" + Environment.NewLine;
            // A bool prints as "True" or "False", which are exactly the strings the Python cast
            // maps back to bool.
            result += $"Early stopping: {this.settings.TrainingEarlyStopping}" + Environment.NewLine;
            // The last line has no trailing newline. This keeps the Python split from producing an
            // empty final entry that could not be unpacked into a key and a value.
            result += $"Use All planes: {this.settings.UseAllPlanesWithObject}";

            return result;
        }
    }
}
