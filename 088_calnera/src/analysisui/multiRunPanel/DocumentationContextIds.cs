namespace calnera.analysisui.multiRunPanel
{
    /// <summary>
    /// Context help topics of the multi-run panel (the topic its hint links to).
    /// </summary>
    internal static class DocumentationContextIds
    {
        public const int MultipleImageAnalysis = 1092;
    }
}
