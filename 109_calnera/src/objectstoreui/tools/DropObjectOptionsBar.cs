/*
 * Connects a DropObjectModel to a toolbar of mode buttons, a Finish/Cancel strip and a tags text
 * box, keeping the two in step in both directions. Button clicks and typing write straight into
 * the model. Every model PropertyChanged rebuilds the whole visible state through RefreshUI.
 * Finish and Cancel are not applied to the model; they are raised as ActionTriggered events for
 * the owner to handle.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.objectstoreui.tools
{
  partial class DropObjectOptionsBar : UserControl
  {
    public DropObjectOptionsBar()
    {
      InitializeComponent();

      // The auto-completer is created after InitializeComponent because it attaches to the text
      // box that InitializeComponent builds; Dispose releases it.
      m_tagsAutoCompleter = new calnera.visionui.util.MultiItemAutoCompleter();
      m_tagsAutoCompleter.Connect(m_tagTextBox);

      m_finishButton.Image = TeltaTec.Resources.Images.confirm_icon_16;
      m_cancelButton.Image = TeltaTec.Resources.Images.cancel_icon_16;
      m_clearTagsButton.Image = TeltaTec.Resources.Images.clear_input_icon_16;
    }

    /// <summary>
    /// The bar only reflects the model while one is attached. Setting null detaches the bar and
    /// leaves the controls showing their last state.
    /// </summary>
    public DropObjectModel Model
    {
      get
      {
        return m_model;
      }
      set
      {
        if (m_model != null)
        {
          // The old model is unhooked before the new one is stored, so the bar never listens to
          // two models at once.
          m_model.PropertyChanged -= OnModelPropertyChanged;
        }
        m_model = value;
        if (m_model != null)
        {
          m_model.PropertyChanged += OnModelPropertyChanged;
          RefreshUI();
        }
      }
    }

    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
      // Setting Handled stops the help request from passing on to parent controls.
      ContextHelpProvider.ShowHelp(10005);
      hevent.Handled = true;
    }

    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      RefreshUI();
    }

    public enum Action
    {
      Finish,
      Cancel
    }

    public delegate void ActionTriggerEventHandler(object sender, Action action, object argument);
    public event ActionTriggerEventHandler ActionTriggered;

    protected void OnActionTriggered(Action action)
    {
      OnActionTriggered(action, null);
    }

    /// <summary>
    /// The one-argument overload raises the event with a null argument.
    /// </summary>
    protected void OnActionTriggered(Action action, object argument)
    {
      ActionTriggered?.Invoke(this, action, argument);
    }

    private void RefreshUI()
    {
      BrowserUI.RunUI(() =>
      {
        // Exactly one mode button is checked, unless the mode is none of these four values.
        m_marker.Checked = m_model.Mode == DropObjectMode.Marker;
        m_sphere.Checked = m_model.Mode == DropObjectMode.Sphere;
        m_region.Checked = m_model.Mode == DropObjectMode.Region;
        m_measurement.Checked = m_model.Mode == DropObjectMode.Line3D;

        m_commitToolStrip.Visible = m_model.Mode == DropObjectMode.Line3D;
        // A polyline needs at least two points. With one point, Cancel is enabled but Finish is
        // not.
        m_finishButton.Enabled = m_model.Points.Count > 1;
        m_cancelButton.Enabled = m_model.Points.Count > 0;

        m_tagsAutoCompleter.Items = m_model.TagsAvailable;
        // Typing sets TagsToAddAsString, which can raise PropertyChanged and return here.
        // Rewriting the text only when it differs keeps the caret where the user left it; the
        // caret moves to the end only when the model's string differs from what was typed.
        if (m_tagTextBox.Text != m_model.TagsToAddAsString)
        {
          m_tagTextBox.Text = m_model.TagsToAddAsString;
          m_tagTextBox.SelectionStart = m_tagTextBox.Text.Length;
          m_tagTextBox.SelectionLength = 0;
        }
        // A null TagsToAdd makes the lifted comparison false, so the button is disabled.
        m_clearTagsButton.Enabled = m_model.TagsToAdd?.Length > 0;
      });
    }

    private void OnMarkerClick(object sender, EventArgs e)
    {
      m_model.Mode = DropObjectMode.Marker;
    }

    private void OnSphereClick(object sender, EventArgs e)
    {
      m_model.Mode = DropObjectMode.Sphere;
    }

    private void OnRegionClick(object sender, EventArgs e)
    {
      m_model.Mode = DropObjectMode.Region;
    }

    private void OnMeasurementClick(object sender, EventArgs e)
    {
      m_model.Mode = DropObjectMode.Line3D;
    }

    private void OnTagsTextChanged(object sender, EventArgs e)
    {
      m_model.TagsToAddAsString = this.m_tagTextBox.Text;
    }

    private void FilterEnterKey(object sender, KeyEventArgs e)
    {
      // Prevent "ding" sound when user pressed <enter> in the tags text box
      if (e.KeyCode == Keys.Enter)
      {
        // SuppressKeyPress also stops the KeyPress event that would follow.
        e.Handled = e.SuppressKeyPress = true;
      }
    }

    private void OnCancelButtonClick(object sender, EventArgs e)
    {
      OnActionTriggered(Action.Cancel);
    }

    private void OnFinishButtonClick(object sender, EventArgs e)
    {
      OnActionTriggered(Action.Finish);
    }

    private void OnClearTagsClicked(object sender, EventArgs e)
    {
      m_model.TagsToAdd = null;
    }
  }
}
