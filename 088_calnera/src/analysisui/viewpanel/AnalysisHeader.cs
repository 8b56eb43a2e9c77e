/*
 * Provides the header strip of an analysis panel: a title label that stretches to fill the row,
 * followed by home, new-pipeline, hamburger-menu and close buttons laid out in a one-row table.
 * The menu's contents are rebuilt every time it opens. With no current experiment it shows the
 * home items; otherwise it shows recent pipelines, then the experiment items, then import/export.
 * In both cases these are followed by items contributed through the "analysisPanel.contextMenu"
 * manager and then the general items. The current experiment is cached from the assigned adapter's
 * ExperimentChanged event, and most menu handlers act on that cached value. Several menu entries
 * work by triggering the home or close button, so the subscribers to HomeClick and CloseClick do
 * the actual closing.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisui.actions;
using calnera.analysisui.commands;
using calnera.analysisui.controls;
// using calnera.analysisui.controls.views; (no such namespace; nothing of it is used here)
using calnera.analysisui.documents;
using calnera.analysisui.jobs;
using calnera.analysisui.preferences;

using static calnera.BrowserUI;

using TeltaTec.Resources;

using Images = calnera.analysisui.Resources.OperationPartResources;
using CalneraImages = TeltaTec.Resources.Images;
using CalneraImages16 = TeltaTec.Resources.Images16;

using calnera.browser.menus;
using calnera.browser;
using calnera.browser.ui;
// using calnera.analysisui.toolstrips; (no such namespace; nothing of it is used here)


namespace calnera.analysisui.viewpanel
{
using Resources = calnera.analysisui.Resources.ResourceStrings;
	[System.ComponentModel.DesignerCategoryAttribute("Generic")]
	class AnalysisHeader : OperationViewPartToolStrip
	{
		private ToolStripLabel m_name;
		private ToolStripButton m_closeToolStripButton;
		private ToolStripDropDownButton m_menu;
		private ToolStripButton m_homeToolStripButton;
		private ToolStripButton m_newToolStripButton;

        private Experiment m_experiment;
        private IExperimentAdapter m_experimentAdapter;

		/// <summary>
		/// These arrays are built once in InitMenu and re-added to the drop-down each time it
		/// opens, so the same item instances, with their handlers and state such as the Upgrade
		/// item's Enabled flag, persist across openings.
		/// </summary>
		private ToolStripItem[] m_homeMenuItems;
		private ToolStripItem[] m_experimentMenuItems;
		private ToolStripItem[] m_importExportDropDownItems;
		private ToolStripItem[] m_generalMenuItems;

		/// <summary>
		/// Starts true to match the buttons, which are enabled when created; setting it to false
		/// disables home, new and menu, while close stays usable.
		/// </summary>
		private bool m_hasDocument = true;

		/// <summary>
		/// Name given to the upgrade menu item so OnDropDownOpening can look it up by key in the
		/// rebuilt drop-down collection.
		/// </summary>
		private const string Key_Upgrade = "Upgrade";

		public AnalysisHeader()
		{
			Name = "AnalysisPanel_Header";
			Padding = new System.Windows.Forms.Padding(1);
			Margin = new System.Windows.Forms.Padding(0, 0, 0, 0);
			BackColor = Color.FromArgb(197, 197, 197);

			var panelLeft = new System.Windows.Forms.Padding(2, 0, 0, 0);
			var noPanel = new System.Windows.Forms.Padding(0);

			m_name = new ToolStripLabel("Analysis")
			{
				Margin = panelLeft,
				Padding = noPanel,
				TextAlign = ContentAlignment.MiddleLeft
			};

			m_closeToolStripButton = new SimpleToolStripButton(CalneraImages.panel_close_icon_16)
			{
				Margin = noPanel,
				Padding = noPanel,
				ToolTipText = Resources.PipelineHeader_ExitTooltip,
				AccessibleName = "CloseBttn"
			};

			m_menu = new ToolStripDropDownButton(CalneraImages.panel_menu_icon_16)
			{
				Margin = noPanel,
				Padding = new System.Windows.Forms.Padding(1, 0, 1, 0),
				ShowDropDownArrow = false,
				ToolTipText = Resources.PipelineHeader_MenuTooltip,
				AccessibleName = "HamburgerMenu"
			};

			m_homeToolStripButton = new ToolStripButton(CalneraImages.home_icon_16)
			{
				Margin = noPanel,
				Padding = noPanel,
				AccessibleName = "Home",
				ToolTipText = Resources.PipelineHeader_HomeTooltip
			};

			m_newToolStripButton = new ToolStripButton(calnera.analysisui.Properties.Resources.add_16)
			{
				Text = calnera.analysisui.Resources.ResourceStrings.PipelineHeader_NewPipeline,
				Margin = noPanel,
				Padding = noPanel,
				AccessibleName = "New Pipeline"
			};
			// The same handler backs the "new pipeline" entries in the menu, so button and menu
			// behave identically.
			m_newToolStripButton.Click += OnNewPipelineClick;

			// The home button starts hidden and the new button visible, which suits the state
			// where no pipeline is open.
			InitMenu();
			ShowHome = false;
			ShowNew = true;

			Items.AddRange(new ToolStripItem[]
			{
				m_name,
				m_homeToolStripButton,
				m_newToolStripButton,
				m_menu,
				m_closeToolStripButton
			});

			// A table layout lets column 0 (the title label) take 100% of the width, pushing the
			// other items to the right edge at their auto size; with five items this gives one
			// percent column and four auto-size columns.
			SuspendLayout();
			LayoutStyle = ToolStripLayoutStyle.Table;

			var table = LayoutSettings as System.Windows.Forms.TableLayoutSettings;
			// With the Table layout style set just above, LayoutSettings is a TableLayoutSettings,
			// so the cast yields a value here.
			table!.RowCount = 1;
			table.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize, 1F));
			table.ColumnCount = Items.Count;

			for (int i = 0; i < Items.Count; i++)
			{
				ToolStripItem item = Items[i];
				if (i == 0)
				{
					item.Dock = DockStyle.Fill;
					item.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
					table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
				}
				else
				{
					item.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
					item.Dock = DockStyle.None;
					item.ImageAlign = ContentAlignment.MiddleCenter;
					item.TextAlign = ContentAlignment.MiddleCenter;
					table.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.AutoSize, 1));
				}
			}

			ResumeLayout(true);
		}

		#region Public Properties

		public bool HasDocument
		{
			get
			{
				return m_hasDocument;
			}
			set
			{
				// Only an actual change touches the buttons, so repeated assignments of the same
				// value do nothing.
				if (m_hasDocument != value)
				{
					m_hasDocument = value;
					m_homeToolStripButton.Enabled = value;
					m_newToolStripButton.Enabled = value;
					m_menu.Enabled = value;
				}
			}
		}

		public IExperimentAdapter ExperimentAdapter {
			get {
				return m_experimentAdapter; 
			}
			// Moves the ExperimentChanged subscription from the old adapter to the new one, then
			// refreshes the cached experiment at once; assigning null therefore clears
			// m_experiment too.
			set {
				if (m_experimentAdapter != null) {
					m_experimentAdapter.ExperimentChanged -= OnExperimentChanged; 
				}
				m_experimentAdapter = value;
				if (m_experimentAdapter != null) {
					m_experimentAdapter.ExperimentChanged += OnExperimentChanged; 
				}
				OnExperimentChanged(null, EventArgs.Empty);
			}
		}

        protected override System.Drawing.Size DefaultSize => new System.Drawing.Size(100, 24);

		public ToolStripDropDownButton MenuButton
		{
			get
			{
				return m_menu;
			}
		}
		#endregion

		#region Events

		/// <summary>
		/// Handlers are attached directly to the close button, so the button is the sender; the
		/// Exit menu item reaches these handlers through PerformClick.
		/// </summary>
		public event EventHandler CloseClick
		{
			add {m_closeToolStripButton.Click += value;}
			remove {m_closeToolStripButton.Click -= value;}
		}

		/// <summary>
		/// The Home menu item and the delete flow also go through this button, and the delete flow
		/// checks m_experiment afterwards to see whether the experiment was actually closed.
		/// </summary>
		public event EventHandler HomeClick
		{
			add {m_homeToolStripButton.Click += value;}
			remove {m_homeToolStripButton.Click -= value;}
		}

		public bool ShowHome {
			get{ return m_homeToolStripButton.Visible; }
			set { m_homeToolStripButton.Visible = value; }
		}

		public bool ShowNew {
			get{ return m_newToolStripButton.Visible; }
			set { m_newToolStripButton.Visible = value; }
		}
		#endregion

		/// <summary>
		/// m_experiment is null when there is no adapter or the adapter has no experiment, and that
		/// null decides which menu layout OnDropDownOpening builds.
		/// </summary>
		private void OnExperimentChanged(object sender, EventArgs e)
        {
            m_experiment = m_experimentAdapter?.Experiment;
        }

		private void InitMenu()
		{
			// The Import entry here is a separate instance from the one in the import/export
			// array, because a ToolStripItem belongs to only one owner collection at a time.
			m_homeMenuItems = new ToolStripItem[]
			{
				new ToolStripMenuItem(
					Resources.PipelineHeader_NewPipeline,
					calnera.analysisui.Properties.Resources.add_16,
					OnNewPipelineClick),
				new ToolStripSeparator(),
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_Import, CalneraImages16.FileImport, OnImportClick)
			};

			m_experimentMenuItems = new ToolStripItem[]
			{
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_Home, CalneraImages.home_icon_16, OnClosePipelineClick),
				new ToolStripSeparator(),
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_NewPipeline, calnera.analysisui.Properties.Resources.add_16, OnNewPipelineClick),
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_Duplicate, null, OnDuplicateClick),
				new ToolStripSeparator(),
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_EditNameDescription, null, OnRenameClick),
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_Compatibility, null, OnCompatibilityClick) { Visible = AnalysisUIPreferences.ShowCompatibilityBehavior },
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_UpgradePipeline, null, OnUpgradePipelineClick) { Name = Key_Upgrade },
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_Delete, CalneraImages.delete_icon_16, OnDeletePipelineClick)
			};

			m_importExportDropDownItems = new ToolStripItem[]
			{
				new ToolStripSeparator(),
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_Import, CalneraImages16.FileImport, OnImportClick),
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_Export, CalneraImages16.FileExport, OnExportClick),
			};

			m_generalMenuItems = new ToolStripItem[]
			{
				new ToolStripSeparator(),
				new ToolStripMenuItem(
					Resources.PipelineHeaderMenu_Preferences,
					CalneraImages16.Preferences,
					OnSettingsClick)
				{
					ToolTipText = Resources.PipelineHeaderMenu_PreferenceTooltip
				},
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_Help, CalneraImages16.Help, OnHelpClick)
				{
					ToolTipText = Resources.PipelineHeaderMenu_HelpTooltip
				},
				new ToolStripMenuItem(Resources.PipelineHeaderMenu_Exit, Images.remove_16, OnCloseAnalysisClick)
			};

			// These initial contents are replaced by OnDropDownOpening, which clears and rebuilds
			// the list before each display.
			m_menu.DropDownItems.AddRange(m_experimentMenuItems);
			m_menu.DropDownItems.AddRange(m_importExportDropDownItems);
			m_menu.DropDownItems.AddRange(m_generalMenuItems);
			m_menu.DropDownOpening += OnDropDownOpening;
		}

		DocumentPipelines GetDocumentPipelines()
		{
			// Requires a non-null adapter, since it reads the adapter's MainDocument.
			return DocumentPipelines.GetInstance(m_experimentAdapter.MainDocument);
		}

		private void OnCloseAnalysisClick(object sender, EventArgs e)
		{
			// Routing Exit through the close button makes the CloseClick subscribers run.
			m_closeToolStripButton.PerformClick();
		}

		private void OnDeletePipelineClick(object sender, EventArgs e)
		{
			if (m_experiment == null)
				return;

			// The pipeline list and descriptor are captured before the home click, because that
			// click can clear m_experiment.
			var documentPipelines = DocumentPipelines.GetInstance(m_experiment.SourceDocument);
			var last = m_experiment.PipelineDescriptor;
			if (PipelineActions.UserConfirmationDeletePipeline(last))
			{
				// The pipeline is closed first, and it is deleted only if m_experiment is null
				// afterwards; if closing did not happen, nothing is deleted.
				m_homeToolStripButton.PerformClick();
				if (m_experiment == null)
				{
                    // remaining active experiment was deleted?
                    if (documentPipelines != null)
                    {
                        // The pipeline is looked up again by name in the document's list, and the
                        // first match is deleted; with no match, nothing is deleted.
                        last = documentPipelines.Pipelines.FirstOrDefault(x => x.Name == last.Name);
                        if (last != null)
                            PipelineActions.DeletePipeline(last, m_experimentAdapter.MainDocument);
                    }
				}
			}
		}

		private void OnDuplicateClick(object sender, EventArgs e)
		{
			if (m_experiment == null)
				return;

			PipelineActions.DuplicatePipeline(m_experimentAdapter, m_experiment.PipelineDescriptor);
		}

		private void OnExportClick(object sender, EventArgs e)
		{
			if (m_experiment == null)
				return;

			//Save the pipeline first before first exporting it, so that current state of the pipeline is included.
			m_experiment.SavePipeline();
			// Export works on the experiment's source document, descriptor and pipeline after the
			// save above.
			PipelineActions.Export(null, m_experiment.SourceDocument, m_experiment.PipelineDescriptor, m_experiment.Pipeline, false);
		}

		private void OnHelpClick(object sender, EventArgs e)
		{
            // Holding Shift while choosing Help with an open experiment shows a debug listing in a
            // message box instead of help. For an item "A" with input "In" and output "Out" it
            // prints "A, State:…", then "\tInput 'In'" followed by one double-tabbed line per
            // channel or object tag, then "\tOutput 'Out'" with its complete and cropped bounds
            // and extent entries.
            if (m_experiment != null && Control.ModifierKeys == Keys.Shift)
			{
                StringBuilder msg = new StringBuilder();
                foreach (var op in m_experiment.Pipeline.Items)
				{
                    msg.AppendLine($"{op.Name}, State:{op.State}");
					foreach (var inPort in op.Operation.InputPorts)
					{
						msg.AppendLine($"\tInput '{inPort.Name}'");
						addInputPortInfo(msg, inPort);
					}
					foreach (var outPort in op.Operation.OutputPorts)
					{
						msg.AppendLine($"\tOutput '{outPort.Name}'");
						addOutputPortInfo(msg, outPort);
					}
				}
				// Both local helpers tolerate a null port or null collections and then simply
				// print nothing more for that port.
				void addInputPortInfo(StringBuilder _sb, InputPort _port)
				{
					if (_port?.Channels != null)
						foreach (var chan in _port.Channels)
							_sb.AppendLine($"\t\t{InputId.SaveAsString(chan)}");
					if (_port?.ObjectTags != null)
						foreach (var oTag in _port.ObjectTags)
							_sb.AppendLine($"\t\t{InputId.SaveAsString(oTag)}");
				}
				void addOutputPortInfo(StringBuilder _sb, OutputPort _port)
				{
					var extent = _port?.Extent;
					if (extent != null)
					{
						_sb.AppendLine($"\t\tComplete: {extent.CompleteBounds}");
						_sb.AppendLine($"\t\tCropped: {extent.CroppedBounds}");
					}
					if (extent?.Channels != null)
						foreach (var chan in extent.Channels)
							_sb.AppendLine($"\t\t{chan.GetDebugInfo()}");
					if (extent?.ObjectTags != null)
						foreach (var oTag in extent.ObjectTags)
							_sb.AppendLine($"\t\t{oTag.GetDebugInfo()}");
				}
				MessageBox.Show(msg.ToString());
			}
			else
			{
				// Without Shift, or with no experiment, this raises the standard HelpRequested
				// event at the current mouse position.
				var args = new HelpEventArgs(Control.MousePosition);
				OnHelpRequested(args);
			}
		}

		private void OnClosePipelineClick(object sender, EventArgs e)
		{
			m_homeToolStripButton.PerformClick();
		}

		private void OnSettingsClick(object sender, EventArgs e)
		{
			BrowserUI.PreferencePageRegistry.ShowPreferencesDialog("Analysis");
		}

		private void OnImportClick(object sender, EventArgs e)
		{
			// A null result from the dialog ends the import without changes.
			var pipelineSelect = PipelineActions.ShowImportFileDialog(this, m_experimentAdapter.MainDocument);
			if (pipelineSelect == null)
				return;

			PipelineActions.ImportPipelineFile(m_experimentAdapter, pipelineSelect, null);
		}

		private void OnNewPipelineClick(object sender, EventArgs e)
        {
            // A new pipeline is created only after CloseExperiment returns true; a false result
            // leaves the current experiment as it is.
            if (!m_experimentAdapter.CloseExperiment())
                return;
            m_experimentAdapter.NewPipeline();
		}

		private void OnRenameClick(object sender, EventArgs e)
		{
			PipelineActions.RenamePipeline(m_experiment);
		}

		private void OnCompatibilityClick(object sender, EventArgs e)
		{
			PipelineActions.EditCompatibility(m_experiment);
		}

		private void OnUpgradePipelineClick(object sender, EventArgs e)
		{
			// An upgrade needs an experiment with both a source document and a source scope;
			// otherwise the click does nothing.
			if (m_experiment == null || m_experiment.SourceDocument == null || m_experiment.SourceScope == null)
				return;

			// Removes focus from whichever control is active in the container before the upgrade
			// runs.
			GetContainerControl().ActiveControl = null;
			PipelineUpgradeHelper.UpgradePipeline(m_experimentAdapter);
		}

		private void OnDropDownOpening(object sender, EventArgs e)
		{
			// add the menu items depending on state
			var menuItems = m_menu.DropDownItems;
			// Clearing removes the items from the drop-down only; the arrays keep them for
			// re-adding below.
			menuItems.Clear();
			
			// With no manager registered under this name, only the built-in items are shown.
			var manager = BrowserUI.Menus.GetMenuToolbarManager("analysisPanel.contextMenu");

			if (m_experiment == null)
			{
				menuItems.AddRange(m_homeMenuItems);

				// switch to home-context
				// add all menu items of menu toolbar analysisPanel.contextMenu
				if (manager != null)
				{
					var context = BrowserUI.ViewerManager.getActiveViewerContext();

					// A minimal context-menu toolbar wrapper gives the manager the active viewer
					// context when it adds its items.
					var toolbar = new MenuToolBar
					{
						ViewerContext = context
					};

					manager.FillMenubar(toolbar, menuItems);
				}

				menuItems.AddRange(m_generalMenuItems);
				return;
			}
			
			// Experiment layout order: recent pipelines, separator, experiment items,
			// import/export, manager items, general items.
			AddRecentPipelines(menuItems);
			menuItems.Add(new ToolStripSeparator());
			menuItems.AddRange(m_experimentMenuItems);
			menuItems.AddRange(m_importExportDropDownItems);

			// add all menu items of menu toolbar analysisPanel.contextMenu
			if (manager != null)
			{
				var context = BrowserUI.ViewerManager.getActiveViewerContext();

				var toolbar = new MenuToolBar
				{
					ViewerContext = context
				};

				manager.FillMenubar(toolbar, menuItems);
			}

			menuItems.AddRange(m_generalMenuItems);
			// The indexer finds the item by its Name in the current collection, so this must run
			// after the experiment items are added. Upgrade is enabled only when the pipeline has
			// deprecated operations.
			menuItems[Key_Upgrade].Enabled = PipelineUpgradeHelper.HasDeprecatedOperations(m_experiment.Pipeline);
		}

		private void AddRecentPipelines(ToolStripItemCollection items)
		{
			var all = GetDocumentPipelines().Pipelines;
			var current = m_experiment.PipelineDescriptor;
			bool isCurrentAList = false;
			// Takes the last five descriptors, newest-last order reversed; a list A..G yields G,
			// F, E, D, C. A list of two yields both.
			foreach (var descr in all.Reverse().Take(5))
			{
				// Uses reference identity, so only the exact current descriptor instance marks an
				// entry as current.
				isCurrentAList |= ReferenceEquals(descr, current);
				var item = new PipelineDescriptorMenuItem(m_experimentAdapter, descr, ReferenceEquals(descr, current));
				items.Add(item);
			}
			// If the current pipeline is not among those five, it is inserted at index 0, the top
			// of the freshly cleared menu, and marked as current.
			if (!isCurrentAList && current != null)
			{
				items.Insert(0, new PipelineDescriptorMenuItem(m_experimentAdapter, current, true));
			}
		}

		/// <summary>
		/// Only ViewerContext is assigned in this file; Window is always null, while Selection and
		/// IconSize keep their default values.
		/// </summary>
		private class MenuToolBar : IMenuToolBar
		{
			/// <summary>
			/// unique id of this toolbar, e.g. "browserMain"
			/// </summary>
			public string Id => "AnalysisPanelMenuWrapper";

			/// <summary>
			/// context of this toolbar, e.g. the active viewer context
			/// </summary>
			public ViewerContext ViewerContext { get; set; }

			/// <summary>
			/// parent window if floating window, may be null
			/// </summary>
			public IBrowserWindow Window
			{
				get { return null; }
			}

			/// <summary>
			/// selection in context of this tool bar, e.g. selected objects
			/// from active image window may be null
			/// </summary>
			public object Selection { get; set; }

			public MenuToolBarKind Kind => MenuToolBarKind.ContextMenu;

			public Size IconSize { get; set; }
		}
	}
}
