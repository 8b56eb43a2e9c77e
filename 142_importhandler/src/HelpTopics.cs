namespace importhandler
{
    /// <summary>Help topics of the import dialogs, by dialog.</summary>
    internal static class ApplicationDialogContextHelpTopic
    {
        public const int EditToScopes = HelpIds.Importer;
        public const int SelectToImport = HelpIds.Importer_FileInformation;
    }

    /// <summary>Help topics of the import dialogs that have no topic of their own: the importer's.</summary>
    internal static class ContextHelp
    {
        public const int ManyFilesDialog = HelpIds.Importer;
    }
}
