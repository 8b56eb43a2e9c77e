namespace BrowserControls
{
    /// <summary>
    /// Context help topics by name. The batch analysis dialogs' topics are 1000 to 1004 (dialog pages
    /// 1000/1001, scopes 1003, regions 1004); the progress dialog's is the one between.
    /// </summary>
    public static class HelpTopics
    {
        public const int BatchProgress = 1002;
    }
}
