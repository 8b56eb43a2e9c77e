/*
 * Builds a vertical stack of per-property views for an operation's view model and keeps it in step
 * with that model. The view model's PropertyChanged drives it: an Items change rebuilds the stack
 * through UpdateUI, while advanced-settings changes only recompute which views are shown. UpdateUI
 * reuses existing views where the generator helper allows, initializes every view with the shared
 * tooltip and the UpdateVisibility callback, orders them top to bottom and aligns their labels to
 * a common width. DisposePropertyView detaches everything so later notifications are ignored.
 */
using calnera.analysis.core;
using calnera.analysis.ui.wpf;
using BrowserControls;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace calnera.vision.ui.wpf.deprecated;

public class PropertiesView<OperationType> : UserControl
    where OperationType : Operation
{
    private ToolTip? m_tooltip;
    private PropertyView[] m_propertyViews;
    private IContainer? components;

    public IPropertyViewGenerator? ViewGenerator { set; get; }
    public GenericViewModelBase<OperationType> ViewModel { private set; get; }

    public PropertiesView(GenericViewModelBase<OperationType> viewModel)
    {
        InitializeComponent();
        ViewModel = viewModel;
        m_propertyViews = [];
        viewModel.PropertyChanged += HandlePropertyChanged;
    }

    public virtual void DisposePropertyView()
    {
        if (ViewModel != null)
        {
            ViewModel.PropertyChanged -= HandlePropertyChanged;
            ViewModel = null!;
        }
        if (m_propertyViews != null)
        {
            foreach (var view in m_propertyViews)
            {
                view.DisposePropertyView();
            }
            m_propertyViews = null!;
        }
    }

    private bool m_updatingUI;

    public void UpdateUI()
    {
        BrowserUI.RunAsync(
            () =>
            {
                // Set while rebuilding so view model notifications raised meanwhile do not start
                // another rebuild.
                m_updatingUI = true;
                SuspendLayout();

                var oldPropertiesOrNull = ViewModel.Items;
                // A null Items list is treated as empty, which leaves no views and a label width
                // of MinLabelWidth.
                var oldProperties = oldPropertiesOrNull != null
                    ? oldPropertiesOrNull
                    : [];

                var oldPropertyViews = PropertyViewGeneratorHelper.ToDictionary(m_propertyViews);

                var newProperties = PropertyViewGeneratorHelper.CreatePropertyViews(oldProperties, ViewGenerator, oldPropertyViews);

                // Views still left in this dictionary after CreatePropertyViews were not carried
                // over; they are detached from their models here and later removed from Controls
                // and disposed.
                foreach (var view in oldPropertyViews.Values)
                {
                    view.DisposePropertyView();
                }

                foreach (var view in newProperties)
                {
                    // Reused views are initialized again too; Initialize removes its handlers
                    // before adding them, so this does not subscribe twice.
                    view.View.Initialize(m_tooltip, UpdateVisibility);
                    view.View.Dock = DockStyle.Top;
                }
                this.m_propertyViews = newProperties.Select(view => view.View).ToArray();

                foreach (var view in oldPropertyViews.Values)
                {
                    Controls.Remove(view);
                    view.Dispose();
                }

                foreach (var view in newProperties)
                {
                    if(view.IsNewView)
                        Controls.Add(view.View);
                }

                int viewIndex = 0;
                // DockStyle.Top docks children starting from the highest child index, so the first
                // view gets the highest index and ends up on top; with three views, view 0 gets
                // index 2, view 1 gets 1 and view 2 gets 0, while TabIndex follows list order.
                int controlsIndex = m_propertyViews.Length - 1; //move from top to bottom
                while (viewIndex < m_propertyViews.Length)
                {
                    Controls.SetChildIndex(m_propertyViews[viewIndex], controlsIndex);
                    m_propertyViews[viewIndex].TabIndex = viewIndex;
                    ++viewIndex;
                    --controlsIndex;
                }

                // All labels share the widest need: with MinLabelWidth 80 and views asking for 60
                // and 95, every LabelWidth becomes 95.
                var maxWidth = Math.Max(
                    ViewModel.MinLabelWidth,
                    newProperties.Length > 0 ? newProperties.Max(view => view.View.MinimumLabelWidth) : 0);

                foreach (var view in newProperties)
                {
                    view.View.LabelWidth = maxWidth;
                }

                UpdateVisibilityCore();

                ResumeLayout();
                m_updatingUI = false;
            });
    }

    public void SetToolTip(ToolTip tooltip)
    {
        m_tooltip = tooltip;
        foreach (var view in m_propertyViews)
        {
            view.SetToolTip(tooltip);
        }
    }

    public void UpdateVisibility()
    {
        BrowserUI.RunAsync(()=>
        {
            SuspendLayout();
            var updated = UpdateVisibilityCore();
            // Layout is only forced when at least one view actually changed visibility.
            ResumeLayout(updated);
        });
    }

    private bool UpdateVisibilityCore()
    {
        var updateLayout = false;

        foreach (var view in m_propertyViews)
        {
            // A view is shown only when its property is visible and is either not advanced or
            // advanced settings are turned on.
            var isVisible = view.Property.IsVisible && (!view.Property.IsAdvanced || ViewModel.ShowAdvancedSettings);
            if (view.Visible != isVisible)
            {
                view.Visible = isVisible;
                updateLayout = true;
            }
        }

        return updateLayout;
    }


    private void HandlePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (m_updatingUI)
            return;
        if (m_propertyViews == null) return; //already disposed

        switch (e.PropertyName)
        {
            case nameof(GenericViewModelBase<OperationType>.Items):
                UpdateUI();
                break;
            case nameof(GenericViewModelBase<OperationType>.HasAdvancedSettings):
            case nameof(GenericViewModelBase<OperationType>.ShowAdvancedSettings):
                UpdateVisibility();
                break;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        SuspendLayout();
        // 
        // PropertiesView
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        Margin = new Padding(0);
        MinimumSize = new Size(10, 10);
        Name = "PropertiesView";
        Size = new Size(10, 10);
        ResumeLayout(false);
    }
}
