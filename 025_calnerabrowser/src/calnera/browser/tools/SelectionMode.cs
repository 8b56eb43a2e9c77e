using calnera.browser.preferences;

namespace calnera.browser.tools
{
    /// <summary>How the selection tools of the viewers pick objects.</summary>
    public enum SelectionMode
    {
        /// <summary>Objects inside a dragged rectangle.</summary>
        Rectangle,

        /// <summary>Objects inside a drawn outline.</summary>
        Freehand,
        Free = Freehand,

        /// <summary>Objects touched by a round brush.</summary>
        Brush
    }

    /// <summary>
    /// The selection mode and brush radius last used, shared by the viewers' selection tools and
    /// kept in the browser preferences (node "tools/selection").
    /// </summary>
    public class SelectionModePreferences
    {
        public const int DefaultBrushRadius = 15;

        private static SelectionModePreferences s_current;

        private readonly IPreferencesNode m_node;

        public SelectionModePreferences(IPreferencesNode node)
        {
            m_node = node;
        }

        /// <summary>The preferences of the running program (kept in memory without a preferences service).</summary>
        public static SelectionModePreferences Current
        {
            get
            {
                if (s_current == null)
                    s_current = new SelectionModePreferences(Browser.PreferencesService?.getBrowserPreferences().getPreferencesNode("tools/selection"));
                return s_current;
            }
        }

        private SelectionMode m_mode;
        private int m_radius = DefaultBrushRadius;

        public SelectionMode CurrentSelectionMode
        {
            get
            {
                if (m_node == null)
                    return m_mode;
                int value = m_node.getInt32("mode", (int)SelectionMode.Rectangle);
                return System.Enum.IsDefined(typeof(SelectionMode), value) ? (SelectionMode)value : SelectionMode.Rectangle;
            }
            set
            {
                m_mode = value;
                m_node?.setInt32("mode", (int)value);
            }
        }

        public int BrushSelectionRadius
        {
            get => m_node == null ? m_radius : m_node.getInt32("brushRadius", DefaultBrushRadius);
            set
            {
                m_radius = value;
                m_node?.setInt32("brushRadius", value);
            }
        }
    }
}
