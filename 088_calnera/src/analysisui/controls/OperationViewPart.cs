/*
 * Builds the panel that stands for one analysis operation in a pipeline view. The panel holds a
 * header tool strip, an optional settings control obtained from the registry, and, depending on
 * what that control supports, a preview strip, an output-settings strip and a "more settings"
 * button. InternalPerformLayout and GetPreferredSize stack these children in the same order.
 * Collapsing hides everything below the header. Operation state changes from the OperationAdapter
 * and header clicks are handed to OperationActions, which owns the header items. The other classes
 * are small tool strip items: a collapse/expand button with its accessible object, fixed-size
 * buttons, object-color indicators, an image-swapping checked button, a color swatch and a
 * separator.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysis.operations;
using BrowserControls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using calnera.analysisui.Properties;
using System.Linq;

namespace calnera.analysisui.controls
{
	/// <summary>
	/// A Panel that pairs one OperationAdapter with its settings UI; it keeps the adapter's
	/// StateChanged subscription until DisposeSettingsControl runs.
	/// </summary>
	[DesignerCategory("Generic")]
	internal class OperationViewPart : Panel, IOperationViewPart
	{
		/// <summary>
		/// The order of steps matters. The header must exist before m_actions.Init fills it, and
		/// before "operation_name" is looked up for dragging. m_content is probed for capabilities
		/// only after it has been created. The final OnStatusChanged syncs the header with the
		/// operation's current state.
		/// </summary>
		public OperationViewPart(OperationAdapter operationAdapter, IExperimentAdapter experimentAdapter)
		{
			Name = operationAdapter.Name;
			m_operationAdapter = operationAdapter;
			m_experimentAdapter = experimentAdapter;
			
			// Makes the panel repaint its whole surface on every resize, not only the newly
			// exposed strip.
			SetStyle(ControlStyles.ResizeRedraw, true);

			// With AutoSize set, the parent sizes this panel from GetPreferredSize below.
			AutoSize = true;

			Margin = new Padding(0);

			m_borderColor = Color.FromArgb(0xff, 0xd9, 0xd9, 0xd9);
			this.BackColor = Color.FromArgb(0xff, 0xfa, 0xfa, 0xfa);
			m_header = new OperationViewPartToolStrip();
			m_header.MouseUp += OnHeader_MouseUp;

			// When no settings descriptor is registered, m_content stays null. Every later "as"
			// cast then yields null, so the panel shows only the header.
			var settingsDescriptor = AnalysisUI.AnalysisUIRegistry.FindOperationSettings(operationAdapter);
			m_content = ((settingsDescriptor != null) ? settingsDescriptor.CreateSettingsControl(m_experimentAdapter.Experiment, operationAdapter.Operation) : null);

			m_actions = new OperationActions(this, operationAdapter, experimentAdapter);
			m_actions.Init(m_header);

			if (m_content != null)
			{
				// Remembered for GetPreferredSize, which uses this fixed size when the content is
				// not AutoSize.
				m_contentSize = m_content.Size;
				m_content.Cursor = Cursors.Default;
			}

			// Each optional capability of the content is probed separately with "as", so one
			// control may take part in several of the setups below.
			var supportsTooltip = m_content as IWinFormsToolTipSettingsControl;
			if (supportsTooltip != null)
			{
				supportsTooltip.SetToolTip(m_toolTip);
			}

			var viewerContextAwareSettingsControl = m_content as ContextAwareSettingsControl;
			if (viewerContextAwareSettingsControl != null)
			{
				viewerContextAwareSettingsControl.SetViewerContext(experimentAdapter.ExperimentViewerContext);
			}
			
			var expandableSettingsControl = m_content as ExpandableSettingsControl;
			if (expandableSettingsControl != null)
			{
				// Created only for expandable content. Its ToggleState is set from the content's
				// Expanded value in OnExpandedChanged, not on click.
				m_moreSettingsButton = new ImageToggleButton()
				{
					Size = new Size(24, 15),
					ImageNormal = Resources.OperationPartResources.more_wide,
					ImageHot = ImageButton.CreateImageHot(Resources.OperationPartResources.more_wide),
					ImagePushed = ImageButton.CreateImagePushed(Resources.OperationPartResources.more_wide),
					ImageNormal2 = Resources.OperationPartResources.less_wide,
					ImageHot2 = ImageButton.CreateImageHot(Resources.OperationPartResources.less_wide),
					ImagePushed2 = ImageButton.CreateImagePushed(Resources.OperationPartResources.less_wide),
					AutoToggle = false,
					Margin = new Padding(3, 0, 10, 3),
				};
				m_moreSettingsButton.Click += OnMoreSettingsButton_Click;
				m_moreSettingsButton.Name = "MoreSettingsButton";
				m_moreSettingsButton.AccessibleName = "MoreSettingsButton";
				// Keeps the button in step with the content. The initial visibility comes from
				// CanBeExpanded, because the button must not show for content that cannot expand.
				expandableSettingsControl.ExpandedChanged += OnExpandedChanged;
				m_moreSettingsButton.Visible = expandableSettingsControl.CanBeExpanded;
				m_toolTip.SetToolTip(m_moreSettingsButton, "More settings");
			}
					

			var previewSettingsControl = m_content as IPreviewSettingsControl;
			if (previewSettingsControl != null)
			{
				m_previewControl = new PreviewSettings();
				m_previewControl.Initialize(previewSettingsControl, operationAdapter);
			}

			// The static check on m_content decides whether the output-settings strip is needed at
			// all.
			if (OutputSettingsControl.IsVisible(m_content))
			{
				m_outputSettings = new OutputSettingsControl();
				m_outputSettings.Initialize(m_content, operationAdapter);
			}

			// Removed again in DisposeSettingsControl; handleStatusChanged forwards the change to
			// OperationActions.
			m_operationAdapter.StateChanged += handleStatusChanged;

			// The header is added first; the layout code places children by its own rules, not by
			// their order in Controls.
			Controls.Add(m_header);
			
			if(m_moreSettingsButton != null)
				Controls.Add(m_moreSettingsButton);
			if(m_previewControl != null)
				Controls.Add(m_previewControl);
			if (m_outputSettings != null)
				Controls.Add(m_outputSettings);
			if (m_content != null)
			{
					// Matches the panel's own background color set above.
					m_content.BackColor = Color.FromArgb(0xff, 0xfa, 0xfa, 0xfa);
					Controls.Add(m_content);
			}

			//The voxels don't have input and would therefore not be visible. We know that the voxelresult operation has no input, so we collapse it.
			if (m_operationAdapter.OperationDescriptor.Identifier == "calnera.analysis.voxelresult")
			{
				((IOperationViewPart)this).IsCollapsed = true;
			}

			//the last operation does not have an output, and therefore no output view part. Since the ogv part is hidden and not removed, there is no need to show the whole operation view part
			if(m_operationAdapter.OperationDescriptor.Identifier == "calnera.analysis.endOfPipeline")
			{
				// Zeroes the 2-pixel bottom border in both states, so neither layout nor preferred
				// size leaves a strip below this last part. A readonly Padding field can still be
				// written here because this is the constructor.
				m_expandedBorder.Bottom = m_collapsedBorder.Bottom = 0;
			}

			// Fixed operations get no drag source. Dragging is bound to the header's
			// "operation_name" item only if m_actions.Init added it.
			if (!KnownAnalysisOperationIds.IsFixedOperation(operationAdapter.OperationDescriptor.Identifier))
			{
				m_dragSourceAdapter = new DragSourceAdapter();
				m_dragSourceAdapter.DoDrag += handleDoDrag;

				if (m_header.Items.ContainsKey("operation_name"))
				{
					m_dragSourceAdapter.SetDragSourceItem(m_header.Items["operation_name"]);
				}
			}
			
			// Applies the operation's current state once, because StateChanged only reports later
			// changes.
			m_actions.OnStatusChanged();
		}

		/// <summary>
		/// F1 on the panel opens the help topic of this operation's descriptor and marks the event
		/// handled, so it does not bubble further.
		/// </summary>
		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			ContextHelpProvider.ShowHelp(m_operationAdapter.OperationDescriptor.HelpId);
			hevent.Handled = true;
		}

		/// <summary>
		/// A mouse-up anywhere on the header shows the voxel output, but only once the operation is
		/// Finished or Cancelled.
		/// </summary>
		private void OnHeader_MouseUp(object sender, MouseEventArgs e)
		{
			if (m_operationAdapter.State == OperationState.Finished
			 || m_operationAdapter.State == OperationState.Cancelled)
			{
				m_actions.PerformShowVoxelOutputClick();
			}
		}

		#region IOperationViewPart Members

		/// <summary>
		/// The setter does nothing when the value is unchanged. It notifies OperationActions first,
		/// then hides the preview and output strips on collapse. On expand it shows each strip
		/// again only if the preview is active or outputs exist. SuspendLayout and
		/// ResumeLayout(true) merge these visibility changes into a single layout pass.
		/// </summary>
		bool IOperationViewPart.IsCollapsed
		{
			get
			{
				return m_collapsed;
			}
			set
			{
				if (m_collapsed != value)
				{
					m_collapsed = value;
					m_actions.OnCollapseChanged();
					
					SuspendLayout();
					if (m_previewControl != null)
					{
						if (m_collapsed && m_previewControl.Visible)
						{
							m_previewControl.Visible = false;
						}
						if (!m_collapsed && !m_previewControl.Visible && m_previewControl.PreviewActive)
						{
							m_previewControl.Visible = true;
						}
					}
					if (m_outputSettings != null)
					{
						if (m_collapsed && m_outputSettings.Visible)
						{
							m_outputSettings.Visible = false;
						}
						if (!m_collapsed && !m_outputSettings.Visible && m_outputSettings.HasOutputs)
						{
							m_outputSettings.Visible = true;
						}
					}
					ResumeLayout(true);
				}
			}
		}

		OperationAdapter IOperationViewPart.OperationAdapter
		{
			get { return m_operationAdapter; }
		}

		/// <summary>
		/// Changing the value makes OperationActions update the header; setting the same value
		/// again raises nothing.
		/// </summary>
		bool IOperationViewPart.ShowVoxelOutput
		{
			get
			{
				return m_showVoxelOutput;
			}
			set
			{
				if (m_showVoxelOutput != value)
				{
					m_showVoxelOutput = value;
					m_actions.OnShowVoxelOutputChanged();
				}
			}
		}

		Control IOperationViewPart.SettingsControl
		{
			get { return m_content; }
		}

		Control IOperationViewPart.ViewPartControl
		{
			get { return this; }
		}

		/// <summary>
		/// Tear-down order: stop the preview, deactivate tools, let the content dispose its
		/// resources, unsubscribe from state changes, then dispose the tooltip and the actions.
		/// Afterwards m_operationAdapter is null.
		/// </summary>
		void IOperationViewPart.DisposeSettingsControl()
		{
			var previewedSettingsControl = m_content as IPreviewSettingsControl;
			if (previewedSettingsControl != null)
			{
				previewedSettingsControl.PreviewState = PreviewStates.Inactive;
			}

			var toolsSettingsControl = m_content as IToolsViewModel;
			if (toolsSettingsControl != null)
			{
				toolsSettingsControl.DeactivateTools();
			}

			var disposableSettingsControl = m_content as DisposableSettingsControl;
			if (disposableSettingsControl != null)
			{
				disposableSettingsControl.DisposeSettingsControl();
				disposableSettingsControl = null;
			}

			if (m_operationAdapter != null)
			{
				m_operationAdapter.StateChanged -= handleStatusChanged;
				m_operationAdapter = null;
			}

			m_toolTip.Dispose();
			m_actions.Dispose();
		}

		void IOperationViewPart.UpdateInputSelection()
		{
			//nothing to do here
		}

		/// <summary>
		/// Like the first two steps of DisposeSettingsControl, but it disposes nothing, and tools
		/// are deactivated only if one is active.
		/// </summary>
		void IOperationViewPart.DisablePreviewAndTools()
		{
			var previewedSettingsControl = m_content as IPreviewSettingsControl;
			if (previewedSettingsControl != null)
			{
				previewedSettingsControl.PreviewState = PreviewStates.Inactive;
			}

			var toolsSettingsControl = m_content as IToolsViewModel;
			if (toolsSettingsControl != null && toolsSettingsControl.IsToolActive)
			{
				toolsSettingsControl.DeactivateTools();
			}
		}

		/// <summary>
		/// Forwards to the content only when it implements ISettingsControl; other content ignores
		/// the call.
		/// </summary>
		void IOperationViewPart.InitializeOperation()
		{
			ISettingsControl settingsControl = m_content as ISettingsControl;
			if (settingsControl != null)
			{
				settingsControl.InitializeOperation();
			}
		}

		/// <summary>
		/// Passes a new viewer context on, the same way the constructor passes the initial one.
		/// </summary>
		void IOperationViewPart.SetViewerContext(calnera.browser.ViewerContext experimentViewerContext)
		{
			ContextAwareSettingsControl settingsControl = m_content as ContextAwareSettingsControl;
			if (settingsControl != null)
			{
				settingsControl.SetViewerContext(experimentViewerContext);
			}
		}

		#endregion

		/// <summary>
		/// Routes the status update through BrowserUI.RunUI before OperationActions touches the
		/// header controls.
		/// </summary>
		private void handleStatusChanged(object sender, EventArgs e)
		{
			BrowserUI.RunUI(() => m_actions.OnStatusChanged());
		}
		/// <summary>
		/// Finished or cancelled operations cannot be dragged. Otherwise the part itself goes into
		/// a DataObject under the IOperationViewPart type key, so a drop target can fetch it by
		/// that type, and the drag offers only Move.
		/// </summary>
		private void handleDoDrag(object sender, DoDragEventArgs args)
		{
			OperationState state = m_operationAdapter.State;
			if (state == OperationState.Cancelled || state == OperationState.Finished)
			{
				return;
			}

			DataObject data = new DataObject();
			data.SetData(typeof(IOperationViewPart), this);

			DoDragDrop(data, DragDropEffects.Move);
		}

		#region Events

		/// <summary>
		/// Syncs the button's toggle image and tooltip with Expanded. Visibility is refreshed as
		/// well, so the button follows changes to CanBeExpanded.
		/// </summary>
		private void OnExpandedChanged(object sender, EventArgs e)
		{
			if (m_moreSettingsButton != null)
			{
				var expandableSettingsControl = m_content as ExpandableSettingsControl;
				if (expandableSettingsControl != null)
				{
					m_moreSettingsButton.ToggleState = (expandableSettingsControl.Expanded) ? ToggleButtonState.Toggled : ToggleButtonState.Normal;
					m_toolTip.SetToolTip(m_moreSettingsButton, (expandableSettingsControl.Expanded) ? "Fewer settings" : "More settings");
					if (m_moreSettingsButton.Visible != expandableSettingsControl.CanBeExpanded)
					{
						m_moreSettingsButton.Visible = expandableSettingsControl.CanBeExpanded;
					}
				}
			}
		}

		/// <summary>
		/// A click collapses expanded content. It expands collapsed content only if CanBeExpanded
		/// allows it, so a click may change nothing. Button state then follows through
		/// OnExpandedChanged.
		/// </summary>
		private void OnMoreSettingsButton_Click(object sender, EventArgs e)
		{
			var expandableSettingsControl = m_content as ExpandableSettingsControl;
			if (expandableSettingsControl != null)
			{
				if (expandableSettingsControl.Expanded)
				{
					expandableSettingsControl.Expanded = false;
				}
				else if (expandableSettingsControl.CanBeExpanded)
				{
					expandableSettingsControl.Expanded = true;
				}
			}
		}

		#endregion

		/// <summary>
		/// Stacks the children top-down: header, then preview, content, more-settings button and
		/// output settings, the last anchored at the bottom. The 12-pixel top and bottom padding is
		/// used once, by whichever child takes that side first. Example: display 300x200, header
		/// height 30, preview height 40, nothing else. headerRect is (0,0,300,30) and mainRect is
		/// (0,30,300,168). The preview goes to (0,42,300,40), mainRect becomes (0,82,300,116), and
		/// the content gets (0,82,300,104).
		/// </summary>
		internal bool InternalPerformLayout(LayoutEventArgs layoutEventArgs)
		{
			var border = (m_collapsed) ? m_collapsedBorder : m_expandedBorder;

			var displayRect = DisplayRectangle;

			// The bottom border shrinks the main area; with the end-of-pipeline case the border is
			// 0.
			var headerRect = new Rectangle(border.Left, border.Top, displayRect.Width - border.Horizontal, m_header.Height);
			var mainRect = new Rectangle(border.Left, headerRect.Bottom, headerRect.Width, displayRect.Height - headerRect.Height - border.Bottom);

			Padding contentPadding = m_defaultContentPadding;
			m_header.Bounds = headerRect;
			if (!m_collapsed)
			{
				if (m_previewControl != null && m_previewControl.Visible)
				{
					var previewRect = new Rectangle(mainRect.Left + contentPadding.Left, mainRect.Top + contentPadding.Top, mainRect.Width - contentPadding.Horizontal, m_previewControl.Height);
					m_previewControl.Bounds = previewRect;
					mainRect.Y += previewRect.Height + contentPadding.Top;
					mainRect.Height -= previewRect.Height + contentPadding.Top;
					contentPadding.Top = 0;
				}
				if (m_outputSettings != null && m_outputSettings.Visible)
				{
					int height = m_outputSettings.PreferredSize.Height;

					var outputSettingsRect = new Rectangle(mainRect.Left + contentPadding.Left, mainRect.Bottom - height - contentPadding.Bottom, mainRect.Width - contentPadding.Horizontal, height);
					m_outputSettings.Bounds = outputSettingsRect;
					mainRect.Height -= outputSettingsRect.Height + contentPadding.Bottom;
					contentPadding.Bottom = 0;
				}
				if (m_moreSettingsButton != null && m_moreSettingsButton.Visible)
				{
					// Right-aligned inside the button's right margin and sitting on its bottom
					// margin. For a 24x15 button with margin right 10 and bottom 3 on a 300-wide
					// area, x is 266.
					var moreSettingsRect = new Rectangle(mainRect.Right - m_moreSettingsButton.Width - m_moreSettingsButton.Margin.Right - contentPadding.Right, mainRect.Bottom - m_moreSettingsButton.Height - m_moreSettingsButton.Margin.Bottom, m_moreSettingsButton.Width, m_moreSettingsButton.Height);
					m_moreSettingsButton.Bounds = moreSettingsRect;
					mainRect.Height -= m_moreSettingsButton.Height + m_moreSettingsButton.Margin.Vertical;
					contentPadding.Bottom = 0;
				}
				if (m_content != null)
				{
					m_content.Bounds = new Rectangle(mainRect.Left + contentPadding.Left, mainRect.Top + contentPadding.Top, mainRect.Width - contentPadding.Horizontal, mainRect.Height - contentPadding.Vertical);
				}
			}
			else if (m_content != null && m_content.Visible)
			{
				// When collapsed, the content keeps its Visible flag but gets a zero-size
				// rectangle.
				m_content.Bounds = Rectangle.Empty;
			}
			return true;
		}

		/// <summary>
		/// The panel is laid out by this shared engine instead of the Panel default.
		/// </summary>
		public override LayoutEngine LayoutEngine
		{
			get
			{
				return OperationViewPartLayoutEngine.Instance;
			}
		}
		
		/// <summary>
		/// A click on the panel body shows the voxel output only for a Cancelled operation, whereas
		/// the header also reacts to Finished.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (m_operationAdapter.State == OperationState.Cancelled)
			{
				m_actions.PerformShowVoxelOutputClick();
			}
		}

		/// <summary>
		/// Reuses headerSize as a running total: width is the maximum of the children's widths and
		/// height is their sum, with the border added last. Example: expanded, content not AutoSize
		/// with m_contentSize 200x80, header 100x30, no other children. The content adds 200x104
		/// (80 plus 12 and 12 of padding), giving 200x134, then 200x136 with the 2-pixel border.
		/// When collapsed, the result is just header plus border, for example 100x32.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize)
		{
			var headerSize = m_header.Size;
			proposedSize.Height -= headerSize.Height;

			Padding border = (m_collapsed) ? m_collapsedBorder : m_expandedBorder;
			proposedSize.Height -= border.Vertical;
			proposedSize.Width -= border.Horizontal;
			if (!m_collapsed)
			{
				Padding contentPadding = m_defaultContentPadding;
				if (m_previewControl != null && m_previewControl.Visible)
				{
					// proposedSize has already been reduced by the header and border, so each
					// child is asked with the space that remains.
					var prevSize = m_previewControl.GetPreferredSize(proposedSize);
					prevSize.Width += contentPadding.Horizontal;
					headerSize = new Size(Math.Max(headerSize.Width, prevSize.Width), headerSize.Height + prevSize.Height);
					proposedSize.Height -= prevSize.Height;
				}
				if (m_outputSettings != null && m_outputSettings.Visible)
				{
					var settingsSize = m_outputSettings.GetPreferredSize(proposedSize);
					settingsSize.Width += contentPadding.Horizontal;
					headerSize = new Size(Math.Max(headerSize.Width, settingsSize.Width), headerSize.Height + settingsSize.Height + contentPadding.Bottom);
					proposedSize.Height -= settingsSize.Height - contentPadding.Bottom;
					contentPadding.Bottom = 0;
				}
				if (m_moreSettingsButton != null && m_moreSettingsButton.Visible)
				{
					contentPadding.Bottom = 0;
					headerSize.Height = headerSize.Height + m_moreSettingsButton.Height + m_moreSettingsButton.Margin.Vertical;
				}
				if (m_content != null)
				{
					var mainSize = new Size(0, 0);

					if (m_content.AutoSize)
					{
						Size contentSize = new Size(proposedSize.Width - contentPadding.Horizontal, proposedSize.Height - contentPadding.Vertical);
						mainSize = m_content.GetPreferredSize(contentSize);
					}
					else
					{
						mainSize = m_contentSize;
					}
					mainSize.Width = mainSize.Width + contentPadding.Horizontal;
					mainSize.Height = mainSize.Height + contentPadding.Vertical;

					headerSize = new Size(Math.Max(headerSize.Width, mainSize.Width), headerSize.Height + mainSize.Height);
				}
			}

			headerSize.Width += border.Horizontal;
			headerSize.Height += border.Vertical;

			return headerSize;
		}
		/// <summary>
		/// Static and copied into a local in each layout method, so zeroing a side there never
		/// changes this default.
		/// </summary>
		private static readonly Padding m_defaultContentPadding = new Padding(0, 12, 0, 12);
		
		#region Fields

		/// <summary>
		/// Shared by the settings content and the more-settings button; disposed in
		/// DisposeSettingsControl.
		/// </summary>
		private System.Windows.Forms.ToolTip m_toolTip = new ToolTip();

		/// <summary>
		/// Both borders hold the same value; m_collapsed picks one, and the end-of-pipeline case
		/// zeroes both.
		/// </summary>
		private readonly Padding m_expandedBorder = new Padding(0, 0, 0, 2);
		private readonly Padding m_collapsedBorder = new Padding(0, 0, 0, 2);

		private OperationAdapter m_operationAdapter;
		private IExperimentAdapter m_experimentAdapter;

		private OperationActions m_actions;

		/// <summary>
		/// The initial content size, used only when the content is not AutoSize.
		/// </summary>
		private System.Drawing.Size m_contentSize;
		private System.Drawing.Color m_borderColor;

		private bool m_showVoxelOutput;
		private bool m_collapsed;

		private ToolStrip m_header;
		private Control m_content;
		private PreviewSettings m_previewControl;
		private OutputSettingsControl m_outputSettings;
		private ImageToggleButton m_moreSettingsButton;

		private DragSourceAdapter m_dragSourceAdapter;

		#endregion
	}

	/// <summary>
	/// The header strip of an operation panel: no grip, gray background, custom renderer and no
	/// overflow menu, so items never move into a drop-down.
	/// </summary>
	[DesignerCategory("Generic")]
	internal class OperationViewPartToolStrip: BrowserToolStrip
	{
		public const int Spacing = 4;

		public OperationViewPartToolStrip()
		{
			GripStyle = ToolStripGripStyle.Hidden;
			BackColor = Color.FromArgb(0xff, 0xd9, 0xd9, 0xd9);
			Renderer = OperationViewPartToolStripRenderer.Instance;
			CanOverflow = false;
		}

		/// <summary>
		/// The 30-pixel default height is what InternalPerformLayout reads through m_header.Height
		/// unless the strip is resized.
		/// </summary>
		protected override Size DefaultSize
		{
			get
			{
				return new Size(100, 30);
			}
		}
	}

	/// <summary>
	/// Its image and tooltip show the action a click would perform: collapse while expanded, expand
	/// while collapsed. Clicking does not change IsCollapsed; the owner sets it.
	/// </summary>
	internal class CollapseExpandButton : ToolStripButton
	{
		#region Constructors
		public CollapseExpandButton()
		{
			m_isCollapsed = false;
			m_collapseImage = calnera.analysisui.Resources.OperationPartResources.collapse_16;
			m_expandImage = calnera.analysisui.Resources.OperationPartResources.expand_16;

			Image = m_isCollapsed ? m_expandImage : m_collapseImage;
			ToolTipText = (m_isCollapsed) ? "Expand operation" : "Collapse operation";
			Name = "CollapseExpandButton";
		}
		#endregion
		#region Properties
		/// <summary>
		/// Updates image and tooltip together, and only when the value changes.
		/// </summary>
		public bool IsCollapsed
		{
			get { return m_isCollapsed; }
			set
			{
				if (m_isCollapsed != value)
				{
					m_isCollapsed = value;
					Image = m_isCollapsed ? m_expandImage : m_collapseImage;
					ToolTipText = ((m_isCollapsed) ? "Expand operation" : "Collapse operation");
				}
			}
		}
		#endregion
		/// <summary>
		/// Presents the button to accessibility clients as a leaf, reported as Checked while
		/// expanded, whose default action clicks the button.
		/// </summary>
		public class CollapseExpandButtonAccessibleObject : ToolStripItem.ToolStripItemAccessibleObject
		{
			public CollapseExpandButtonAccessibleObject(ToolStripItem ownerControl) : base(ownerControl)
			{
				// CreateAccessibilityInstance passes the button itself, so this cast yields the
				// owning CollapseExpandButton.
				Owner = ownerControl as CollapseExpandButton;
			}

			public CollapseExpandButton Owner { get; }

			public override int GetChildCount()
			{
				return 0;
			}

			public override AccessibleObject GetChild(int index)
			{
				return null;
			}

			public override AccessibleStates State
			{
				get
				{
					if (Owner.IsCollapsed)
						return (AccessibleStates.Default);
					else
						return (AccessibleStates.Checked);
				}
			}

			public override void DoDefaultAction()
			{
				Owner.PerformClick();
			}
		}
		#region Overrides

		protected override AccessibleObject CreateAccessibilityInstance()
		{
			return (new CollapseExpandButtonAccessibleObject(this));
		}
		#endregion

		#region Fields

		private bool m_isCollapsed;
		private System.Drawing.Image m_collapseImage;
		private System.Drawing.Image m_expandImage;

		#endregion
	}

	/// <summary>
	/// A button whose preferred size is fixed at 22x22 whatever the constraint, keeping header
	/// buttons uniform.
	/// </summary>
	[DesignerCategory("Generic")]
	internal class SimpleToolStripButton : ToolStripButton
	{
		public SimpleToolStripButton()
			: base()
		{
		}
		
		public SimpleToolStripButton(Image image)
			: base(image)
		{
		}
		
		public override Size GetPreferredSize(Size constrainingSize)
		{
			return new Size(22, 22);
		}
	}

	internal class CloseToolStripButton: SimpleToolStripButton
	{
		public CloseToolStripButton() { }
	}

	/// <summary>
	/// Shows the object color mode: a fixed image for original or generated colors, or, for CUSTOM,
	/// a painted swatch of m_segmentColor.
	/// </summary>
	[DesignerCategory("Generic")]
	internal class ObjectColorToolStripButton : SimpleToolStripButton
	{
		public ObjectColorToolStripButton()
		{
			ApplyColorMode(ColorMode.ORIGINAL);
			ToolTipText = "Configure Outputs";
		}

		/// <summary>
		/// The swatch is drawn over the base painting. DrawRectangle at (4,4) with size 13 outlines
		/// pixels 4 through 17, inside the 22x22 button.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (m_colorMode == ColorMode.CUSTOM)
			{
				using (SolidBrush brush = new SolidBrush(m_segmentColor))
				{
					e.Graphics.FillRectangle(brush, 4, 4, 13, 13);
				}
				using (Pen pen = new Pen(Color.FromArgb(0x42, 0x42, 0x42)))
				{
					e.Graphics.DrawRectangle(pen, 4, 4, 13, 13);
				}
			}
		}

		public ColorMode ObjectColorMode
		{
			get
			{
				return m_colorMode;
			}
			// The equality check would skip a first assignment equal to the enum default, which is
			// why the constructor calls ApplyColorMode directly.
			set
			{
				if (m_colorMode != value)
				{
					ApplyColorMode(value);
				}
			}
		}

		public Color ObjectColor
		{
			get
			{
				return m_segmentColor;
			}
			set
			{
				// Repaints only on a real change; the new color is visible only in CUSTOM mode.
				if(m_segmentColor != value)
				{
					m_segmentColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// RANDOM, MULTICLASS and BYCOMPONENT share one image. CUSTOM clears the image so only the
		/// OnPaint swatch shows. An unknown value keeps the previous image but still stores the
		/// mode.
		/// </summary>
		private void ApplyColorMode(ColorMode value)
		{
			m_colorMode = value;
			switch (ObjectColorMode)
			{
				case ColorMode.ORIGINAL:
					Image = m_originalColor;
					break;
				case ColorMode.RANDOM:
				case ColorMode.MULTICLASS:
				case ColorMode.BYCOMPONENT:
					Image = m_randomColor;
					break;
				case ColorMode.CUSTOM:
					Image = null;
					break;
				default:
					break;
			}
		}

		private Color m_segmentColor = Color.Transparent;
		private ColorMode m_colorMode;
		private Image m_randomColor = Properties.Resources.RandomColor;
		private Image m_originalColor = Properties.Resources.originalcolor_16;
	}

	/// <summary>
	/// The menu-item form of the color indicator; it adds a tooltip per mode and shows the custom
	/// color through a bitmap redrawn in place.
	/// </summary>
	internal class ObjectColorToolStripMenuItem : ToolStripMenuItem
	{
		public ObjectColorToolStripMenuItem()
		{
			// ImageScaling None keeps the 14x14 custom bitmap and the resource images at their own
			// size.
			this.ImageScaling = ToolStripItemImageScaling.None;
			ApplyColorMode(ColorMode.ORIGINAL);
		}

		public ColorMode ObjectColorMode
		{
			get
			{
				return m_colorMode;
			}
			set
			{
				if (m_colorMode != value)
				{
					ApplyColorMode(value);
				}
			}
		}

		public Color ObjectColor
		{
			get
			{
				return m_objectColor;
			}
			set
			{
				// Redraws the bitmap before invalidating, so the next paint shows the new color.
				if (m_objectColor != value)
				{
					m_objectColor = value;
					UpdateCustomColor();
					Invalidate();
				}
			}
		}

		/// <summary>
		/// Updates other properties when the ObjectColorMode is changed
		/// </summary>
		private void ApplyColorMode(ColorMode value)
		{
			m_colorMode = value;
			switch (m_colorMode)
			{
				case ColorMode.ORIGINAL:
					Image = m_originalColor;
					ToolTipText = "Keep original object color";
					break;
				case ColorMode.RANDOM:
					Image = m_randomColor;
					ToolTipText = "Multiple object colors";
					break;
				case ColorMode.MULTICLASS:
					Image = m_randomColor;
					ToolTipText = "Multiple class colors";
					break;
				case ColorMode.CUSTOM:
					Image = m_customColor;
					ToolTipText = "Use custom object color";
					break;
				case ColorMode.BYCOMPONENT:
					Image = m_randomColor;
					ToolTipText = "Multiple component colors";
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Paints into the same bitmap instance, so the Image already assigned in CUSTOM mode
		/// changes without being reassigned. The fill covers 13x13 from (0,0) and the outline
		/// reaches pixel 13, which is why the bitmap is 14x14.
		/// </summary>
		private void UpdateCustomColor()
		{
			using (Graphics graphics = Graphics.FromImage(m_customColor))
			{
				using (SolidBrush brush = new SolidBrush(m_objectColor))
				{
					graphics.FillRectangle(brush, 0, 0, 13, 13);
				}
				using (Pen pen = new Pen(Color.FromArgb(0x42, 0x42, 0x42)))
				{
					graphics.DrawRectangle(pen, 0, 0, 13, 13);
				}
			}
		}

		private Color m_objectColor = Color.Transparent;
		private ColorMode m_colorMode;
		/// <summary>
		/// One bitmap per item, drawn into by UpdateCustomColor; it stays blank until ObjectColor
		/// first changes.
		/// </summary>
		private Image m_customColor = new Bitmap(14, 14);
		private Image m_randomColor = Properties.Resources.RandomColor;
		private Image m_originalColor = Properties.Resources.originalcolor_16;
	}

	/// <summary>
	/// Shows the normal image while unchecked and the checked image while checked.
	/// </summary>
	internal class CheckedToolStripButton : ToolStripButton
	{
		public CheckedToolStripButton(Image normalImage, Image checkedImage)
		{
			m_normalImage = normalImage;
			m_checkedImage = checkedImage;
			Image = m_normalImage;
		}

		protected override void OnCheckedChanged(EventArgs e)
		{
			Image = (Checked) ? m_checkedImage : m_normalImage;
		}

		private Image m_normalImage;
		private Image m_checkedImage;
	}

	/// <summary>
	/// A color swatch filled with its BackColor. It starts 10 pixels wide with AutoSize off, and
	/// its preferred size is fixed at 22x10.
	/// </summary>
	[DesignerCategory("Generic")]
	internal class ColorToolStripItem : ToolStripLabel
	{
		public ColorToolStripItem()
		{
			AutoSize = false;
			Width = 10;
		}

		public override Size GetPreferredSize(Size constrainingSize)
		{
			return new Size(22, 10);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Fills only the clip rectangle, which is the area being repainted.
			using(SolidBrush brush = new SolidBrush(this.BackColor))
			{
				e.Graphics.FillRectangle(brush, e.ClipRectangle);
			}
		}
	}

	/// <summary>
	/// Draws a vertical line in the middle of the separator
	/// </summary>
	[DesignerCategory("Generic")]
	internal class OperationViewPartToolStripSeparator : ToolStripSeparator
	{
		#region Painting

		protected override void OnPaint(PaintEventArgs e)
		{
			var professionalRenderer = Owner.Renderer as ToolStripProfessionalRenderer;
			var separatorColor = professionalRenderer.ColorTable.SeparatorDark;

			var rect = Bounds;
			rect.Y += 3;
			rect.Height = Math.Max(0, rect.Height - 2 * 3);

			var verticalCenter = rect.Width / 2;

			using (var separatorLinePen = new Pen(separatorColor))
			{
				e.Graphics.DrawLine(separatorLinePen, verticalCenter, rect.Top, verticalCenter, rect.Bottom - 1);
			}
		}

		#endregion
	}

	/// <summary>
	/// Adds no overrides, so every color is the ProfessionalColorTable default.
	/// </summary>
	internal class OperationViewPartColorTable : ProfessionalColorTable
	{
	}
}
