/*
 * Exposes one public, mutable static string naming the trainer tool.
 */
namespace calnera.browser.MachineLearningPalette.tool
{
    public class MachineLearningToolTag
    {
        public static string Tag = @"Machine Learning Trainer";
    };
}
