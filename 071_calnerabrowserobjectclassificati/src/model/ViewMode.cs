namespace calnera.browser.objectclassification.model
{
    /// <summary>
    /// The trainer's preview modes as SelectedPreviewMode numbers them (0 shows no preview): the
    /// training classes over the objects, or the classifier's prediction with its confidence.
    /// </summary>
    public enum ViewMode
    {
        OverlayPreview = 1,
        Confidence = 2
    }
}
