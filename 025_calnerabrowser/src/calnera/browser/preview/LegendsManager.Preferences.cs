namespace calnera.browser
{
    public partial class LegendsManager
    {
        /// <summary>
        /// Announces the legend of every open viewer again, as it is, so the viewers draw it with
        /// changed preferences (e.g. the tracing settings).
        /// </summary>
        public void UpdateLegendPreferences()
        {
            Viewer[] viewers = BrowserUI.ViewerManager?.getViewers();
            if (viewers == null)
                return;
            foreach (Viewer viewer in viewers)
            {
                ViewerContext viewerContext = viewer.getViewerContext();
                if (viewerContext != null && m_legendStates.TryGetValue(viewerContext, out LegendState state))
                    LegendActivated?.Invoke(this, new LegendActivatedEventArgs(viewerContext, state.Legend, state.Visible, false));
            }
        }
    }
}
