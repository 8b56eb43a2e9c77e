using System.Linq;

using calnera.ImageAbstraction;
using Newtonsoft.Json.Linq;

namespace DeepLearningTrainer.data
{
    /// <summary>
    /// What the export of a trained model needs: the training's checkpoint, its classes and pixel
    /// size, and the file and format to write.
    /// </summary>
    internal class ExportModelSettings
    {
        public string TrainingBaseFolder { get; set; }
        public string TrainingGuid { get; set; }
        public string CheckpointFile { get; set; }
        public string[] ClassNames { get; set; }
        public int[] ClassColors { get; set; }
        public PixelSize PixelSize { get; set; }
        /// <summary>The model file to write; null writes it into the training's folder.</summary>
        public string TargetFile { get; set; }
        public ModelFormats ModelFormat { get; set; }
    }

    /// <summary>
    /// Makes the Python job that writes a trained checkpoint as an ONNX or CZANN model file; the
    /// script reports the written file as "onnx_path" (or "model_path").
    /// </summary>
    internal static class ExportModelJob
    {
        public const string ExportOperation = "Export_model";

        public static PythonJob CreateExportModelPythonJob(ExportModelSettings settings)
        {
            var args = new JObject
            {
                ["base_folder"] = settings.TrainingBaseFolder,
                ["training_name"] = settings.TrainingGuid,
                ["checkpoint_path"] = settings.CheckpointFile,
                ["class_names"] = JArray.FromObject(settings.ClassNames ?? new string[0]),
                ["class_colors"] = JArray.FromObject(settings.ClassColors ?? new int[0]),
                ["pixel_size"] = JArray.FromObject(new double[] { settings.PixelSize.X, settings.PixelSize.Y }),
                ["target_file"] = settings.TargetFile,
                ["model_format"] = settings.ModelFormat.ToString().ToLowerInvariant(),
            };
            return new PythonJob(new PythonStartInfo { Operation = ExportOperation, Args = args })
            {
                Name = $"Export {settings.ModelFormat} model",
            };
        }
    }
}
