namespace calnera.browser.MachineLearningPalette.model.preview
{
    /// <summary>
    /// Off means no preview is shown; the others pick which output is displayed.
    /// </summary>
    public enum PreviewMode
    {
        Off,
        Result,
        Probability,
        Uncertainty,
        /// <summary>The name the segmentation preview gives Off.</summary>
        Disabled = Off,
    }
}
