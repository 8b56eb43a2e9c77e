using System.Globalization;
using System.Resources;

namespace calnera.analysisui.Resources
{
    /// <summary>
    /// Job names and progress texts of the analysis UI (Messages.resx).
    /// </summary>
    public class Messages
    {
        private static ResourceManager s_resourceManager;

        public static ResourceManager ResourceManager => s_resourceManager ??= new ResourceManager("calnera.analysisui.Resources.Messages", typeof(Messages).Assembly);

        public static CultureInfo Culture { get; set; }

        public static string AnalysisPipeline => ResourceManager.GetString("AnalysisPipeline", Culture);

        public static string ExportPipeline => ResourceManager.GetString("ExportPipeline", Culture);

        public static string GatherDocumentsForBatchAnalysis => ResourceManager.GetString("GatherDocumentsForBatchAnalysis", Culture);

        public static string ResetAnalysisPipeline => ResourceManager.GetString("ResetAnalysisPipeline", Culture);

        public static string SavePipelineFailed => ResourceManager.GetString("SavePipelineFailed", Culture);

        public static string SavingPipeline => ResourceManager.GetString("SavingPipeline", Culture);

        public static string UndoAnalysisOperation => ResourceManager.GetString("UndoAnalysisOperation", Culture);

        public static string UndoAnalysisOperations => ResourceManager.GetString("UndoAnalysisOperations", Culture);

        public static string UploadingPipeline => ResourceManager.GetString("UploadingPipeline", Culture);
    }
}
