/*
 * Edits the settings of a store operation: which upstream object tags it stores, a rename pattern,
 * tags to add or remove, and several flags. SetOperation binds the control to an experiment and
 * operation, subscribes to pipeline events and fills the tree and text boxes, and pipeline events
 * later rebuild the list through BrowserUI.RunUI. Two flags prevent feedback loops:
 * m_isUpdatingUIControls makes control handlers ignore changes made by code, and
 * m_isUpdatingOperation makes view refreshes skip while a handler writes to the operation. Which
 * operation groups are expanded is saved as JSON in the pipeline's layout data, keyed by the
 * operation identifier. DisposeSettingsControl unhooks the pipeline events and disposes the
 * autocompleters.
 */
using calnera;
using calnera.visionui;
using calnera.analysis.ui;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using calnera.analysisui;
using calnera.analysisoperations.store;
using calnera.analysis.core;
using calnera.analysis.ui.dialogs;
using calnera.visionui.util;
using System.Drawing;
using System.ComponentModel;
using Newtonsoft.Json;

namespace analysis.operations.ui.store
{
	internal partial class StoreObjectsControl : UserControl, ISettingsControl, ExpandableSettingsControl, DisposableSettingsControl
	{
		#region Member variables
		private Experiment m_experiment = null;
		private StoreObjectOperation m_operation = null;
		/// <summary>
		/// Set while this control writes to the operation, so UpdateOutputList and UpdateUIControls
		/// return early instead of reloading the view in the middle of the edit.
		/// </summary>
		private bool m_isUpdatingOperation = false;
		/// <summary>
		/// Set while code assigns control values, so their change handlers return before writing
		/// those values back to the operation.
		/// </summary>
		private bool m_isUpdatingUIControls = false;

		/// <summary>
		/// Attached to the remove and add tag text boxes; their Items are refreshed in
		/// UpdateUIControls, and both are disposed and nulled in DisposeSettingsControl.
		/// </summary>
		private MultiItemAutoCompleter m_tagsToDeleteAutoCompleter = null;
		private MultiItemAutoCompleter m_tagsToAddAutoCompleter = null;
		#endregion

		#region MinimumControl overrides

		public event EventHandler ExpandedChanged;

		/// <summary>
		/// Bounds for the number of rows the tree is sized to; updateListBoxHeight clamps the
		/// visible node count into this range.
		/// </summary>
		private int MinVisibleItems = 5;
		private int MaxVisibleItems = 10;
		/// <summary>
		/// Identifiers of expanded operation groups. UpdateOutputList prunes the set to current
		/// upstream operations, and every change is saved as layout data.
		/// </summary>
		private ISet<string> m_expandedOperationIds = new HashSet<string>();
		/// <summary>
		/// Names of unconnected tags that UpdateDeleteTags last added to TagsToDelete, remembered
		/// so they can be taken out again before the list is recomputed.
		/// </summary>
		private string[] m_unconnectedPortNames = Array.Empty<string>();

		public StoreObjectsControl()
		{
			InitializeComponent();

			m_tagsToDeleteAutoCompleter = new MultiItemAutoCompleter();
			m_tagsToDeleteAutoCompleter.Connect(m_deleteTagsTextBox);

			m_tagsToAddAutoCompleter = new MultiItemAutoCompleter();
			m_tagsToAddAutoCompleter.Connect(m_addTagsTextBox);

			// Starts collapsed; the Expanded property toggles this panel's visibility.
			m_detailPanel.Visible = false;
		}

		/// <summary>
		/// Perform any custom cleanup in this method. 
		/// </summary>
		public void DisposeSettingsControl()
		{
			if (m_tagsToDeleteAutoCompleter != null)
			{
				m_tagsToDeleteAutoCompleter.Dispose();
				m_tagsToDeleteAutoCompleter = null;
			}

			if (m_tagsToAddAutoCompleter != null)
			{
				m_tagsToAddAutoCompleter.Dispose();
				m_tagsToAddAutoCompleter = null;
			}

			// Handlers are detached before m_experiment is cleared, because DetachEventHandlers
			// reaches the pipeline through it.
			if(m_experiment != null)
			{
				DetachEventHandlers();
				m_experiment = null;
			}
		}

		/// <summary>
		/// Call this method to change the operation to be displayed by this control.
		/// </summary>
		public void SetOperation(Experiment experiment, StoreObjectOperation operation)
		{
			// Unsubscribes from the previous experiment's pipeline before switching, so that
			// pipeline no longer calls into this control.
			if (m_experiment != null)
			{
				DetachEventHandlers();
			}

			m_experiment = experiment;
			m_operation = operation;

			// With a null argument the fields are still overwritten, but nothing is loaded or
			// subscribed and the tree and text keep their previous contents.
			if (m_operation != null && m_experiment != null)
			{
				// Layout is loaded first because UpdateOutputList restores group expansion from
				// m_expandedOperationIds.
				LoadLayoutData();
				AttachEventHandlers();
				UpdateOutputList();
				UpdateUIControls();
			}
		}

		private void LoadLayoutData()
		{
			// Without a stored entry the current set is kept; unparsable JSON falls back to an
			// empty set instead of throwing.
			if (m_operation.Pipeline.LayoutData.TryGetValue(m_operation.Identifier, out var layout))
			{
				try 
				{
					m_expandedOperationIds = JsonConvert.DeserializeObject<ISet<string>>(layout);
				}
				catch
				{
					m_expandedOperationIds = new HashSet<string>();
				}
			}
		}

		private void StoreLayoutData()
		{
			if (m_operation?.Pipeline == null) return;
			// Stored as a JSON array of operation identifiers, for example ["opA","opB"].
			m_operation.Pipeline.LayoutData[m_operation.Identifier] = JsonConvert.SerializeObject(m_expandedOperationIds);
		}

		private void AttachEventHandlers()
		{
			var pipeline = m_experiment.Pipeline;
			pipeline.Changed += OnPipelineChanged;
			pipeline.ConnectionChanged += OnPipelineConnectionChanged;
			pipeline.OperationRenamed += OnOperationRenamed;
		}

		private void DetachEventHandlers()
		{
			var pipeline = m_experiment.Pipeline;
			if (pipeline != null)
			{
				pipeline.Changed -= OnPipelineChanged;
				pipeline.ConnectionChanged -= OnPipelineConnectionChanged;
				pipeline.OperationRenamed -= OnOperationRenamed;
			}
		}
		private void OnOperationRenamed(object sender, EventArgs args)
		{
			if (m_operation == null)
				return;

			// Rebuilding the tree regenerates node labels from the current operation names.
			BrowserUI.RunUI(UpdateOutputList);
		}
		private void OnPipelineConnectionChanged(object sender, EventArgs e)
		{
			BrowserUI.RunUI(() =>
				{
					UpdateOutputList();
					UpdateUIControls();
				});
		}

		private void OnPipelineChanged(object sender, ListChangedEventArgs e)
		{
			BrowserUI.RunUI(() =>
				{
					// Skipped when the operation is detached or its adapter state is past
					// Configured, so the selected inputs are left alone from then on.
					if (m_operation == null || m_operation.Adapter == null || m_operation.Pipeline == null || m_operation.Adapter.State > OperationState.Configured)
						return;
					
					switch (e.ListChangedType)
					{
						// On reset, deletion or change, Inputs is replaced by the keys
						// StorageFactory.ResolveObjectOutputPorts returns for the current
						// selection. Other change kinds, such as additions, only rebuild the list.
						case ListChangedType.Reset:
						case ListChangedType.ItemDeleted:
						case ListChangedType.ItemChanged:
							{
								var availableOutputs = StorageFactory.ResolveObjectOutputPorts(m_operation.GetPrimaryInputPort(), m_operation.Inputs);
								m_operation.Inputs = availableOutputs.Keys.ToArray();
								break;
							}
					}
					
					UpdateOutputList();
				});
		}

		#endregion

		#region IExpandableSettingsControl
		public bool CanBeExpanded => true;

		public bool Expanded
		{
			get => m_detailPanel.Visible;
			set
			{
				// ExpandedChanged is raised only when visibility actually changes.
				if (value != m_detailPanel.Visible)
				{
					m_detailPanel.Visible = value;
					ExpandedChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region ISettingsControl

		void ISettingsControl.InitializeOperation()
		{
		}

		public void UpdateUIControls(SettingsControlChanges changes)
		{
			// Only changes of kind OperationSettings refresh the controls; every other kind is
			// ignored.
			if (changes != SettingsControlChanges.OperationSettings)
				return;

			UpdateUIControls();
		}
		#endregion

		#region Update controls according to selected operation settings

		private void UpdateOutputList()
		{
			// No rebuild while the adapter is configuring or while this control is writing to the
			// operation.
			if (m_operation == null || m_operation.Adapter.State == OperationState.Configuring || m_isUpdatingOperation)
				return;
			if (m_operation.Pipeline == null)
			{
				return;
			}

			// Suppresses AfterCheck while nodes are created with their Checked state already set.
			m_isUpdatingUIControls = true;

			// Outputs arrive grouped by the operation that produces them; each group's Key is that
			// operation.
			var pipelineOutputs = StorageFactory.FindOperationObjectTags(m_operation.GetPrimaryInputPort()).ToArray();
			// Drops expansion state for operations that are no longer upstream, then persists the
			// pruned set.
			m_expandedOperationIds.IntersectWith(pipelineOutputs.Select(operation => operation.Key.Identifier));
			StoreLayoutData();

			m_inputListBox.Nodes.Clear();
			var selectedInputs = m_operation.Inputs ?? Array.Empty<InputId>();
			foreach (var operation in pipelineOutputs)
			{
				// An operation with several object tag outputs becomes a group node with one child
				// per tag; an operation with a single output is added directly as a top-level
				// leaf, without a group.
				if (operation.Count() > 1)
				{
					var outputTags = operation
						.Select(output => new ObjectTagTreeNode(output, selectedInputs.Contains((InputId)output)))
						.ToArray();

					m_inputListBox.Nodes.Add(new OperationTreeNode(
						operation.Key.Identifier,
						operation.Key.Name,
						outputTags,
						m_expandedOperationIds.Contains(operation.Key.Identifier)));
				}
				else
				{
					var output = operation.First();
					m_inputListBox.Nodes.Add(new ObjectTagTreeNode(output, selectedInputs.Contains((InputId)output)));
				}
			}

			updateListBoxHeight();

			m_isUpdatingUIControls = false;

			// Runs after the flag is cleared, because the selection just shown decides which
			// unconnected tags are added to TagsToDelete.
			UpdateDeleteTags();
		}

		private IEnumerable<string> GetUnconnectedObjectTagNames()
		{
			// Yields the names of tags reachable from the primary input whose Id is not in Inputs;
			// with null Inputs every tag counts. Example: tags A, B and C with Inputs [B] yield A
			// and C.
			var objectTags = StorageFactory.FindObjectTags(m_operation.GetPrimaryInputPort()).ToArray();
			var connectedOutputs = m_operation.Inputs == null ? new HashSet<string>() : new HashSet<string>(m_operation.Inputs.Select(tag => tag.Id));
			foreach (var tag in objectTags)
			{
				if (!connectedOutputs.Contains(tag.Id))
				{
					yield return tag.Name;
				}
			}
		}

		private void updateListBoxHeight()
		{
			//calculate new height of list box
			int totalVisibleListItems = m_inputListBox.Nodes.OfType<TreeNode>()
																.Sum(node => 1 + (node.IsExpanded ? node.Nodes.Count : 0));
			// Each top-level node counts as one row, plus its children when expanded, clamped to 5
			// to 10. Example: two groups of 4 children with one expanded give 2 + 4 = 6 rows, so
			// the height is 6 * (ItemHeight + 1).
			totalVisibleListItems = Math.Max(MinVisibleItems, Math.Min(MaxVisibleItems, totalVisibleListItems));
			int heightOfList = totalVisibleListItems * (m_inputListBox.ItemHeight + 1);

			m_inputListBox.Size = new System.Drawing.Size(m_inputListBox.Width, heightOfList);
		}

		/// <summary>
		/// Walks two levels, the depth UpdateOutputList builds: each top-level node, followed by
		/// its children.
		/// </summary>
		private IEnumerable<TreeNode> AllNodes()
		{
			if (m_inputListBox == null) yield break;
			foreach (var node in m_inputListBox.Nodes.OfType<TreeNode>())
			{
				yield return node;
				foreach (var output in node.Nodes.OfType<TreeNode>())
				{
					yield return output;
				}
			}
		}

		/// <summary>
		/// Yields only ObjectTagTreeNodes, whether at the top level or under a group; group nodes
		/// themselves are skipped.
		/// </summary>
		private IEnumerable<ObjectTagTreeNode> Leaves()
		{
			if (m_inputListBox == null) yield break;
			foreach (var node in m_inputListBox.Nodes.OfType<TreeNode>())
			{
				if (node is ObjectTagTreeNode output)
					yield return output;
				else
				{
					foreach(var o in node.Nodes) 
						if (o is ObjectTagTreeNode ot)
							yield return ot;
				}
			}	
		}

		private void updateConnectedPorts()
		{
			// Inputs becomes exactly the checked leaves in tree order; group nodes contribute
			// nothing.
			m_operation.Inputs = Leaves().Where(item => item.Checked)
				.Select(item => (InputId)item.ObjectTag)
				.ToArray();
		}

		private void UpdateDeleteTags()
		{
			// Starts from the current TagsToDelete and removes the names added last time. Unless
			// PreserveAllTags is set, it then adds the currently unconnected names. Example: auto
			// list [A] and TagsToDelete [A, X]; after A is connected and C is disconnected, the
			// result is {X, C}.
			var deletedTags = m_operation.TagsToDelete == null ? new HashSet<string>() : new HashSet<string>(m_operation.TagsToDelete);
			foreach (var unconnectedPort in m_unconnectedPortNames)
				deletedTags.Remove(unconnectedPort);
			if (!m_operation.PreserveAllTags)
			{
				m_unconnectedPortNames = GetUnconnectedObjectTagNames().ToArray();
				deletedTags.UnionWith(m_unconnectedPortNames);
			}
			else
				m_unconnectedPortNames = Array.Empty<string>();

			// The flag keeps UpdateUIControls and UpdateOutputList from reacting while the
			// property is assigned.
			m_isUpdatingOperation = true;
			m_operation.TagsToDelete = deletedTags.ToArray();
			m_isUpdatingOperation = false;

			// The text box is updated under the UI flag so its TextChanged handler does not parse
			// the same value back into the operation.
			m_isUpdatingUIControls = true;
			m_deleteTagsTextBox.Text = m_operation.TagsToDeleteAsString;
			m_isUpdatingUIControls = false;
		}

		private void UpdateUIControls()
		{
			BrowserUI.RunUI(() =>
				{
					// do not update operation when updating view
					if (m_operation == null || m_isUpdatingOperation)
						return;

					m_isUpdatingUIControls = true;

					// find all stores
					var pipeline = m_operation.Pipeline;
					if (pipeline != null && m_tagsToAddAutoCompleter != null && m_tagsToDeleteAutoCompleter != null)
					{
						// Removal suggestions are compatible output names plus GetTagNames(...,
						// true), while add suggestions use GetTagNames(..., false). If any
						// compatible output comes from the ImportAnnotation descriptor, removal
						// suggestions also include the add set.
						var objectTags = pipeline.FindCompatibleOutputs(m_operation.GetPrimaryInputPort(), true).ToArray();
						var objectTagNames = objectTags.Select(port => port.Owner.Name).ToArray();

						var objectNames = objectTagNames.Union(ObjectTagSource.GetTagNames(m_experiment, false)).ToArray();
						objectTagNames = objectTagNames.Union(ObjectTagSource.GetTagNames(m_experiment, true)).ToArray();

						if(objectTags.Count(port => port.Owner.Descriptor.Identifier == "calnera.analysis.store.ImportAnnotation") > 0)
							objectTagNames = objectTagNames.Union(objectNames).ToArray();

						m_tagsToDeleteAutoCompleter.Items = objectTagNames;
						m_tagsToAddAutoCompleter.Items = objectNames;
					}

					// These assignments run under m_isUpdatingUIControls, so the handlers on these
					// controls do not write back.
					m_namePatternTextBox.Text = m_operation.NamePattern;
					m_deleteTagsTextBox.Text = m_operation.TagsToDeleteAsString;
					m_addTagsTextBox.Text = m_operation.TagsToAddAsString;
					m_tagPatternTextBox.Text = m_operation.TagPattern;
					m_preserveAllTags.Checked = m_operation.PreserveAllTags;
					m_keepOnUndoCheckBox.Checked = m_operation.KeepOnUndo;
					m_meshSegments.Checked = m_operation.MeshSegments;

					m_isUpdatingUIControls = false;
				});
		}
		#endregion

		#region Event handler

		/// <summary>
		/// Group node for an operation with several outputs; OperationId is the key stored in
		/// m_expandedOperationIds.
		/// </summary>
		private class OperationTreeNode : TreeNode
		{
			public OperationTreeNode(string operationId, string operationName, TreeNode[] nodes, bool isExpanded) : base(operationName, nodes)
			{
				OperationId = operationId;
				// The group is checked only when every child is checked; isExpanded reopens groups
				// saved in layout data.
				Checked = nodes.All(output => output.Checked);
				if (isExpanded) Expand();
			}

			public string OperationId { get; }
		}

		private class ObjectTagTreeNode : TreeNode
		{
			private static string GetName(ObjectTagIdentifier tag)
			{
				// The label falls back to "[None]" when the tag or its Name is null, and otherwise
				// uses ShortName.
				if (tag?.Name == null)
					return "[None]";

				return tag.ShortName;
			}

			public ObjectTagTreeNode(ObjectTagIdentifier objectTag, bool isChecked) : base(GetName(objectTag))
			{
				ObjectTag = objectTag;
				Checked = isChecked;
			}

			public ObjectTagIdentifier ObjectTag { get; }
		}

		private void m_inputListBox_AfterCollapse(object sender, TreeViewEventArgs e)
		{
			// Only group nodes are tracked, but the list is resized after any collapse because the
			// visible row count drops.
			if (e.Node is OperationTreeNode operationNode)
			{
				m_expandedOperationIds.Remove(operationNode.OperationId);
				StoreLayoutData();
			}

			updateListBoxHeight();
		}

		private void m_inputListBox_AfterExpand(object sender, TreeViewEventArgs e)
		{
			if (e.Node is OperationTreeNode operationNode)
			{
				// Remembers the group as expanded and saves layout at once, so a later rebuild
				// reopens it.
				m_expandedOperationIds.Add(operationNode.OperationId);
				StoreLayoutData();
			}

			updateListBoxHeight();
		}

		private void m_inputListBox_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// ignore changes when updating the UI
			if (m_operation == null || m_isUpdatingUIControls)
				return;

			// Checking a group sets each child under the UI flag, so the children's AfterCheck
			// calls return early. The all-inputs box then shows whether every leaf is checked.
			m_isUpdatingUIControls = true;
			if(e.Node.Nodes.Count > 0)
				foreach (TreeNode node in e.Node.Nodes.OfType<TreeNode>())
					node.Checked = e.Node.Checked;
			m_allInputsCheckBox.Checked = Leaves().All(item => item.Checked);
			m_isUpdatingUIControls = false;

			// update operation
			m_isUpdatingOperation = true;
			// Inputs is written first; UpdateDeleteTags then recomputes the tags to remove for the
			// new selection.
			updateConnectedPorts();
			m_isUpdatingOperation = false;
			UpdateDeleteTags();
		}

		private void m_allInputsCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// ignore changes when updating the UI
			if (m_operation == null || m_isUpdatingUIControls)
				return;

			m_isUpdatingUIControls = true;
			// Sets every node, groups and leaves alike, to the box's state.
			foreach (var node in AllNodes())
				node.Checked = m_allInputsCheckBox.Checked;
			m_isUpdatingUIControls = false;

			// update operation
			m_isUpdatingOperation = true;
			updateConnectedPorts();
			m_isUpdatingOperation = false;
			UpdateDeleteTags();
		}

		private void OnPatternTextChanged(object sender, EventArgs e)
		{
			// ignore changes when updating the UI
			if (m_operation == null || m_isUpdatingUIControls)
				return;

			// update operation
			if (m_operation.NamePattern != m_namePatternTextBox.Text)
			{
				m_isUpdatingOperation = true;
				// Whitespace-only text is stored as an empty pattern, so "   " becomes "". The
				// comparison above skips writes when nothing changed.
				if (string.IsNullOrWhiteSpace(m_namePatternTextBox.Text))
				{
					m_operation.NamePattern = string.Empty;
				}
				else
				{
					m_operation.NamePattern = m_namePatternTextBox.Text;
				}
				m_isUpdatingOperation = false;
			}
		}

		private void OnPatterHelpClick(object sender, EventArgs e)
		{
			// Shows the text box's normal tooltip through the long tooltip at its bottom-right
			// corner for 15 seconds; RemoveAll first clears any tooltip already shown.
			var tooltipToShow = m_toolTip.GetToolTip(m_namePatternTextBox);

			m_longTooltip.RemoveAll();
			m_longTooltip.Show(tooltipToShow, this, m_namePatternTextBox.Right, m_namePatternTextBox.Bottom, 15000);
		}

		private void OnTagPatternHelpClick(object sender, EventArgs e)
		{
			var tooltipToShow = m_toolTip.GetToolTip(m_tagPatternTextBox);

			m_longTooltip.RemoveAll();
			// Same as the name pattern help, but shown for 10 seconds.
			m_longTooltip.Show(tooltipToShow, this, m_tagPatternTextBox.Right, m_tagPatternTextBox.Bottom, 10000);
		}

		private void m_deleteTagsButton_Click(object sender, EventArgs e)
		{
			// operation not iinitialized correctly
			if (m_operation == null)
				return;

			// find all stores
			var pipeline = m_operation.Pipeline;
			if (pipeline == null)
				return;

			// compute available tags
			var objectTags = pipeline.FindCompatibleOutputs(m_operation.GetPrimaryInputPort(), true).ToArray();
			var objectTagNames = objectTags.Select(port => port.Owner.Name).ToArray();
			var deletedTagNames = m_operation.TagsToDelete;

			objectTagNames = objectTagNames.Union(ObjectTagSource.GetTagNames(m_experiment, true)).ToArray();
			if (objectTags.Count(port => port.Owner.Descriptor.Identifier == "calnera.analysis.store.ImportAnnotation") > 0)
				objectTagNames = objectTagNames.Union(ObjectTagSource.GetTagNames(m_experiment, false)).ToArray();


			using (CustomMultiSelectionDialog dlg = new CustomMultiSelectionDialog())
			{
				dlg.Text = "Select tags to remove from all objects";
				dlg.SetSelectedText("Tags that will be removed from all objects");
				// The current TagsToDelete are preselected in the dialog.
				dlg.SetItems(objectTagNames, deletedTagNames);

				if (dlg.ShowDialog(m_deleteTagsButton) == DialogResult.OK)
				{
					// update operation
					m_isUpdatingOperation = true;
					m_operation.TagsToDelete = dlg.GetSelectedItems();
					// If the chosen tags no longer cover every unconnected tag name,
					// PreserveAllTags is turned on so UpdateDeleteTags stops adding those names
					// automatically.
					if (!m_operation.PreserveAllTags && !RemoveTagsContainAllUnselected())
						m_operation.PreserveAllTags = true;
					m_isUpdatingOperation = false;

					// update ui
					m_isUpdatingUIControls = true;
					m_deleteTagsTextBox.Text = m_operation.TagsToDeleteAsString;
					m_preserveAllTags.Checked = m_operation.PreserveAllTags;
					m_isUpdatingUIControls = false;
				}
			}
		}

		private void m_deleteTagsTextBox_TextChanged(object sender, EventArgs e)
		{
			// ignore changes when updating the UI
			if (m_operation == null || m_isUpdatingUIControls)
				return;

			// update operation
			m_isUpdatingOperation = true;
			// The same PreserveAllTags rule as the dialog path applies to typed input.
			m_operation.TagsToDeleteAsString = m_deleteTagsTextBox.Text;
			if (!m_operation.PreserveAllTags && !RemoveTagsContainAllUnselected())
				m_operation.PreserveAllTags = true;
			m_isUpdatingOperation = false;

			m_isUpdatingUIControls = true;
			m_preserveAllTags.Checked = m_operation.PreserveAllTags;
			m_isUpdatingUIControls = false;
		}

		private bool RemoveTagsContainAllUnselected()
		{
			// True when TagsToDelete contains every unconnected tag name, and also true when no
			// tag is unconnected.
			var delTags = m_operation.TagsToDelete != null ?
				new HashSet<string>(m_operation.TagsToDelete) : new HashSet<string>();
			var objectTags = GetUnconnectedObjectTagNames();
			foreach (var tag in objectTags)
				if (!delTags.Contains(tag))
					return false;
			return true;
		}

		private void m_preserveAllTags_CheckedChanged(object sender, EventArgs e)
		{
			// ignore changes when updating the UI
			if (m_operation == null || m_isUpdatingUIControls)
				return;

			// update operation
			m_isUpdatingOperation = true;
			// UpdateDeleteTags applies the new flag: turning it on removes the names added
			// automatically, and turning it off adds the unconnected names.
			m_operation.PreserveAllTags = m_preserveAllTags.Checked;
			UpdateDeleteTags();
			m_isUpdatingOperation = false;
		}

		private void m_meshSegments_CheckedChanged(object sender, EventArgs e)
		{
			// ignore changes when updating the UI
			if (m_operation == null || m_isUpdatingUIControls)
				return;

			// update operation
			m_isUpdatingOperation = true;
			m_operation.MeshSegments = m_meshSegments.Checked;
			m_isUpdatingOperation = false;
		}

		private void m_addTagsButton_Click(object sender, EventArgs e)
		{
			// operation not iinitialized correctly
			if (m_operation == null)
				return;

			// find all stores
			var pipeline = m_operation.Pipeline;
			if (pipeline == null)
				return;

			// compute available tags
			var objectTagNames = pipeline.FindCompatibleOutputs(m_operation.GetPrimaryInputPort(), true)
				.Select(port => port.Owner.Name)
				.Union(ObjectTagSource.GetTagNames(m_experiment, false))
				.ToArray();
			var addedTagNames = m_operation.TagsToAdd;

			using (CustomMultiSelectionDialog dlg = new CustomMultiSelectionDialog())
			{
				dlg.Text = "Select tags to apply to all objects";
				dlg.SetSelectedText("Tags that will be applied to all objects");
				dlg.SetItems(objectTagNames, addedTagNames);

				if (dlg.ShowDialog(m_deleteTagsButton) == DialogResult.OK)
				{
					// update operation
					m_isUpdatingOperation = true;
					m_operation.TagsToAdd = dlg.GetSelectedItems();
					m_isUpdatingOperation = false;

					// update ui
					m_isUpdatingUIControls = true;
					m_addTagsTextBox.Text = m_operation.TagsToAddAsString;
					m_isUpdatingUIControls = false;
				}
			}
		}

		private void m_addTagsTextBox_TextChanged(object sender, EventArgs e)
		{
			// ignore changes when updating the UI
			if (m_operation == null || m_isUpdatingUIControls)
				return;

			// update operation
			m_isUpdatingOperation = true;
			// The operation's TagsToAddAsString property turns the typed text into TagsToAdd.
			m_operation.TagsToAddAsString = m_addTagsTextBox.Text;
			m_isUpdatingOperation = false;
		}

		private void m_tagPatternTextBox_TextChanged(object sender, EventArgs e)
		{
			// ignore changes when updating the UI
			if (m_operation == null || m_isUpdatingUIControls)
				return;

			// update operation
			if (m_operation.TagPattern != m_tagPatternTextBox.Text)
			{
				m_isUpdatingOperation = true;
				// Uses the same whitespace rule as the name pattern: blank text is stored as an
				// empty pattern.
				if (string.IsNullOrWhiteSpace(m_tagPatternTextBox.Text))
				{
					m_operation.TagPattern = string.Empty;
				}
				else
				{
					m_operation.TagPattern = m_tagPatternTextBox.Text;
				}
				m_isUpdatingOperation = false;
			}
		}

		private void m_keepOnUndoCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// ignore changes when updating the UI
			if (m_operation == null || m_isUpdatingUIControls)
				return;

			// update operation
			m_isUpdatingOperation = true;
			m_operation.KeepOnUndo = m_keepOnUndoCheckBox.Checked;
			m_isUpdatingOperation = false;

		}

		private void StoreAnnotationsControl_ParentChanged(object sender, EventArgs e)
		{
			// Queued through BrowserUI.RunAsync rather than run inline whenever the control gets a
			// new parent.
			BrowserUI.RunAsync(updateListBoxHeight);
		}

		#endregion
	}
}
