/*
 * Builds and keeps current the toolbar header for one operation in an analysis pipeline view: a
 * category color strip, the name label, status icons, and buttons for preview, result, revert,
 * object color, collapse, menu and remove. Init creates the items, lays them out in a one-row
 * table, lets each action adapter fill the drop-down menu, and subscribes to preview, tool and
 * operation state events. OnStatusChanged is the central refresh: it reads the operation state,
 * executed flag and last result and sets colors, visibility and enabled flags. Most clicks forward
 * to the default actions adapter by an action name string, so those names must match what that
 * adapter handles. Init must run before OnStatusChanged and the other public refresh methods,
 * because they use items created there.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.Resources;
using TeltaTec.Scripting;

namespace calnera.analysisui.controls
{
  /// <summary>
  /// Acts as the IOperationActionOwner for its adapters, so each adapter reaches the operation,
  /// view part and experiment through this object.
  /// </summary>
  internal class OperationActions : IOperationActionOwner, System.IDisposable
  {
    private readonly calnera.analysis.ui.IOperationViewPart m_viewPart;
    private readonly calnera.analysis.core.OperationAdapter m_operationAdapter;
    private readonly calnera.analysis.ui.IExperimentAdapter m_experimentAdapter;
    /// <summary>
    /// Held separately from the adapter list because the name label and the remove, result and undo
    /// buttons call DoAction on it directly.
    /// </summary>
    private readonly DefaultActionsAdatper m_defaultActionsAdatper;

    /// <summary>
    /// Swapped into m_errorItem by OnStatusChanged depending on whether the last result is an error
    /// or a warning.
    /// </summary>
    private Image m_errorItem_ErrorImage = OperationPartResources.error_16;
    private Image m_errorItem_WarnImage = TeltaTec.Resources.Images16.Warning;

    /// <summary>
    /// Order matters: Init lets each adapter add its drop-down entries in this order, and menu
    /// opening notifies them in the same order.
    /// </summary>
    private readonly System.Collections.Generic.List<IOperationActionAdapter> m_actionAdapter;

    private ToolStripItem m_categoryItem;
    private ToolStripLabel m_operationName;
    private CollapseExpandButton m_collapseButton;
    private ToolStripDropDownButton m_menuButton;
    private ToolStripButton m_removeButton;
    private ToolStripSeparator m_separator;
    private ToolStripLabel m_errorItem;
    private ToolStripLabel m_runningItem;
    private ToolStripLabel m_finishedItem;
    /// <summary>
    /// Items whose visibility decides whether m_separator is shown; Init replaces this empty array
    /// with the real, non-null items.
    /// </summary>
    private ToolStripItem[] m_requireSeparatorItems = new ToolStripItem[0];

    private ObjectColorToolStripButton m_objectColorButton;
    private ToolStripButton m_previewButton;
    private ToolStripButton m_resultButton;
    private ToolStripButton m_undoButton;

    /// <summary>
    /// Name given to the label so it can be looked up by key in the toolstrip's item collection.
    /// </summary>
    public const string Key_OperationName = "operation_name";

    public OperationActions(calnera.analysis.ui.IOperationViewPart parent,
                            calnera.analysis.core.OperationAdapter operationAdapter,
                            calnera.analysis.ui.IExperimentAdapter experimentAdapter)
    {
      m_viewPart = parent;
      m_operationAdapter = operationAdapter;
      m_experimentAdapter = experimentAdapter;

      // UpdateOperationName is passed as a delegate so the default adapter can refresh the label
      // text.
      m_defaultActionsAdatper = new DefaultActionsAdatper(this, UpdateOperationName);
      // The default adapter is first in the list, so its menu entries are added before those of
      // the other adapters.
      m_actionAdapter = new System.Collections.Generic.List<IOperationActionAdapter>()
      {
        m_defaultActionsAdatper,
        new ObjectSourceAdapter(this),
        new PlanewiseActionsAdatper( this ),
        new SegmentationOperationAdapter( this ),
        new ConfigureOutputlAdapter( this ),
        new VoxelOperationAdapter(this, null),
        new HelpActionsAdatper(this),
      };
    }

    /// <summary>
    /// The three owner properties are explicit interface implementations, so they are reachable
    /// only through IOperationActionOwner.
    /// </summary>
    analysis.core.OperationAdapter IOperationActionOwner.OperationAdapter
    {
      get { return m_operationAdapter; }
    }

    analysis.ui.IOperationViewPart IOperationActionOwner.ViewPart
    {
      get { return m_viewPart; }
    }

    analysis.ui.IExperimentAdapter IOperationActionOwner.ExperimentAdapter
    {
      get{ return m_experimentAdapter; }
    }

    /// <summary>
    /// Builds every item, then inserts optional ones relative to existing items, so the order of
    /// the inserts below decides the final left-to-right order; call once per toolstrip.
    /// </summary>
    public void Init( ToolStrip toolstrip )
    {
      // Margins of 4 above and below center the 16-pixel icons in the fixed 22-pixel table row set
      // further down.
      Padding stripPadding = new Padding( 0, 4, 0, 4 );
      Padding labelPadding = new Padding( 2, 4, 0, 4 );
      Padding defaultPadding = new Padding( 0 );
      Padding imagePadding = new Padding( 3, 0, 3, 0 );

      toolstrip.Padding = new Padding( 0, 0, 4, 0 );

      m_menuButton = new ToolStripDropDownButton( OperationPartResources.menu_16 ) { Margin = stripPadding };
      m_menuButton.Padding = new Padding( 1, 0, 1, 0 );
      m_menuButton.ShowDropDownArrow = false;
      m_menuButton.ToolTipText = "Menu";

      m_operationName = new ToolStripLabel()
      {
        Margin = labelPadding,
        Padding = defaultPadding,
        TextAlign = ContentAlignment.MiddleLeft
      };

      m_operationName.Name = Key_OperationName;
      m_operationName.AutoToolTip = true;
      m_operationName.DoubleClickEnabled = true;
      m_operationName.DoubleClick += OnName_DoubleClick;
      m_operationName.Click += OnName_Click;

      m_objectColorButton = new ObjectColorToolStripButton () { Margin = stripPadding, Padding = defaultPadding };
      m_objectColorButton.Click += OnObjectColorButton_Click;
      m_objectColorButton.Name = "ObjectColorButton";
      m_objectColorButton.AccessibleName = "ObjectColorButton";

      m_removeButton = new SimpleToolStripButton( OperationPartResources.remove_16 ) { Margin = stripPadding, Padding = defaultPadding };
      m_removeButton.ToolTipText = "Remove operation";
      m_removeButton.Click += OnRemoveClick;
      m_removeButton.Name = "RemoveButton";
      m_removeButton.AccessibleName = "RemoveButton";

      m_runningItem = new ToolStripLabel()
      {
        Margin = stripPadding,
        Padding = imagePadding,
        Image = OperationPartResources.running,
        Visible = false
      };
      m_runningItem.ToolTipText = "Operation is running";

      m_finishedItem = new ToolStripLabel()
      {
        Margin = stripPadding,
        Padding = imagePadding,
        Image = OperationPartResources.success_16,
        Visible = false
      };
      m_finishedItem.ToolTipText = "Operation finished";

      m_collapseButton = new CollapseExpandButton() { Margin = stripPadding, Padding = defaultPadding };
      m_collapseButton.Click += OnCollapseClick;
      m_collapseButton.Name = "CollapseExpandButton";
      m_collapseButton.AccessibleName = "CollapseExpandButton";

      m_resultButton = new CheckedToolStripButton(OperationPartResources.icon_result_black_16,
        OperationPartResources.icon_result_white_16) { Margin = stripPadding, Padding = defaultPadding };
      m_resultButton.ToolTipText = "Show Result";
      m_resultButton.Click += OnResult_Click;
      m_resultButton.Name = "ShowResultButton";
      m_resultButton.AccessibleName = "ShowResultButton";

      // Starts visible with a placeholder tooltip; the OnStatusChanged call at the end of Init
      // sets its real visibility, image and tooltip from the last result.
      m_errorItem = new ToolStripLabel()
      {
        Margin = stripPadding,
        Padding = imagePadding,
        Image = TeltaTec.Resources.Images16.Warning,
        ToolTipText = "I'am a super warning"
      };

      m_undoButton = new SimpleToolStripButton( OperationPartResources.undo_16 ) { Margin = stripPadding, Padding = defaultPadding };
      m_undoButton.ToolTipText = "Revert operation";
      m_undoButton.Click += OnUndo_Click;
      m_undoButton.Name = "RevertButton";
      m_undoButton.AccessibleName = "RevertButton";

      // A required operation keeps its remove button as an empty, disabled placeholder;
      // OnStatusChanged also keeps it disabled through the IsRequired check.
      if ( m_operationAdapter.IsRequired )
      {
        m_removeButton.Image = null;
        m_removeButton.Enabled = false;
        m_removeButton.ToolTipText = string.Empty;
      }

      m_separator = new OperationViewPartToolStripSeparator ();

      // Base order before the optional inserts. For an object source operation with preview
      // support the final order is: category, name, error, object color, undo, preview, result,
      // separator, collapse, menu, finished, running, remove.
      var items = new System.Collections.Generic.List<ToolStripItem>()
      {
        m_operationName,
        m_errorItem,
        m_undoButton,
        m_resultButton,
        m_separator,
        m_collapseButton,
        m_menuButton,
        m_finishedItem,
        m_runningItem,
        m_removeButton,
      };

      m_categoryItem = new ColorToolStripItem ()
      {
        Margin = defaultPadding,
        Padding = defaultPadding,
        BackColor = m_operationAdapter.OperationDescriptor.Category.Color2,
      };

      // The category color strip always goes directly left of the name.
      items.Insert( items.IndexOf( m_operationName ), m_categoryItem );

      // The preview button exists only when the settings control supports preview; otherwise
      // m_previewButton stays null, which is why later code checks it.
      var settingsControl = m_viewPart.SettingsControl as IPreviewSettingsControl;

      if (settingsControl != null)
      {
        m_previewButton = new CheckedToolStripButton(OperationPartResources.preview_off_16,
          OperationPartResources.preview_on_16) { Margin = stripPadding, Padding = defaultPadding };
        m_previewButton.Click += OnPreviewClick;
        // The initial check state mirrors the current preview state; OnPreviewStateChanged keeps
        // it in sync afterwards.
        m_previewButton.Checked = settingsControl.PreviewState == PreviewStates.Active;
        m_previewButton.ToolTipText = "Show Preview";
        m_previewButton.Name = "ShowPreviewButton";
        m_previewButton.AccessibleName = "ShowPreviewButton";
        items.Insert( items.IndexOf( m_resultButton ), m_previewButton );
        settingsControl.PreviewStateChanged += OnPreviewStateChanged;
        settingsControl.PreviewSupportChanged += OnPreviewSupportChanged;
      }

      // Only for tools with button
      var toolViewModel = m_viewPart.SettingsControl as IToolsViewModel;
      
      if (toolViewModel != null)
      {
        toolViewModel.IsToolActiveChanged += OnToolStateChanged ;
      }

      // Only object source operations get the color button and the StateChanged subscription that
      // refreshes its color.
      if (m_operationAdapter.Operation is calnera.analysis.core.ObjectSourceOperation )
      {
        items.Insert( items.IndexOf( m_errorItem ) + 1, m_objectColorButton );
        m_operationAdapter.StateChanged += this.Operation_StateChanged;
      }

      // For the selection operation the category strip is left out of the layout, although
      // OnStatusChanged still sets its color.
      if ( m_operationAdapter.OperationDescriptor.Identifier == "calnera.analysis.selection" )
      {
        items.Remove( m_categoryItem );
      }

      // The end-of-pipeline operation shows only its name; the other items are still created and
      // wired, so OnStatusChanged can update them without null checks even though they are never
      // added.
      if ( m_operationAdapter.OperationDescriptor.Identifier == "calnera.analysis.endOfPipeline" )
      {
        items = new System.Collections.Generic.List<ToolStripItem>() { m_operationName };
      }

      // One column is added per item below, so ColumnCount must equal items.Count for the styles
      // to line up.
      toolstrip.LayoutStyle = ToolStripLayoutStyle.Table;
      var layout = (TableLayoutSettings)toolstrip.LayoutSettings;
      layout.RowCount = 1;
      layout.RowStyles.Add( new RowStyle( SizeType.Absolute, 22 ) );
      layout.ColumnCount = items.Count;

      foreach (ToolStripItem item in items)
      {
        // The name takes a 100% column and fills whatever width the auto-sized icon columns leave.
        if ( item == m_operationName )
        {
          item.Dock = DockStyle.Fill;
          layout.ColumnStyles.Add( new ColumnStyle( SizeType.Percent, 100 ) );
        }
        else
        {
          item.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom);
          item.Dock = DockStyle.None;
          item.ImageAlign = ContentAlignment.MiddleCenter;
          item.TextAlign = ContentAlignment.MiddleCenter;
          layout.ColumnStyles.Add( new ColumnStyle( SizeType.AutoSize, 1 ) );
        }
      }
      // Items are added only after their layout properties are set, so the table places each one
      // into its styled column.
      toolstrip.Items.AddRange( items.ToArray() );

      System.Windows.Forms.ToolStripItemCollection dropDownItems = m_menuButton.DropDownItems;

      // Each adapter adds its entries to the menu button's drop-down, in list order.
      foreach (var adapter in m_actionAdapter)
      {
        adapter.Init(dropDownItems);
      }
      
      m_menuButton.DropDownOpening += OnMenu_DropDownOpening;

      m_requireSeparatorItems = new ToolStripItem[]
        {
          m_resultButton,
          m_errorItem,
          m_previewButton,
          m_objectColorButton,
        };

      // Drops the preview or color button when it was not created, so UpdateSeparator can read
      // Visible without null checks.
      m_requireSeparatorItems = m_requireSeparatorItems.Where( x => x != null ).ToArray();

      // Initial sync: preview support first, then color and name, and status last, because
      // OnStatusChanged sets the visibilities that UpdateSeparator then reads.
      this.OnPreviewSupportChanged(this, System.EventArgs.Empty);
      this.UpdateObjectColor();
      this.UpdateOperationName();
      this.OnStatusChanged();
    }

    /// <summary>
    /// Repeats Init's type checks so it removes exactly the event handlers Init added to the
    /// operation adapter and settings control.
    /// </summary>
    public void Dispose()
    {
      if (m_operationAdapter.Operation is calnera.analysis.core.ObjectSourceOperation)
      {
        m_operationAdapter.StateChanged -= this.Operation_StateChanged;
      }

      var toolViewModel = m_viewPart.SettingsControl as IToolsViewModel;

      if (toolViewModel != null)
      {
        toolViewModel.IsToolActiveChanged -= OnToolStateChanged;
      }

      var settingsControl = m_viewPart.SettingsControl as IPreviewSettingsControl;
      if (settingsControl != null)
      {
        settingsControl.PreviewStateChanged -= this.OnPreviewStateChanged;
        settingsControl.PreviewSupportChanged -= this.OnPreviewSupportChanged;
      }
    }

    private void Operation_StateChanged(object sender, System.EventArgs e)
    {
      // The color refresh is handed to BrowserUI.RunUI rather than touching the button directly in
      // the StateChanged handler.
      calnera.BrowserUI.RunUI( UpdateObjectColor );
    }

    /// <summary>
    /// Example: name "Mask A" with descriptor "Threshold" gives tooltip "Mask A (Threshold)"; name
    /// "Threshold (deprecated)" already starts with "Threshold", so the tooltip is the name alone.
    /// </summary>
    private void UpdateOperationName()
    {
      string opName = m_operationAdapter.Name;
      IDeprecatedOperation depOp = m_operationAdapter.Operation as IDeprecatedOperation;
      if (depOp != null && depOp.IsDeprecated)
      {
        opName += " (deprecated)";
      }
      m_operationName.Text = opName;
      string toolTip = m_operationAdapter.OperationDescriptor.Name;
      m_operationName.ToolTipText = opName.StartsWith(toolTip) ? opName : opName + " (" + toolTip + ")";
    }

    /// <summary>
    /// RANDOM settings are ignored. No settings left gives black ORIGINAL; mixed modes, or all
    /// CUSTOM with different colors, give MULTICLASS; otherwise the shared mode and the first color
    /// are shown. Example: CUSTOM red plus CUSTOM blue gives MULTICLASS, two CUSTOM red give red
    /// CUSTOM.
    /// </summary>
    private void UpdateObjectColor()
    {
      if (m_operationAdapter.Operation is calnera.analysis.core.ObjectSourceOperation )
      {
        // GetColorSettings is called on Operation, while the outer check uses the
        // ObjectSourceOperation type.
        var settings = m_operationAdapter.Operation.GetColorSettings().Where( setting => setting.ColorMode != calnera.analysis.core.ColorMode.RANDOM ).ToArray();
        if (settings.Length == 0)
        {
          m_objectColorButton.ObjectColor = System.Drawing.Color.Black;
          m_objectColorButton.ObjectColorMode = calnera.analysis.core.ColorMode.ORIGINAL;
        }
        else if ( settings.Select( setting => setting.ColorMode ).Distinct().Count() > 1 || 
                 (settings[ 0 ].ColorMode == calnera.analysis.core.ColorMode.CUSTOM && settings.Select( setting => setting.Color ).Distinct().Count() > 1 ) )
        {
          m_objectColorButton.ObjectColor = System.Drawing.Color.Black;
          m_objectColorButton.ObjectColorMode = analysis.core.ColorMode.MULTICLASS;
        }
        else
        {
          m_objectColorButton.ObjectColor = settings[ 0 ].Color;
          m_objectColorButton.ObjectColorMode = settings[ 0 ].ColorMode;
        }
      }
    }

    /// <summary>
    /// Shows the separator if any required item is visible, and assigns only when the value
    /// changes.
    /// </summary>
    private void UpdateSeparator()
    {
      bool visible = m_requireSeparatorItems.Any( x => x.Visible );
      if ( m_separator.Visible != visible )
        m_separator.Visible = visible;
    }

    /// <summary>
    /// A single click on the name opens the output, like the result button, but only while the
    /// operation is Finished or Running.
    /// </summary>
    private void OnName_Click( object sender, System.EventArgs e )
    {
      if ( m_operationAdapter.State == calnera.analysis.core.OperationState.Finished
          || m_operationAdapter.State == calnera.analysis.core.OperationState.Running )
      { 
        this.PerformShowVoxelOutputClick();
      }
    }

    /// <summary>
    /// DoubleClickEnabled is set in Init, without which this event would not fire on a
    /// ToolStripLabel.
    /// </summary>
    private void OnName_DoubleClick( object sender, System.EventArgs e )
    {
      m_defaultActionsAdatper.DoAction( "Rename" );
    }

    /// <summary>
    /// Uses m_operationName.Owner, so it needs Init to have added the label to a toolstrip; layout
    /// is suspended so all the changes below are laid out once at the end.
    /// </summary>
    public void OnStatusChanged()
    {
      var toolstrip = m_operationName.Owner;
      Control ts = toolstrip;
      ts.SuspendLayout();
      // A finished operation gets grey text, a light grey background and a grey category strip;
      // any other state restores the normal text color and the category color.
      if (m_operationAdapter.State == calnera.analysis.core.OperationState.Finished)
      {
        m_operationName.ForeColor = System.Drawing.SystemColors.GrayText;
        m_operationName.Owner.BackColor = System.Drawing.Color.FromArgb(0xe9, 0xe9, 0xe9);
        m_categoryItem.BackColor = System.Drawing.Color.FromArgb(0xe9, 0xe9, 0xe9);
      }
      else
      {
        m_operationName.ForeColor = System.Drawing.SystemColors.WindowText;
        m_operationName.Owner.BackColor = System.Drawing.Color.FromArgb(0xcc, 0xcc, 0xcc);
        m_categoryItem.BackColor = m_operationAdapter.OperationDescriptor.Category.Color2;
      }

      var lastResult = m_operationAdapter.LastResult;
      // Editability follows IsExecuted, not State; it controls settings enablement, the result,
      // preview and color buttons and whether remove is allowed.
      bool operationIsEditable = !this.m_operationAdapter.IsExecuted;
      m_undoButton.Visible = m_operationAdapter.State == calnera.analysis.core.OperationState.Finished;

      // Running shows the running icon and Finished the finished icon; both hide the remove
      // button, which every other state shows.
      switch (m_operationAdapter.State)
      {
        case OperationState.Running:
          m_removeButton.Visible = false;
          m_runningItem.Visible = true;
          m_finishedItem.Visible = false;
          break;
        case OperationState.Finished:
          m_removeButton.Visible = false;
          m_runningItem.Visible = false;
          m_finishedItem.Visible = true;
          break;
        default:
          m_removeButton.Visible = true;
          m_runningItem.Visible = false;
          m_finishedItem.Visible = false;
          break;
      }

      // A visible remove button can still be disabled, for example for a required operation.
      m_removeButton.Enabled = operationIsEditable && !m_operationAdapter.IsRequired;

      if (m_viewPart.SettingsControl != null)
      {
        m_viewPart.SettingsControl.Enabled = operationIsEditable;
      }

      if (m_resultButton != null)
      {
        m_resultButton.Visible = !operationIsEditable;
      }

      // Once executed, the settings are disabled above, so preview is set to Inactive and any
      // active tool is deactivated.
      if (!operationIsEditable)
      {
        var previewSettingsControl = m_viewPart.SettingsControl as IPreviewSettingsControl;
        if (previewSettingsControl != null)
        {
          previewSettingsControl.PreviewState = PreviewStates.Inactive;
        }
        var toolsViewModel = m_viewPart.SettingsControl as IToolsViewModel;
        if (toolsViewModel != null && toolsViewModel.IsToolActive)
        {
          toolsViewModel.DeactivateTools();
        }
      }

      // With no result the error item is hidden and its image is left alone. An OK result with a
      // warning shows the warning icon, an error shows the error icon, both with the result
      // message as tooltip; anything else hides it and clears the image.
      if (lastResult == null)
      {
        m_errorItem.Visible = false;
      }
      else
      {
        Image image = null;

        if (lastResult.IsOk && lastResult.HasWarning)
        {
          image = m_errorItem_WarnImage;
          m_errorItem.Visible = true;
          m_errorItem.ToolTipText = lastResult.Message;
        }
        else if (lastResult.IsError)
        {
          image = m_errorItem_ErrorImage;
          m_errorItem.Visible = true;
          m_errorItem.ToolTipText = lastResult.Message;
        }
        else
        {
          m_errorItem.Visible = false;
        }

        if (m_errorItem.Image != image)
        {
          m_errorItem.Image = image;
        }
      }

      if (m_previewButton != null)
      {
        m_previewButton.Visible = operationIsEditable;
      }

      if (m_objectColorButton != null)
      {
        m_objectColorButton.Enabled = operationIsEditable;
      }

      // Only an editable settings control is asked to refresh its controls for the status change.
      if (operationIsEditable)
      {
        var controlChange = m_viewPart.SettingsControl as ISettingsControl;
        if (controlChange != null)
        {
          controlChange.UpdateUIControls(SettingsControlChanges.Status);
        }
      }
      UpdateSeparator();
      // Passing true performs the layout pending since SuspendLayout.
      ts.ResumeLayout(true);
    }

    /// <summary>
    /// Public entry to the same action as the result button and a single click on the name.
    /// </summary>
    public void PerformShowVoxelOutputClick()
    {
      m_defaultActionsAdatper.DoAction("ShowOutput");
    }

    /// <summary>
    /// The result button's check state follows the view part's ShowVoxelOutput.
    /// </summary>
    public void OnShowVoxelOutputChanged()
    {
      m_resultButton.Checked = m_viewPart.ShowVoxelOutput;
    }

    /// <summary>
    /// The collapse button's state follows the view part; the click handler below only toggles
    /// IsCollapsed on the view part.
    /// </summary>
    public void OnCollapseChanged()
    {
      m_collapseButton.IsCollapsed = m_viewPart.IsCollapsed;
    }

    private void OnRemoveClick( object sender, System.EventArgs e )
    {
      m_defaultActionsAdatper.DoAction( "Remove" );
    }

    private void OnCollapseClick( object sender, System.EventArgs e )
    {
      m_viewPart.IsCollapsed = !m_viewPart.IsCollapsed;
    }

    private void OnResult_Click( object sender, System.EventArgs e )
    {
      m_defaultActionsAdatper.DoAction( "ShowOutput" );
    }

    private void OnUndo_Click( object sender, System.EventArgs e )
    {
      m_defaultActionsAdatper.DoAction( "Revert" );
    }

    /// <summary>
    /// Active switches to Standby, and any other state, Inactive included, switches to Active; the
    /// button's check state is updated through OnPreviewStateChanged, not here.
    /// </summary>
    private void OnPreviewClick(object sender, System.EventArgs e)
    {
      var previewSettings = m_viewPart.SettingsControl as IPreviewSettingsControl;
      if (previewSettings != null)
      {
        if (previewSettings.PreviewState == PreviewStates.Active)
        {
          previewSettings.PreviewState = PreviewStates.Standby;
        }
        else
        {
          previewSettings.PreviewState = PreviewStates.Active;
        }
      }
    }

    private void OnObjectColorButton_Click(object sender, System.EventArgs e)
    {
      // Opens the same configure-outputs dialog through the static method on
      // ConfigureOutputlAdapter.
      ConfigureOutputlAdapter.OpenConfigureOutputsDialog(this);
    }

    /// <summary>
    /// Only subscribed when m_previewButton was created, so the button is not null here. Check
    /// changes are guarded so the button is only set when it differs.
    /// </summary>
    private void OnPreviewStateChanged( object sender, System.EventArgs e )
    {
      var previewSettings = m_viewPart.SettingsControl as IPreviewSettingsControl;
      if (previewSettings != null)
      {
        if ( previewSettings.PreviewState == PreviewStates.Active )
        {
          if (!m_previewButton.Checked)
          {
            m_previewButton.Checked = true;
          }
        }
        else if (m_previewButton.Checked)
        {
          m_previewButton.Checked = false;
        }

        // When preview becomes active and the view part's control sits directly inside a
        // PipelineControl, the experiment makes this operation the active preview control.
        if (previewSettings.PreviewState == PreviewStates.Active &&
            m_viewPart.ViewPartControl.Parent is PipelineControl)
        {
          m_experimentAdapter.SetActivePreviewControl(m_viewPart.OperationAdapter);
        }
      }
    }

    /// <summary>
    /// Activating a tool registers this operation as the active preview control under the same
    /// PipelineControl condition as preview.
    /// </summary>
    private void OnToolStateChanged(object sender, System.EventArgs e)
    {
      var toolsModel = m_viewPart.SettingsControl as IToolsViewModel;
      if ( toolsModel != null && toolsModel.IsToolActive &&
           m_viewPart.ViewPartControl.Parent is PipelineControl )
      {
        m_experimentAdapter.SetActivePreviewControl(m_viewPart.OperationAdapter);
      }
    }

    /// <summary>
    /// Called once from Init and then on each support change; when unsupported the button is
    /// disabled and its tooltip explains why.
    /// </summary>
    private void OnPreviewSupportChanged(object sender, System.EventArgs e)
    {
      var previewSettings = m_viewPart.SettingsControl as IPreviewSettingsControl;
      if (previewSettings != null)
      {
        m_previewButton.Enabled = previewSettings.IsPreviewSupported;
        if (m_previewButton.Enabled)
        {
          m_previewButton.ToolTipText = "Show Preview";
        }
        else
        {
          m_previewButton.ToolTipText = "This viewer does not support a preview for this operation.";
        }
      }
    }

    /// <summary>
    /// Configuring and Running count as an action in progress; every adapter is told so it can
    /// adjust its entries before the menu shows.
    /// </summary>
    private void OnMenu_DropDownOpening( object sender, System.EventArgs e )
    {
      bool isActionInProccess = false;
      var state = m_operationAdapter.State;
      if (state == calnera.analysis.core.OperationState.Configuring ||
          state == calnera.analysis.core.OperationState.Configuring ||
          state == calnera.analysis.core.OperationState.Running)
      {
        isActionInProccess = true;
      }

      foreach (var adapter in m_actionAdapter)
      {
        adapter.OnMenuOpening(isActionInProccess);
      }
    }
  }
}
