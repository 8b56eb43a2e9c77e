namespace BrowserControls
{
    /// <summary>
    /// Help topics of the viewer's surface dialogs (opened by F1 through ContextHelpProvider). Their topic numbers
    /// are not known in this tree: 0 opens the help without a topic.
    /// </summary>
    internal static class FusionvHelpPages
    {
        public const int InspectorsDataSourceOverview = 0;
        public const int EveImportObj = 0;
    }
}
