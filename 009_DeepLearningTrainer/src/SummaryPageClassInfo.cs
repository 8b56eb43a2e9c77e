/*
 * Holds the figures shown for one class on a summary page: name, object count, text, warning and
 * error flags, and the recommended minimum.
 */
namespace DeepLearningTrainer
{
    internal class SummaryPageClassInfo
    {
        public string Name { get; set; }

        public int NumberOfObjects { get; set; }

        public string Summary { get; set; }
        
        public bool NeedsWarning { get; set; }
        
        public bool HasError { get; set; }

        public int MinRecommendedObjectsPerClass { get; set; }
    }
}
