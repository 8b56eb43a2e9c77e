/*
 * Base for the per-property controls stacked by PropertiesView: it binds to one property model,
 * relays the model's change and error notifications through BrowserUI.RunAsync, and lets
 * subclasses react by overriding HandlePropertyChanged and HandleErrorsChangedCore. It also drives
 * two optional checkboxes supplied by subclasses, one toggling the property's IsActive and one
 * toggling the first of the property's tools. Initialize runs after construction to wire these and
 * load initial state; DisposePropertyView unhooks the model. Tooltip text changes are batched and
 * applied on a one-second timer.
 */
using calnera.analysis.ui.Resources;
using calnera.analysis.ui.wpf;
using calnera.analysis.ui.wpf.tools;
using calnera.analysisui.Resources;
using Vision.Wpf.Controls;
using TeltaTec.Resources;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.vision.ui.wpf.deprecated;

public class PropertyView : UserControl
{
    /// <summary>
    /// Adds a trailing colon for labels, so "Gain" becomes "Gain:"; null, empty or whitespace text
    /// is returned unchanged.
    /// </summary>
    protected static string PrepareTextForLabel(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return text;
        return text + ":";
    }

    private ToolTip? m_tooltip;
    private System.Windows.Forms.Timer? m_tooltipTimer;
    private Dictionary<Control, string>? m_tooltipUpdateDictionary;
    private Action? m_updateVisibility;

    internal const int TimeInMilliSecondsForToolTipUpdate = 1000;

    public PropertyModelBase Property { set; get; }

    public void SetToolTip(ToolTip toolTip)
    {
        m_tooltip = toolTip;
    }

    /// <summary>
    /// When the timer exists, only the latest caption per control is remembered and applied on the
    /// next tick; otherwise the caption goes straight to the tooltip, if one is set.
    /// </summary>
    protected void SetToolTip(Control control, string caption)
    {
        if (m_tooltipTimer != null)
        {
            m_tooltipUpdateDictionary![control] = caption;
            m_tooltipTimer.Enabled = true;
        }
        else m_tooltip?.SetToolTip(control, caption);
    }

    private void HandleToolTipTimerTick(object? sender, EventArgs e)
    {
        var tooltip = m_tooltip;
        // Without a tooltip the pending captions are kept for a later tick.
        if (tooltip == null) return;
        foreach(var item in m_tooltipUpdateDictionary!)
        {
            tooltip.SetToolTip(item.Key, item.Value);
        }
        m_tooltipUpdateDictionary!.Clear();
    }

    /// <summary>
    /// Adds the active-status checkbox's width and horizontal margins when it is shown: width 100
    /// with a 15-pixel box and margins of 3 and 3 gives 121; DecreaseMinimumLabelWidth does the
    /// reverse, turning 100 into 79, and returns 0 unchanged.
    /// </summary>
    protected int IncreaseMinimumLabelWidth(int width)
    {
        if (ActiveStatusCheckBox == null || !ActiveStatusCheckBox.Visible)
            return width;
        
        return width + ActiveStatusCheckBox.Width + ActiveStatusCheckBox.Margin.Horizontal;
    }

    protected int DecreaseMinimumLabelWidth(int width)
    {
        if (width == 0)
            return width;
        
        if (ActiveStatusCheckBox == null || !ActiveStatusCheckBox.Visible)
            return width;
        
        return width - ActiveStatusCheckBox.Width - ActiveStatusCheckBox.Margin.Horizontal;
    }
    
    /// <summary>
    /// In the base class this is always 0, because DecreaseMinimumLabelWidth returns 0 for 0.
    /// </summary>
    public virtual int MinimumLabelWidth => DecreaseMinimumLabelWidth(0);

    public virtual int LabelWidth { get; set; }

    /// <summary>
    /// Content is editable only while the property is both active and enabled.
    /// </summary>
    protected bool ContentEnabled => Property.IsActive && Property.IsEnabled;

    protected PropertyView()
    {

    }

    protected PropertyView(PropertyModelBase property)
    {
        AccessibleName = property.Name;

        Padding = new (4, 1, 3, 1);

        Property = property;

        // Tooltip batching is only set up by this constructor; a view made with the parameterless
        // one applies captions immediately.
        m_tooltipUpdateDictionary = new ();

        m_tooltipTimer = new ();
        m_tooltipTimer.Interval = TimeInMilliSecondsForToolTipUpdate;

        m_tooltipTimer.Tick += HandleToolTipTimerTick;

        property.PropertyChanged += HandlePropertyChanged;
        property.ErrorsChanged += HandleErrorsChanged;
    }

    public virtual void DisposePropertyView()
    {
        if (Property != null)
        {
            Property.PropertyChanged -= HandlePropertyChanged;
            Property.ErrorsChanged -= HandleErrorsChanged;
            Property = null!;
        }
        if (m_tooltipTimer != null)
        {
            m_tooltipTimer.Stop();
            m_tooltipTimer.Dispose();
            m_tooltipTimer = null!;
        }

        m_tooltipUpdateDictionary!.Clear();
    }

    protected virtual CheckBox? ActiveStatusCheckBox => null;
    protected virtual CheckBox? ToolCheckBox => null;

    /// <summary>
    /// m_updatingUI is set while the view writes model values into controls so control events do
    /// not write them back; m_updatingProperty is set while a subclass writes into the model so the
    /// resulting notification is not pushed back into the controls.
    /// </summary>
    protected bool m_updatingUI;
    protected bool m_updatingProperty;

    private void HandleActiveStateCheckBoxCheckedChanged(object? sender, System.EventArgs e)
    {
        if (m_updatingUI)
            return;
        Property.IsActive = ActiveStatusCheckBox!.Checked;
    }

    private void HandleToolControlClicked(object? sender, EventArgs args)
    {
        var tool = Property.Tools?.FirstOrDefault();
        if (tool == null || !tool.IsEnabled)
            return;

        // The tool checkbox is wired to Click rather than CheckedChanged, so only user clicks
        // reach here and programmatic Checked updates do not write back to the tool.
        tool.IsActive = ToolCheckBox!.Checked;

        //simulate make panel visible to hide firstly the browser image
        ActiveControl = null;
    }

    public void Initialize(ToolTip? tooltip, Action updateVisibility)
    {
        //Ensure that the handle is created - otherwise RunAsync will fail on calling InvokeAsync
        var _ = Handle;

        m_updateVisibility = updateVisibility;
        LabelWidth = 0;
        m_tooltip = tooltip;

        if (ActiveStatusCheckBox != null)
        {
            ActiveStatusCheckBox.Visible = Property.CanBeDeactivated;
            if (ActiveStatusCheckBox.Visible)
            {
                // Handlers are removed before being added because PropertiesView.UpdateUI calls
                // Initialize again on reused views; this keeps one subscription each.
                ActiveStatusCheckBox.CheckedChanged -= HandleActiveStateCheckBoxCheckedChanged;
                ActiveStatusCheckBox.CheckedChanged += HandleActiveStateCheckBoxCheckedChanged;
            }
        }

        var tool = Property.Tools?.FirstOrDefault();
        if (tool != null)
        {
            tool.PropertyChanged -= HandleToolStatusChanged;
            tool.PropertyChanged += HandleToolStatusChanged;
        }

        if (ToolCheckBox != null)
        {
            ToolCheckBox.Visible = tool != null;
            if (ToolCheckBox.Visible)
            {
                // The tool's Image path is split on ';', '/' and '.', with empty pieces dropped:
                // the first piece picks the resource set and the second-to-last is the resource
                // name, so "AnalysisGenericUI;component/Images/Lock.png" loads "Lock" from
                // PropertyUIResources. An unrecognized first piece leaves the designer image in
                // place.
                var parts = tool!.Image.Split(new[] { ";", "/", "."}, StringSplitOptions.None).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
                switch(parts![0])
                {
                    case "AnalysisGenericUI":
                        ToolCheckBox.Image = (Bitmap)PropertyUIResources.ResourceManager.GetObject(parts[^2])!;
                        break;
                    case "AnalysisUICS": 
                        ToolCheckBox.Image = (Bitmap)OperationPartResources.ResourceManager.GetObject(parts[^2])!;
                        break;
                    case nameof(TeltaTec):
                        ToolCheckBox.Image = (Bitmap)Images16.ResourceManager.GetObject(parts[^2])!;
                        break;
                }

                if(tool.UseFlatDesign)
                {
                    ToolCheckBox.FlatStyle = FlatStyle.Flat;
                    ToolCheckBox.FlatAppearance.BorderSize = 0;
                    var colorTable = new ProfessionalColorTable();
                    ToolCheckBox.FlatAppearance.MouseOverBackColor = colorTable.ButtonSelectedHighlight;
                    ToolCheckBox.FlatAppearance.MouseDownBackColor = colorTable.ButtonPressedHighlight;
                }

                ToolCheckBox.Click -= HandleToolControlClicked;
                ToolCheckBox.Click += HandleToolControlClicked;
            }
        }

        // m_updatingUI is held during initialization so setting checkbox states does not fire
        // handlers that write back into the model.
        try
        {
            m_updatingUI = true;
            PerformInitialization();
        }
        finally
        {
            m_updatingUI = false;
        }
    }

    protected virtual void PerformInitialization()
    {
        if (ActiveStatusCheckBox != null)
        {
            ActiveStatusCheckBox.Checked = Property.IsActive;
        }

        if (ToolCheckBox != null)
        {
            var tool = Property.Tools?.FirstOrDefault();
            if(tool!=null)
            {
                ToolCheckBox.Enabled = ContentEnabled && tool.IsEnabled;
                ToolCheckBox.Checked = tool.IsActive;
                SetToolTip(ToolCheckBox, tool.Description);
            }
        }

        // A null property name asks the subclass to refresh its error display for the property as
        // a whole.
        HandleErrorsChanged(this, new DataErrorsChangedEventArgs(null));
    }

    private void HandlePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Notifications caused by this view's own write into the model are ignored.
        if (m_updatingProperty)
            return;

        BrowserUI.RunAsync(() =>
        {
            // The view may have been disposed before this queued callback ran.
            if (Property == null)
                return;

            try
            {
                m_updatingUI = true;
                HandlePropertyChanged(e);
            }
            finally
            {
                m_updatingUI = false;
            }
            Refresh(); //Force redraw
        });
    }
    protected virtual void HandlePropertyChanged(PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(PropertyModelBase.IsVisible):
                m_updateVisibility?.Invoke();
                break;
            case nameof(PropertyModelBase.IsActive):
                if (ActiveStatusCheckBox != null && Property != null)
                {
                    ActiveStatusCheckBox.Checked = Property.IsActive;
                }     
                break;
        }

        // Recomputed after every notification because ContentEnabled depends on IsActive and
        // IsEnabled.
        var tool = Property?.Tools?.FirstOrDefault();
        if (tool != null && ToolCheckBox != null)
        {
            ToolCheckBox.Enabled = ContentEnabled && tool.IsEnabled;
        }
    }

    protected void HandleErrorsChanged(object? sender, DataErrorsChangedEventArgs e)
    {
        BrowserUI.RunAsync(HandleErrorsChangedCore, sender, e);
    }

    protected virtual void HandleErrorsChangedCore(object? sender, DataErrorsChangedEventArgs e)
    {
    }

    protected virtual void HandleToolStatusChanged(object? sender, EventArgs args)
    {
        // Any change on the tool refreshes the tool checkbox's enabled state, check state and
        // tooltip; no m_updatingUI guard is needed because the checkbox reacts to Click, not to
        // Checked changes.
        BrowserUI.RunAsync(() =>
        {
            if (ToolCheckBox == null) return;

            var tool = Property?.Tools?.FirstOrDefault();

            if (tool != null)
            {
                ToolCheckBox.Enabled = ContentEnabled && tool.IsEnabled;
                ToolCheckBox.Checked = tool.IsActive;

                SetToolTip(ToolCheckBox, tool.Description);
            }
        });
    }
}
