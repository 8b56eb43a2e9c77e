namespace calnera.browser
{
    public partial class Tool
    {
        private static readonly UIContributionEnabler AlwaysEnabled = new DummyToolEnabler();

        /// <summary>The enabler the tool was registered with (a tool registered without one is always enabled).</summary>
        public UIContributionEnabler Enabler => BrowserUI.ToolManager?.getEnabler(Info) ?? AlwaysEnabled;

        private System.Windows.Forms.Cursor m_cursorBeforeOverride;
        private bool m_isCursorOverridden;

        /// <summary>Whether this tool is the active tool.</summary>
        public bool isActive()
        {
            return BrowserUI.ToolManager?.getActiveTool() == this;
        }

        /// <summary>
        /// Shows the cursor in place of the tool's own for a while (e.g. while a handle is dragged); null gives the
        /// tool its cursor back.
        /// </summary>
        public void setToolOverrideCursor(System.Windows.Forms.Cursor cursor)
        {
            if (cursor != null)
            {
                if (!m_isCursorOverridden)
                    m_cursorBeforeOverride = getToolCursor();
                m_isCursorOverridden = true;
                setToolCursor(cursor);
            }
            else if (m_isCursorOverridden)
            {
                m_isCursorOverridden = false;
                setToolCursor(m_cursorBeforeOverride);
            }
        }

        private class DummyToolEnabler : UIContributionEnabler
        {
        }
    }
}
