/*
 * Shows the removable custom feature descriptors held by the shared FeatureRegistry in a grouped
 * list, and lets the user create, remove, rename, view, import and export them. m_features is the
 * dialog's working list. Each action changes it, and usually the registry too, then calls
 * UpdateListView. UpdateListView rebuilds the list and reruns the selection handler so the toolbar
 * buttons match. Columns picked while creating a feature build up in AddedColumns. Their count is
 * shown in a label that EnableNewColumns shows or hides.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Extensions.Logging;

using calnera.browser.ui;
using calnera.objectstore.features;
using calnera.objectstoreui.data;
using calnera.objectstoreui.featureeditors;
using BrowserControls;
using ObjectStoreUI = calnera.objectstoreui;
using MessageBox = System.Windows.Forms.MessageBox;

using TeltaTec;

namespace calnera.objectstoreui.features
{
	internal class CustomizeFeaturesDialog : Form
	{
		/// <summary>
		/// The image list is filled with the "custom" and "stored" keys before the list view is
		/// first built, because CustomFeatureItem.ToListViewItem refers to items by those keys.
		/// </summary>
		public CustomizeFeaturesDialog()
		{
			InitializeComponent();

			m_imageList = new ImageList();
			m_imageList.ImageSize = new System.Drawing.Size(16, 16);
			m_imageList.ColorDepth = ColorDepth.Depth32Bit;
			m_imageList.Images.Add("custom", ObjectStoreUI.Resources.ComputedColumn_16x);
			m_imageList.Images.Add("stored", ObjectStoreUI.Resources.EditCommandColumn_16x);

			m_featuresListView.SmallImageList = m_imageList;
			m_featuresListView.LargeImageList = m_imageList;

			FeatureRegistry registry = FeatureRegistry.Instance;

			// The custom features are not in [FirstFeature - LastFeature] range, do NOT use FeatureType enum here!
			var features = GetRemovableFeatures()
				.Select(descr => { return new CustomFeatureItem() { Descriptor = descr, Factory = registry.GetFeatureDescriptorFactory(descr.FactoryID) }; })
				.ToList();
			// m_features is a separate list because the dialog adds and removes items itself
			// instead of re-querying the registry.
			m_features = new List<CustomFeatureItem>(features);

			UpdateListView();

			m_featuresListView_SelectedIndexChanged(m_featuresListView, EventArgs.Empty);

			m_createButton.Image = TeltaTec.Resources.Images16.FileNew; ;
			// add custom feature types to add button
			var onClick = new EventHandler(OnAddButton_Click);
			// Only factories that FeatureEditorSupport can create from are offered. They are
			// grouped by Category, the groups are sorted by key, and each group becomes a header
			// followed by its factories sorted by name. For example, factory A in category "X" and
			// factory B in category "W" give: W header, B, X header, A.
			var items = registry.Factories.Where(FeatureEditorSupport.CanCreate)
				.GroupBy(f => f.Category).OrderBy(group => group.Key).SelectMany(
									group => AddFeatureButton.CreateItems(group.Key, group, onClick))
				.ToArray();
			m_createButton.DropDownItems.AddRange(items);

			m_removeButton.Image = TeltaTec.Resources.Images.delete_icon_16;
			m_importButton.Image = TeltaTec.Resources.Images16.FileImport;
			m_exportButton.Image = TeltaTec.Resources.Images16.FileExport;
			UpdateAddedColumnsLabel();
		}

		/// <summary>
		/// F1 opens context help topic 5005; setting Handled stops the default help handling.
		/// </summary>
		protected override void OnHelpRequested(HelpEventArgs hevent)
		{
			ContextHelpProvider.ShowHelp(5005);
			hevent.Handled = true;
		}

		public ObjectReferenceSource ObjectSource { get; set; }

		public List<FeatureItem> AddedColumns => m_addedColumns;
		private List<FeatureItem> m_addedColumns = new List<FeatureItem>();

		/// <summary>
		/// The setter only changes whether the label is visible. UpdateAddedColumnsLabel keeps
		/// updating its text either way.
		/// </summary>
		public bool EnableNewColumns
		{
			get => m_enableNewColumns;
			set
			{
				m_enableNewColumns = value;
				m_addedColumnsLabel.Visible = m_enableNewColumns;
			}
		}
		private bool m_enableNewColumns = false;

		/// <summary>
		/// A menu item that carries its factory, so the one shared click handler can tell which
		/// template was chosen.
		/// </summary>
		class AddFeatureButton : ToolStripMenuItem
		{
			public AddFeatureButton(IFeatureDescriptorFactory<IFeature> factory, EventHandler onClick)
			{
				Factory = factory;
				Text = factory.Name;
				ToolTipText = factory.Description;
				Click += onClick;
			}
			/// <summary>
			/// Yields lazily: the category header comes first, then one button per factory in name
			/// order.
			/// </summary>
			public static IEnumerable<ToolStripMenuItem> CreateItems(string category, IEnumerable<IFeatureDescriptorFactory<IFeature>> factories, EventHandler onClick)
			{
				yield return new ToolStripMenuCategory(category);
				foreach(IFeatureDescriptorFactory<IFeature> factory in factories.OrderBy(f => f.Name))
				{
					yield return new AddFeatureButton(factory, onClick);
				}
			}
			public IFeatureDescriptorFactory<IFeature> Factory { get; private set; }
		}

		/// <summary>
		/// The factory's editor fills in request.Feature. If it leaves it null, nothing is added.
		/// Otherwise the new descriptor goes into both m_features and the registry. Any values
		/// picked in the editor are added to AddedColumns before the list is rebuilt.
		/// </summary>
		private void OnAddButton_Click(object sender, EventArgs e)
		{
			IFeatureDescriptorFactory<IFeature> factory = (sender as AddFeatureButton).Factory;
			if(factory == null)
				return;

			IFeatureEditor editor = FeatureEditorSupport.GetEditor(factory);
			if(editor == null)
				return;
			// If ObjectSource is unset, the request is built with a null factory through the
			// null-conditional.
			CreateFeatureRequest request = new CreateFeatureRequest(ObjectSource?.Factory)
											{
												Owner = this,
												Factory = factory
											};

			editor.CreateFeature(request);
			if(request.Feature != null)
			{
				CustomFeatureItem item = new CustomFeatureItem()
				{
					Descriptor = request.Feature,
					Factory = factory
				};
				m_features.Add(item);
				FeatureRegistry.Instance.AddCustomFeature(request.Feature);

				if (request.SelectedValues != null)
				{
					m_addedColumns.AddRange(request.SelectedValues);
					UpdateAddedColumnsLabel();
				}

				UpdateListView();
			}
		}

		/// <summary>
		/// Dependent descriptors in the registry are checked, leaving out those selected for
		/// removal. So a feature can be removed together with a feature that depends on it. For
		/// example, selecting A and B, where B depends on A, passes. If an unselected C depends on
		/// A, an error names A and C and nothing is removed.
		/// </summary>
		private void OnRemoveButton_Click(object sender, EventArgs e)
		{
			List<CustomFeatureItem> items = GetSelectedItems().ToList();
			if(items.Count == 0)
				return;

			var idsToRemove = items.Select(item => item.Descriptor.Id).ToList();
			var allOtherFeatures = FeatureRegistry.Instance.Features.OfType<IDependentFeatureDescriptor<IFeature>>()
						.Where(df => !idsToRemove.Contains(df.Id));
			var conflictTarget = allOtherFeatures.FirstOrDefault(cf => idsToRemove.Any(id => cf.DependsOn(id)));

			string message;
			if(conflictTarget != null)
			{
				// Only the first conflict found is reported: the first selected id that
				// conflictTarget depends on.
				var conflictSourceId = idsToRemove.FirstOrDefault(id => conflictTarget.DependsOn(id));
				var conflictSource = items.FirstOrDefault(x => x.Descriptor.Id == conflictSourceId);
				message = $"Unable to remove feature '{conflictSource.Descriptor.Name}' because feature '{conflictTarget.Name}' depends on it.";
				MessageBox.Show(this, message, "Remove Features", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// The confirmation text is singular for one item and plural otherwise.
			message = string.Format("Are you sure that you want to permanently remove the selected {0}?",
									items.Count == 1 ? "feature" : "features");
			DialogResult result = MessageBox.Show(this, message, "Remove Features",
												  MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if(result != DialogResult.Yes)
				return;

			// Added columns are dropped when their Feature is the same descriptor instance,
			// compared by reference and not by equality.
			foreach(CustomFeatureItem item in items)
			{
				m_features.Remove(item);
				FeatureRegistry.Instance.RemoveCustomFeature(item.Descriptor);
				m_addedColumns.RemoveAll(x => ReferenceEquals(x.Feature, item.Descriptor));
			}
			UpdateListView();
			UpdateAddedColumnsLabel();
		}

		/// <summary>
		/// Only the first selected item is viewed. Its factory is looked up again in the registry
		/// by FactoryID instead of using item.Factory.
		/// </summary>
		private void OnViewButton_Click(object sender, EventArgs e)
		{
			CustomFeatureItem item = GetSelectedItems().FirstOrDefault();
			if(item == null)
				return;

			ICustomFeatureDescriptor<IFeature> descriptor = item.Descriptor;
			FeatureRegistry registry = FeatureRegistry.Instance;
			IFeatureDescriptorFactory<IFeature> factory = registry.GetFeatureDescriptorFactory(descriptor.FactoryID);
			if(factory == null)
				return;

			IFeatureViewer viewer = FeatureEditorSupport.GetViewer(factory);
			if(viewer == null)
				return;

			viewer.ViewFeature(this, factory, descriptor);
		}

		/// <summary>
		/// Also called directly with any sender, which is unused. Remove needs at least one
		/// selected item. Rename and View need exactly one, and Export needs a non-empty list.
		/// </summary>
		private void m_featuresListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			ListView.SelectedIndexCollection sel = m_featuresListView.SelectedIndices;
			m_removeButton.Enabled = (sel.Count > 0);

			m_renameButton.Enabled = (sel.Count == 1);
			m_viewButton.Enabled = (sel.Count == 1);
			m_exportButton.Enabled = (m_featuresListView.Items.Count > 0);

			// updating the custom feature buttons on every selection change
			if(sel.Count == 1)
			{
				// With a single selection, the item's own CanRename and whether its factory has a
				// viewer override the count-based state set above.
				CustomFeatureItem item = GetSelectedItems().First();
				m_renameButton.Enabled = item.Descriptor.CanRename;
				m_viewButton.Enabled = FeatureEditorSupport.CanView(item.Factory);
			}
		}

		/// <summary>
		/// JsonException is caught before the general Exception, so a readable file that holds no
		/// custom features gets its own message. Both failures log, show a message and leave the
		/// list unchanged.
		/// </summary>
		private void OnImport_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.InitialDirectory = Browser.LocationService.GetLastKnownPath(calnera.browser.runtime.KnownPaths.Configuration);
			dialog.Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*";
			if(dialog.ShowDialog(this) == DialogResult.OK)
			{
				List<ICustomFeatureDescriptor<IFeature>> features;
				try
				{
					features = FeatureImportExport.ImportFile(dialog.FileName, null);
				}
				catch(Newtonsoft.Json.JsonException jsonEx)
				{
					string text = "The specified file did not contain custom features.";
					Log4NetCompatibility.Error(LogManager.GetLogger(typeof(CustomizeFeaturesDialog)), text, jsonEx);
					MessageBox.Show(text, "Custom Feature Import");
					return;
				}
				catch(System.Exception except)
				{
					string text = "The specified file could not be imported.";
					Log4NetCompatibility.Error(LogManager.GetLogger(typeof(CustomizeFeaturesDialog)), text, except);
					MessageBox.Show(text, "Custom Feature Import");
					return;
				}

				FeatureRegistry registry = FeatureRegistry.Instance;
				foreach(var feature in features)
				{
					// Imported descriptors are added to m_features with their factory looked up by
					// FactoryID.
					m_features.Add(new CustomFeatureItem() { Descriptor = feature, Factory = registry.GetFeatureDescriptorFactory(feature.FactoryID) });
				}
				UpdateListView();
			}
		}

		/// <summary>
		/// The export writes the registry's current removable features, queried anew by
		/// GetRemovableFeatures, and not m_features.
		/// </summary>
		private void OnExport_Click(object sender, EventArgs e)
		{
			using SaveDialog dialog = new SaveDialog
			{
				PathIdentifier = calnera.browser.runtime.KnownPaths.Configuration,
				DialogOptions = SaveDialogOption.NoExtensionCheck,
				HeaderText = "Export Custom Features",
				DefaultMessage = "Export user defined custom feature definition to a JSON file",
				FinishButtonText = "Export",
				SourceDocument = BrowserUI.ViewerManager.getActiveViewerContext()?.getDocument(),
				TargetFile = "custom-features.json",
				Filter = "JSON files (*.json)|*.json|All files (*.*)|*.*"
			};

			if(dialog.ShowDialog(this) == DialogResult.OK)
				FeatureImportExport.ExportFile(GetRemovableFeatures(), dialog.TargetPath);
		}

		/// <summary>
		/// The query is deferred, so each enumeration reflects the registry as it is at that
		/// moment.
		/// </summary>
		private IEnumerable<ICustomFeatureDescriptor<IFeature>> GetRemovableFeatures()
		{
			FeatureRegistry registry = FeatureRegistry.Instance;
			return registry.Features.OfType<ICustomFeatureDescriptor<IFeature>>()
						   .Where(descr => registry.CanRemoveCustomFeature(descr));
		}

		/// <summary>
		/// For example, 3 pending columns give "3 column(s) will be added."; an empty list clears
		/// the text.
		/// </summary>
		private void UpdateAddedColumnsLabel()
		{
			if(m_addedColumns != null && m_addedColumns.Count > 0)
				m_addedColumnsLabel.Text = $"{m_addedColumns.Count} column(s) will be added.";
			else
				m_addedColumnsLabel.Text = string.Empty;
		}

		/// <summary>
		/// CanRename is checked again here as well as in the button state. The rename goes through
		/// the registry, and the rebuild then shows the new Name.
		/// </summary>
		private void m_renameButton_Click(object sender, EventArgs e)
		{
			CustomFeatureItem item = GetSelectedItems().FirstOrDefault();
			if(item == null || !item.Descriptor.CanRename)
				return;

			RenameFeatureDialog dialog = new RenameFeatureDialog();
			dialog.Feature = item.Descriptor;
			dialog.FeatureName = item.Descriptor.Name;
			if(dialog.ShowDialog(this) == DialogResult.OK)
			{
				FeatureRegistry.Instance.RenameCustomFeature(item.Descriptor, dialog.FeatureName);
				UpdateListView();
			}
		}

		/// <summary>
		/// Only a double-click on an item opens the viewer; a double-click on empty space does
		/// nothing.
		/// </summary>
		private void m_featuresListView_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// Activate the *View* function if user double-clicked on a feature item of the list.
			if(m_featuresListView.GetItemAt(e.X, e.Y) != null)
				OnViewButton_Click(sender, e);
		}

		/// <summary>
		/// Pairs a descriptor with its factory. Each list view item's Tag points back to its pair
		/// so that GetSelectedItems can recover it.
		/// </summary>
		private class CustomFeatureItem
		{
			public ICustomFeatureDescriptor<IFeature> Descriptor { get; set; }
			public IFeatureDescriptorFactory<IFeature> Factory { get; set; }

			public override string ToString()
			{
				return $"{Descriptor.Name} ({Factory.Name})";
			}

			/// <summary>
			/// Stored and persistent descriptors get the "stored" icon; all other descriptors get
			/// "custom".
			/// </summary>
			public ListViewItem ToListViewItem()
			{
				return new ListViewItem(Descriptor.Name)
				{
					Tag = this,
					ImageKey = (Descriptor is StoredFeatureDescriptor || Descriptor is PersistentFeatureDescriptor)
								? "stored"
								: "custom"
				};
			}
		}

		/// <summary>
		/// Clears and rebuilds every item and group, one group per distinct Factory titled with its
		/// Name. The items are new, so nothing is selected afterwards, and the button refresh at
		/// the end reflects that.
		/// </summary>
		private void UpdateListView()
		{
			m_featuresListView.BeginUpdate();
			m_featuresListView.Items.Clear();
			m_featuresListView.Groups.Clear();
			
			foreach(var group in m_features.GroupBy(item => item.Factory))
			{
				ListViewGroup listGroup = new ListViewGroup(group.Key.Name);
				m_featuresListView.Groups.Add(listGroup);

				foreach(var item in group)
				{
					ListViewItem lvItem = item.ToListViewItem();
					lvItem.Group = lvItem.Group = listGroup;
					m_featuresListView.Items.Add(lvItem);
				}
			}

			m_featuresListView.EndUpdate();

			// updating enabled state of the buttons (same as after changing seletion).
			m_featuresListView_SelectedIndexChanged(m_features, EventArgs.Empty);
		}

		private IEnumerable<CustomFeatureItem> GetSelectedItems()
		{
			// Relies on every list item's Tag being a CustomFeatureItem, as set by ToListViewItem.
			return m_featuresListView.SelectedItems.Cast<ListViewItem>().Select(x => x.Tag).Cast<CustomFeatureItem>();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the controls, lays them out and wires the event handlers. m_close returns
		/// DialogResult.OK and is both AcceptButton and CancelButton, so Enter and Esc both close
		/// the dialog.
		/// </summary>
		private void InitializeComponent()
		{
			m_createButton = new ToolStripDropDownButton();
			m_removeButton = new ToolStripButton();
			m_renameButton = new ToolStripButton();
			m_viewButton = new ToolStripButton();
			m_importButton = new ToolStripButton();
			m_exportButton = new ToolStripButton();
			m_addedColumnsLabel = new Label();
			m_close = new Button();
			panel1 = new Panel();
			m_featuresListView = new SortableListView();
			BrowserToolStrip toolStrip1 = new BrowserToolStrip();
			ToolStripSeparator toolStripSeparator1 = new ToolStripSeparator();
			DialogButtonPanel dialogButtonPanel1 = new DialogButtonPanel();
			ColumnHeader columnHeader1 = new ColumnHeader();
			toolStrip1.SuspendLayout();
			dialogButtonPanel1.SuspendLayout();
			panel1.SuspendLayout();
			SuspendLayout();
			
			toolStrip1.BackColor = System.Drawing.SystemColors.Control;
			toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			toolStrip1.Items.AddRange(new ToolStripItem[] {
			m_createButton,
			m_removeButton,
			m_renameButton,
			m_viewButton,
			toolStripSeparator1,
			m_importButton,
			m_exportButton});
			toolStrip1.Location = new Point(3, 0);
			toolStrip1.Name = "toolstrip";
			toolStrip1.Padding = new Padding(1, 0, 1, 0);
			toolStrip1.Size = new Size(578, 25);
			toolStrip1.TabIndex = 4;
			
			
			m_createButton.Name = "m_createButton";
			m_createButton.Size = new Size(54, 22);
			m_createButton.Text = "&Create";
			m_createButton.ToolTipText = "Create a new custom feature from a template";
			
			m_removeButton.Name = "m_removeButton";
			m_removeButton.Size = new Size(54, 22);
			m_removeButton.Text = "&Remove";
			m_removeButton.Click += new EventHandler(OnRemoveButton_Click);
			
			m_renameButton.Image = ObjectStoreUI.Resources.Rename_16x;
			m_renameButton.Name = "m_renameButton";
			m_renameButton.Size = new Size(70, 22);
			m_renameButton.Text = "Rename";
			m_renameButton.Click += new EventHandler(m_renameButton_Click);
			
			m_viewButton.Name = "m_viewButton";
			m_viewButton.Size = new Size(36, 22);
			m_viewButton.Text = "&View";
			m_viewButton.Click += new EventHandler(OnViewButton_Click);
			
			toolStripSeparator1.Name = "sep1";
			toolStripSeparator1.Size = new Size(6, 25);
			
			m_importButton.Name = "m_importButton";
			m_importButton.Size = new Size(47, 22);
			m_importButton.Text = "&Import";
			m_importButton.Click += new EventHandler(OnImport_Click);
			
			m_exportButton.Name = "m_exportButton";
			m_exportButton.Size = new Size(44, 22);
			m_exportButton.Text = "&Export";
			m_exportButton.Click += new EventHandler(OnExport_Click);
			
			dialogButtonPanel1.BorderStyle = DialogButtonPanel.DialogButtonPanelBorderStyle.Default;
			dialogButtonPanel1.Controls.Add(m_addedColumnsLabel);
			dialogButtonPanel1.Controls.Add(m_close);
			dialogButtonPanel1.Location = new Point(0, 318);
			dialogButtonPanel1.Name = "buttons";
			dialogButtonPanel1.Padding = new Padding(15, 10, 15, 10);
			dialogButtonPanel1.Size = new Size(584, 43);
			dialogButtonPanel1.TabIndex = 3;
			
			m_addedColumnsLabel.Anchor = AnchorStyles.Left;
			m_addedColumnsLabel.AutoSize = true;
			m_addedColumnsLabel.Location = new Point(15, 15);
			m_addedColumnsLabel.Name = "m_addedColumnsLabel";
			m_addedColumnsLabel.Size = new Size(121, 13);
			m_addedColumnsLabel.TabIndex = 1;
			m_addedColumnsLabel.Text = "X columns will be added";
			m_addedColumnsLabel.Visible = false;
			
			m_close.Anchor = AnchorStyles.Right;
			m_close.DialogResult = DialogResult.OK;
			m_close.Location = new Point(494, 10);
			m_close.Margin = new Padding(8);
			m_close.Name = "m_close";
			m_close.Size = new Size(75, 23);
			m_close.TabIndex = 0;
			m_close.Text = "Close";
			m_close.UseVisualStyleBackColor = true;
			
			panel1.Controls.Add(m_featuresListView);
			panel1.Controls.Add(toolStrip1);
			panel1.Dock = DockStyle.Fill;
			panel1.Location = new Point(0, 0);
			panel1.Name = "panel1";
			panel1.Padding = new Padding(3, 0, 3, 0);
			panel1.Size = new Size(584, 318);
			panel1.TabIndex = 11;
			
			m_featuresListView.Columns.AddRange(new ColumnHeader[] {
			columnHeader1});
			m_featuresListView.Dock = DockStyle.Fill;
			m_featuresListView.HeaderStyle = ColumnHeaderStyle.None;
			m_featuresListView.Location = new Point(3, 25);
			m_featuresListView.Name = "m_featuresListView";
			m_featuresListView.Size = new Size(578, 293);
			m_featuresListView.TabIndex = 11;
			m_featuresListView.UseCompatibleStateImageBehavior = false;
			m_featuresListView.UseDefaultSorting = false;
			m_featuresListView.View = System.Windows.Forms.View.Details;
			m_featuresListView.SelectedIndexChanged += new EventHandler(m_featuresListView_SelectedIndexChanged);
			m_featuresListView.MouseDoubleClick += new MouseEventHandler(m_featuresListView_MouseDoubleClick);
			
			columnHeader1.Text = "Feature";
			columnHeader1.Width = 553;
			
			AcceptButton = m_close;
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = m_close;
			ClientSize = new Size(584, 361);
			Controls.Add(panel1);
			Controls.Add(dialogButtonPanel1);
			MinimumSize = new Size(400, 300);
			Name = "CustomizeFeaturesDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Customize Features";
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			dialogButtonPanel1.ResumeLayout(false);
			dialogButtonPanel1.PerformLayout();
			panel1.ResumeLayout(false);
			panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		private System.ComponentModel.IContainer components;
		private Button m_close;
		private Label m_addedColumnsLabel;
		/// <summary>
		/// The working set shown in the list view, in the order features were loaded, created or
		/// imported.
		/// </summary>
		private System.Collections.Generic.List<CustomFeatureItem> m_features;
		private ToolStripButton m_removeButton;
		private ToolStripButton m_viewButton;
		private ImageList m_imageList;
		private ToolStripButton m_importButton;
		private ToolStripButton m_exportButton;
		private ToolStripButton m_renameButton;
		private ToolStripDropDownButton m_createButton;
		private Panel panel1;
		private SortableListView m_featuresListView;

	}
}
