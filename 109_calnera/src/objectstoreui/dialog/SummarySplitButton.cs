/*
 * A toolbar split button that shows and edits the summary settings of the controller's grid view
 * model. Its drop-down holds selected-only and barchart toggles plus one checkable item per
 * summary value name. The check marks are loaded from the model at construction and each time the
 * drop-down opens, and they are written back as a SummarySetting when it closes. Clicking the
 * button part flips IsEnabled and keeps the menu choices.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using calnera.objectstoreui.data;
using BrowserControls;

namespace calnera.objectstoreui.dialog
{
  [DesignerCategory("Generic")]
  internal class SummarySplitButton : ToolStripCheckSplitButton
  {
    private ObjectGridViewController m_controller;
    private ToolStripMenuItem m_selectedOnlyItem;
    private ToolStripMenuItem m_showBarcharts;
    private ToolStripMenuItem[] m_valueItems;

    public SummarySplitButton(ObjectGridViewController controller)
    {
      Text = "Summary";
      Image = Resources.AutoSum_16xMD;
      ToolTipText = "Show/Hide summary";

      m_controller = controller;

      m_selectedOnlyItem = new ToolStripMenuItem("Only selected objects");
      m_selectedOnlyItem.CheckOnClick = true;
      this.DropDownItems.Add(m_selectedOnlyItem);

      m_showBarcharts = new ToolStripMenuItem("Show barcharts");
      m_showBarcharts.CheckOnClick = true;
      this.DropDownItems.Add(m_showBarcharts);
      this.DropDownItems.Add(new ToolStripSeparator());

      // Each item's Text is the value name itself, which UpdateFromModel and ConfigureSummary
      // match against ActiveValueNames.
      m_valueItems = SummaryDataModel.ValueNames.Select(value => new ToolStripMenuItem(value) { CheckOnClick = true })
                                                 .ToArray();
      this.DropDownItems.AddRange(m_valueItems);

      this.DropDown.Opening += DropDown_Opening;
      this.DropDown.Closing += DropDown_Closing;
      this.DropDownClosed += DropDown_Closed;

      UpdateFromModel();
     }

    // set Summary check marks everytime the drop down opens
    // (the feature may have changed after sorting a new feature column or loading a view)
    private void DropDown_Opening(object sender, CancelEventArgs e)
    {
      UpdateFromModel();
    }
    private void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
    {
      // disallow closing backer menu with mouse, but allow to close using ESC key
      if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
      {
        e.Cancel = true;
      }
    }
    private void DropDown_Closed(object sender, EventArgs e)
    {
      // Menu changes are applied once, when the whole drop-down closes, and the enabled state is
      // left as it was.
      ConfigureSummary(toggleEnabled: false);
    }

    protected override void OnButtonClick(EventArgs e)
    {
      base.OnButtonClick(e);
      // Pressing the main part inverts IsEnabled, while the other settings come from the menu
      // items as they stand.
      ConfigureSummary(toggleEnabled: true);
    }

    public void UpdateFromModel()
    {
      var model = m_controller.GridViewModel.SummaryModel;

      var activeValues = model.ActiveValueNames;
      foreach (var item in m_valueItems)
      {
        item.Checked = activeValues.Contains(item.Text);
      }

      m_selectedOnlyItem.Checked = model.SelectedOnly;
      m_showBarcharts.Checked = model.ShowBarchart;

      // The button's own check mark mirrors whether the summary is enabled.
      this.Checked = model.IsEnabled;
    }

    private void ConfigureSummary(bool toggleEnabled)
    {
      var model = m_controller.GridViewModel.SummaryModel;
      SummarySetting setting = new SummarySetting()
      {
        IsEnabled = toggleEnabled ? !model.IsEnabled : model.IsEnabled,
        SelectedOnly = m_selectedOnlyItem.Checked,
        ShowBarchart = m_showBarcharts.Checked,
        ActiveValueNames = m_valueItems.Where(x => x.Checked)
                                       .Select(x => x.Text)
                                       .ToArray(),
      };

      m_controller.ConfigureSummary(setting, logUsage: true);

      // Re-read from the model after ConfigureSummary, so the check mark shows the model's
      // resulting state rather than the requested one.
      this.Checked = model.IsEnabled;
    }
  }
}
