/*
 * Names two preview document scopes, one for probabilities and one for features.
 */
namespace calnera.browser.MachineLearningPalette.model.preview
{
    internal static class MachineLearningConst
    {
        public const string PREVIEW_DOCUMENT_SCOPE_PROBS = "MachineLearninPreviewProbs";
        public const string PREVIEW_DOCUMENT_SCOPE_FEATURES = "MachineLearninPreviewFeatures";
    }
}
