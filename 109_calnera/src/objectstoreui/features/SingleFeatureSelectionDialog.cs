/*
 * Hosts a feature tree for picking one feature value, with a filter box, a toggle between category
 * and object-type grouping, and a Show menu of exclude-category items. The exclude items take
 * their checked state from FeatureSelectionDialogPreferencs at construction and write it back on
 * every toggle. Each change is passed to the tree with the current filter text, so grouping,
 * filtering and exclusion combine. OK is enabled only while the tree reports a selection, and
 * callers read the result through FeatureTreeView.
 */
using System.Linq;

using BrowserControls;

using System.Windows.Forms;

namespace calnera.objectstoreui.features;

/// <summary>
/// A dialog which allows to choose a feature type from the features tree.
/// </summary>
public partial class SingleFeatureSelectionDialog : Form
{
    #region M E M B E R S

    /// <summary>
    /// The checked flags of these items feed both the tree's exclude filter and the saved
    /// preferences.
    /// </summary>
    private ExcludeCategoryItem[] m_excludeCategoryItems;

    #endregion

    #region C O N S T R U C T I O N


    /// <summary>
    /// Creates a new instance of <see cref="SingleFeatureSelectionDialog"/>.
    /// </summary>
    public SingleFeatureSelectionDialog()
    {
        InitializeComponent();

        // OK starts disabled when the tree has no selection yet. FeatureSelectionChanged keeps it
        // in step afterwards.
        m_okButton.Enabled = m_treeView.GetSelection() != null;

        // Create and use excludeCategoryItems
        m_excludeCategoryItems = ExcludeCategoryItem.ExcludeCategories;
        var excludeCategories = FeatureSelectionDialogPreferencs.ShowExcludeFeatures;
        foreach (ExcludeCategoryItem item in m_excludeCategoryItems)
        {
            item.Checked = excludeCategories.Contains(item.Category);
            item.Click += OnExcludeCategory_Click;
        }
        m_showButton.DropDownItems.AddRange(m_excludeCategoryItems);
        // Applies the restored state once, so the first view already honors the saved categories.
        ApplyExcludeFilter();
    }

 
    #endregion


    #region P R O P E R T I E S


    /// <summary>
    /// Gets the feature tree view.
    /// </summary>
    public SingleFeatureTreeView FeatureTreeView
    {
        get { return m_treeView; }
    }

    #endregion

    #region H A N D L E R

    protected override void OnShown(EventArgs e)
    {
        base.OnShown(e);
        // Focusing the filter box lets typing filter the tree immediately.
        m_filterText?.Focus();
    }

    private void m_filterText_TextChanged(object sender, EventArgs e)
    {
        m_treeView.FilterItems(m_filterText.Text);
    }

    private void m_modeCategory_Click(object sender, EventArgs e)
    {
        // Clicking the mode that is already active is ignored. Otherwise the check marks switch
        // and the tree regroups, keeping the current filter text.
        if (m_treeView.Grouping != FeatureGroupingModes.Category)
        {
            m_modeCategory.Checked = true;
            m_modeObjectType.Checked = false;

            m_treeView.UpdateGrouping(FeatureGroupingModes.Category, m_filterText.Text);
        }
    }

    private void m_modeObjectType_Click(object sender, EventArgs e)
    {
        if (m_treeView.Grouping != FeatureGroupingModes.ObjectType)
        {
            m_modeCategory.Checked = false;
            m_modeObjectType.Checked = true;

            m_treeView.UpdateGrouping(FeatureGroupingModes.ObjectType, m_filterText.Text);
        }
    }

    private void m_treeView_FeatureSelectionChanged(object sender, EventArgs e)
    {
        m_okButton.Enabled = (m_treeView.GetSelection() != null);
    }

    private void OnExcludeCategory_Click(object sender, EventArgs e)
    {
        if (sender is ExcludeCategoryItem exclude)
        {
            // The handler flips the check mark itself before re-filtering.
            exclude.Checked = !exclude.Checked;
            ApplyExcludeFilter();
        }

        // Runs for any sender, saving the categories of all currently checked items.
        FeatureSelectionDialogPreferencs.ShowExcludeFeatures = m_excludeCategoryItems.Where(x => x.Checked).Select(x => x.Category).ToArray();
    }

    private void ApplyExcludeFilter()
    {
        var excludeCategories = ExcludeCategoryItem.ExcludedCategories(m_excludeCategoryItems);
        m_treeView.UpdateExcludeCategories(excludeCategories, m_filterText.Text);
    }
    #endregion

    #region P R O T E C T E D   M E T H O D S

    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
        // Marking the event handled stops the help request from reaching the owner form.
        ContextHelpProvider.ShowHelp(5036);
        hevent.Handled = true;
    }
    #endregion
}
