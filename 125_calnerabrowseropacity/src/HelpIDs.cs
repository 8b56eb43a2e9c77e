namespace BrowserControls
{
    /// <summary>
    /// The help topics of the opacity panel and its dialogs (the program's help ids
    /// EveViewer_Palettes_Opacity and VR_Panels_OpacitySettings).
    /// </summary>
    internal static class HelpIDs
    {
        public const int OpacityPanel = 2007;
        public const int OpacityPanelVR = 12008;
    }
}
