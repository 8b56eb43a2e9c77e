/*
 * Edits a compartment operation's node tree as a flat, ordered list of node view models, where
 * each node's Indent gives its depth and index 0 is the root. Every structural or input change
 * rebuilds a fresh CompartmentNode tree from that list through GetCompartmentHierarchy and hands
 * it to the operation, then recomputes the per-node flags through UpdateInputStates. Output names
 * depend on the input names along a node's ancestor path, so moves and input changes also rename
 * the affected nodes. Pipeline events refresh the input choices on the UI thread, and Dispose must
 * run to detach those handlers and release the node view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using calnera;
using calnera.analysis.utils;
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisoperations.util;
using calnera.analysisoperations.coloc;
using calnera.browser;
using Vision.Wpf.Controls;
using Zenlelio.Micro.SharedPatterns.Collections;

namespace analysis.operations.ui.coloc
{
	internal class CompartmentOperationViewModel : PropertyChangedModel, IDisposableViewModel
	{
		private CompartmentOperation m_operation;
		private Experiment m_experiment;
		private Pipeline? m_pipeline;

		private ObservableCollection<CompartmentNodeViewModel> m_nodes;
		public ObservableCollection<CompartmentNodeViewModel> Nodes
		{
			get
			{
				return m_nodes;
			}
		}

		public IRelayCommand AddInputCommand { get; }
		private IRelayCommand EditNodeOutput { get; }
		private IRelayCommand RemoveInputNode { get; }
		private IRelayCommand MoveNodeLeft { get; }
		private IRelayCommand MoveNodeRight { get; }

		public void Dispose()
		{
			if (m_pipeline != null)
			{
				m_pipeline.Changed -= OnPipelineChanged;
				m_pipeline.ConnectionChanged -= OnPipelineConnectionChanged;
				m_pipeline.OperationRenamed -= OnOperationRenamed;
			}
			// Clearing the reference lets repeated Dispose calls skip the unsubscribe block.
			m_pipeline = null;

			// Nodes are removed without updateHierarchy, so the operation keeps its hierarchy;
			// rebuilding it from a list that has become empty would throw in
			// GetCompartmentHierarchy.
			while (Nodes != null && Nodes.Count > 0)
			{
				RemoveNode(Nodes.First(), updateHierarchy: false);
			}
		}

		internal CompartmentOperationViewModel(Experiment experiment, CompartmentOperation compartmentOperation)
		{
			// Commands are created before the node list, because CreateViewModelFromNode hands
			// them to every node view model it builds.
			EditNodeOutput = RelayCommand.Create<CompartmentNodeViewModel>(ConfigureOutputForNode);
			RemoveInputNode = RelayCommand.Create<CompartmentNodeViewModel>((vm) => RemoveNode(vm));
			MoveNodeLeft = RelayCommand.Create<CompartmentNodeViewModel>((vm) => UpdateIndent(vm, -1));
			MoveNodeRight = RelayCommand.Create<CompartmentNodeViewModel>((vm) => UpdateIndent(vm, 1));
			AddInputCommand = RelayCommand.Create(AddInputExecute);

			m_experiment = experiment;
			var pipeline = experiment.Pipeline;
			m_pipeline = pipeline;
			if (m_pipeline != null)
			{
				m_pipeline.Changed += OnPipelineChanged;
				m_pipeline.ConnectionChanged += OnPipelineConnectionChanged;
				m_pipeline.OperationRenamed += OnOperationRenamed;
			}
			m_operation = compartmentOperation;

			// A missing RootNode gives an empty list.
			m_nodes = new(m_operation.RootNode?.ToFlatList().Select(CreateViewModelFromNode) ?? Array.Empty<CompartmentNodeViewModel>());

			UpdateInputList();

			UpdateInputStates();

			// The handlers are attached only after the initial input and state updates, so changes
			// raised during construction do not reach NodeViewModelPropertyChanged.
			foreach (var node in Nodes)
			{
				node.PropertyChanged += NodeViewModelPropertyChanged;
			}
		}

		private CompartmentNodeViewModel CreateViewModelFromNode(CompartmentNode node)
		{
			return new CompartmentNodeViewModel(node)
			{
				RemoveInput = RemoveInputNode,
				EditOutput = EditNodeOutput,
				MoveLeft = MoveNodeLeft,
				MoveRight = MoveNodeRight
			};
		}

		/// <summary>
		/// Moves the node (and it's descendants) and updates the hierarchy
		/// </summary>
		/// <param name="nodeVM"></param>
		/// <param name="indentChange">-1 or 1</param>
		private void UpdateIndent(CompartmentNodeViewModel? nodeVM, int indentChange)
		{
			if (nodeVM != null)
			{
				var index = nodeVM is null ? 0 : Nodes.IndexOf(nodeVM);
				// The indexes are copied into a set before the indents change, because the
				// descendant block is found by comparing indents.
				var updateIndexes = new HashSet<int>(GetThisAndDescendants(index));
				// move indent of nodes
				foreach (var i in updateIndexes)
				{
					Nodes[i].Indent += indentChange;
				}
				// After a left move, later nodes can become descendants; for example, with indents
				// [0,1,2,2], moving index 2 left gives [0,1,1,2], and index 3 now lies under index
				// 2, so its name must be rebuilt as well.
				updateIndexes.UnionWith(GetThisAndDescendants(index));

				foreach (var i in updateIndexes)
				{
					UpdateOutputNames(i);
				}
			}

			UpdateInputStates();
			m_operation.SetCompartmentHierarchy(GetCompartmentHierarchy());
		}

		private void UpdateInputStates()
		{
			for (int i = 0; i < Nodes.Count; i++)
			{
				// Index 0 is the root and index 1 its first entry; both stay fixed.
				if (i < 2 /* first two element cannot be moved or removed */)
				{
					Nodes[i].CanMoveLeft = false;
					Nodes[i].CanMoveRight = false;
				}
				else
				{
					// A node may not go left to indent 0, which is kept for the root.
					Nodes[i].CanMoveLeft = Nodes[i].Indent > 1;
					// A node may be at most one level deeper than the node before it, so every
					// node keeps a parent; with indents [0,1,1], index 2 can move right to 2.
					Nodes[i].CanMoveRight = Nodes[i].Indent <= Nodes[i - 1].Indent;
				}
			}

			if (Nodes.Count > 2)
			{
				for (int i = 1 /* first element does not have remove property to hide*/; i < Nodes.Count; i++)
				{
					// The short-circuit means Nodes[i + 1] is read only when i is not the last
					// index, so a node can be removed only when it has no children.
					Nodes[i].CanRemove =
						// Last element in hierarchy can be removed
						i == Nodes.Count - 1
						// an element followed by an element with higher indent cannot be removed
						|| Nodes[i + 1].Indent <= Nodes[i].Indent;
				}
			}
			else // only root and entry element -> entry element cannot be removed
			{
				for (int i = 1; i < Nodes.Count; i++)
				{
					Nodes[i].CanRemove = false;
				}
			}

			// Output customization is enabled only when every node has a selected input.
			var allInputsSelected = Nodes.All((input) => input.InputTag.SelectedInput != null);
			for (int i = 0; i < Nodes.Count; i++)
			{
				Nodes[i].CanCustomizeOutput = allInputsSelected;
				Nodes[i].HasCustomizedOutput = HasCustomizedOutput(i);
			}
		}

		private bool HasCustomizedOutput(int i)
		{
			// For the root, only its children's filtered outputs are checked, not its own
			// settings.
			if (i > 0)
			{
				if (Nodes[i].Node.Settings.ProvideAsOutput)
				{
					return true;
				}
				if (Nodes[i].Node.Settings.Modes.HasFlag(CompartmentMode.Intersecting) && Nodes[i].Node.Settings.ProvideOverlapAsFeature)
				{
					return true;
				}
				if (Nodes[i].Node.Settings.Modes.HasFlag(CompartmentMode.Close) && Nodes[i].Node.Settings.ProvideDistanceAsFeature)
				{
					return true;
				}
				if (Nodes[i].Node.Settings.Modes.Count() > 1 && Nodes[i].Node.Settings.ProvideModeTags)
				{
					return true;
				}
			}
			// check if any child has a customized filter output
			for (int j = i + 1; j < Nodes.Count; j++)
			{
				// end of child hierarchy
				if (Nodes[i].Indent >= Nodes[j].Indent)
				{
					break;
				}
				// child of current node
				else if (Nodes[i].Indent + 1 == Nodes[j].Indent && Nodes[j].Node.Settings.ProvideAsFilteredOutputForParent)
				{
					return true;
				}
			}
			return false;
		}

		private void AddNode(CompartmentNode node)
		{
			var nodeVM = CreateViewModelFromNode(node);
			// New nodes are appended as direct children of the root, or become the root if the
			// list is empty.
			nodeVM.Indent = Nodes.Count() == 0 ? 0 : 1;
			nodeVM.PropertyChanged += NodeViewModelPropertyChanged;
			Nodes.Add(nodeVM);
			m_operation.SetCompartmentHierarchy(GetCompartmentHierarchy());
			UpdateInputStates();
			OnPropertyChanged("Nodes");
		}

		private void RemoveNode(CompartmentNodeViewModel? node, bool updateHierarchy = true)
		{
			if (node is null)
			{
				return;
			}
			// The handler is detached before removal and disposal, so the node raises nothing into
			// this view model afterward.
			node.PropertyChanged -= NodeViewModelPropertyChanged;
			Nodes.Remove(node);
			node.Dispose();
			if (updateHierarchy)
			{
				m_operation.SetCompartmentHierarchy(GetCompartmentHierarchy());
				OnPropertyChanged("Nodes");
			}
			UpdateInputStates();
		}

		private void AddInputExecute()
		{
			var usedInputs = Nodes.Select(model => model?.InputTag.SelectedInput?.Value).Where(x => x is not null);
			var availableInputs = StorageFactory.FindObjectTags(m_operation.GetPrimaryInputPort()).ToList();

			// get an input that is not used yet
			var newInput = availableInputs.Where(input => !usedInputs.Any(usedInput => usedInput?.Id == input.Id)).FirstOrDefault();
			// if all inputs are used, use the last one
			if (newInput == null)
			{
				newInput = availableInputs.LastOrDefault();
			}

			// The default distance comes from the output extent's X pixel size and stays 0 when
			// there is no extent.
			double maxDistance = 0;
			var port = m_operation.GetPrimaryOutputPort();
			var extent = port.Extent;
			if (extent != null)
			{
				maxDistance = DistanceUtil.GetDefaultDistance(extent.PixelSize.X);
			}

			var newNode = new CompartmentNode()
			{
				Input = newInput,
				Settings = new()
				{
					MaximumDistance = maxDistance
				}
			};

			AddNode(newNode);
		}

		private void NodeViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(CompartmentNodeViewModel.InputTag))
			{
				var nodeVM = sender as CompartmentNodeViewModel;
				// Hierarchy and states are rebuilt only when InputTag.Updating is zero, while
				// output names are refreshed in every case.
				if (nodeVM == null || nodeVM.InputTag.Updating == 0)
				{
					m_operation.SetCompartmentHierarchy(GetCompartmentHierarchy());

					UpdateInputStates();
				}

				var index = nodeVM is null ? 0 : Nodes.IndexOf(nodeVM);
				if (index == -1)
				{
					// An unknown sender falls back to index 0, which renames the root and
					// everything below it.
					index = 0;
				}
				UpdateOutputNamesRecursively(index);
			}
		}

		private CompartmentNode GetCompartmentHierarchy()
		{
			// Scans backward for the nearest node exactly one level up. For example, with indents
			// [0,1,2,1,2], index 4 gets parent 3. Meeting a shallower indent first returns -1.
			int findParentIndex(int index)
			{
				var parentIndent = Nodes[index].Indent - 1;
				if (parentIndent < 0)
				{
					return -1; // root node does not have a parent
				}

				for (int i = index - 1; i >= 0; i--)
				{
					var testIndent = Nodes[i].Indent;

					if (testIndent == parentIndent)
					{
						return i; // match
					}
					else if (testIndent < parentIndent)
					{
						return -1; // no direct parent found (this is an error)
					}
					// else continue searching
				}

				return -1;
			}

			var nodes = new CompartmentNode[Nodes.Count];
			CompartmentNode? root = null;
			for (int i = 0; i < Nodes.Count; i++)
			{
				var node = Nodes[i];
				// create node
				var newNode = nodes[i] = new CompartmentNode()
				{
					Input = node.InputTag.SelectedInput?.Value,
					Settings = node.Node.Settings
				};

				// root node
				if (node.Indent == 0)
				{
					// If several nodes have indent 0, the last one becomes the returned root.
					root = newNode;
				}
				else
				{
					var parentIndex = findParentIndex(i);
					if (parentIndex >= 0)
					{
						// A node without a parent index is left out of the returned tree.
						nodes[parentIndex].Add(newNode);
					}
				}
			}

			if (root is null)
			{
				throw new NullReferenceException("Root node cannot be null. The node list must contain at least one node with indent level 0.");
			}

			return root;
		}

		/// <summary>
		/// Updates all names of the output of the given node and all descendants.
		/// </summary>
		private void UpdateOutputNamesRecursively(int index)
		{
			var updateIndexes = GetThisAndDescendants(index);
			foreach (var i in updateIndexes)
			{
				UpdateOutputNames(i);
			}
		}

		private void UpdateOutputNames(int index)
		{
			// The array runs from this node up to the root, as GetThisAndAncestorNames yields it.
			var ancestorNames = GetThisAndAncestorNames(index).ToArray();
			bool nameChanged = false;

			var nodeVM = Nodes[index];
			var settings = nodeVM.Node.Settings;
			var outputName = CompartmentNode.BuildOutputName(ancestorNames);
			if (settings.OutputName != outputName)
			{
				nameChanged = true;
				nodeVM.Node.Settings.OutputName = outputName;
			}

			outputName = CompartmentNode.BuildFilteredOutputName(ancestorNames);
			if (settings.FilteredOutputForParentName != outputName)
			{
				nameChanged = true;
				nodeVM.Node.Settings.FilteredOutputForParentName = outputName;
			}

			// The settings are written back through Node.Settings only when one of the two names
			// differed.
			if (nameChanged)
			{
				nodeVM.Node.Settings = settings;
			}
		}

		/// <summary>
		/// Lazily yields the index itself, then the contiguous run after it with greater indent.
		/// For example, with indents [0,1,2,2,1], index 1 gives 1, 2, 3.
		/// </summary>
		private IEnumerable<int> GetThisAndDescendants(int index)
		{
			yield return index;
			var item = Nodes[index];
			for (int i = index + 1; i < Nodes.Count; i++)
			{
				if (Nodes[i].Indent <= item.Indent)
				{
					break; // End of child hierarchy
				}
				yield return i; // Child
			}
		}

		/// <summary>
		/// Returns the names of this and ancestor nodes from this to root.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		private IEnumerable<string> GetThisAndAncestorNames(int index)
		{
			// level starts at int.MaxValue, so the node at index is always yielded. After that,
			// only strictly shallower nodes are yielded, and the loop stops once indent 0 is
			// reached. For example, with indents [0,1,2,1,2], index 4 yields the names at 4, 3 and
			// 0.
			var level = int.MaxValue;
			for (; index >= 0 && level > 0; index--)
			{
				var item = Nodes[index];
				if (item.Indent >= level)
				{
					continue; // skip node, not in ancestor path
				}

				// A node without a selected input contributes an empty name.
				yield return item.InputTag?.SelectedInput?.Name ?? string.Empty;
				level = item.Indent;
			}
		}

		private void OnOperationRenamed(object? sender, EventArgs e)
		{
			// The pipeline handlers marshal to the UI thread through BrowserUI.RunUI, since they
			// touch bound view models.
			BrowserUI.RunUI(UpdateInputList);
		}

		private void OnPipelineConnectionChanged(object? sender, EventArgs e)
		{
			BrowserUI.RunUI(UpdateInputList);
		}

		private void OnPipelineChanged(object? sender, ListChangedEventArgs e)
		{
			BrowserUI.RunUI(() =>
			{
				UpdateInputList();
				UpdateInputStates();
			});
		}

		private void UpdateInputList()
		{
			// While the operation's adapter reports it has executed, the input lists are left
			// untouched.
			if (m_operation is null || m_operation.Adapter.IsExecuted)
			{
				// ignore updates while operation is running
				return;
			}
			// check for new connections from other operations that can be
			// used as inputs
			UpdateAvailableInputsFromPort(m_operation.GetPrimaryInputPort());
			foreach (var node in Nodes)
			{
				// Each node re-selects its tag from its model after the choices are refreshed.
				node.SetInputTagFromNode();
			}
		}

		private void UpdateAvailableInputsFromPort(InputPort port)
		{
			 Nodes.ForEach(node => node.InputTag.UpdateFromPort(port));
		}

		private void ConfigureOutputForNode(CompartmentNodeViewModel? nodeVM)
		{
			if (nodeVM is null)
			{
				return;
			}

			var nodeIndex = Nodes.IndexOf(nodeVM);
			if (nodeIndex < 0)
			{
				return;
			}

			var outputName = CompartmentNode.BuildOutputName(GetThisAndAncestorNames(nodeIndex).ToArray());
			// The last argument marks the root node, which sits at index 0.
			var nodeModel = new EditCompartmentOutputModel(m_experiment, nodeVM.InputTag?.SelectedInput?.Name, nodeVM.Node.Settings, outputName, nodeIndex == 0);

			var children = GetChildren(nodeIndex).ToArray();
			foreach (var child in children)
			{
				// child not configured yet
				if (child.InputTag.SelectedInput == null)
				{
					return;
				}

				// Filtered outputs are added in the same order as children, so the index-wise
				// write-back below pairs each filter with its child.
				nodeModel.FilteredOutputs.Add(new FilteredOutputModel(m_experiment, child.Node.Settings, CompartmentNode.BuildFilteredOutputName([child.InputTag.SelectedInput?.Name, outputName])));
			}

			var dialog = new EditCompartmentOutputDialog()
			{
				DataContext = nodeModel
			};
			dialog.SetMinimumHeight(nodeModel);
			// show dialog to user
			var result = dialog.ShowDialog(true);
			if (result == true)
			{
				nodeVM.Node.Settings.ProvideAsOutput = nodeModel.ProvideAsOutput;
				nodeVM.Node.Settings.OutputName = nodeModel.OutputName;
				nodeVM.Node.Settings.ProvideDistanceAsFeature = nodeModel.StoreDistanceFeature;
				nodeVM.Node.Settings.ProvideOverlapAsFeature = nodeModel.StoreOverlapFeature;
				nodeVM.Node.Settings.ProvideModeTags = nodeModel.ProvideModeTags;

				for (int i = 0; i < children.Length; i++)
				{
					var child = children[i];
					var filter = nodeModel.FilteredOutputs[i];
					child.Node.Settings.ProvideAsFilteredOutputForParent = filter.ProvideAsOutput;
					child.Node.Settings.FilteredOutputForParentName = filter.OutputName;
				}

				// Recomputes HasCustomizedOutput for the new settings.
				UpdateInputStates();
			}
		}

		/// <summary>
		/// Yields only direct children, those exactly one level deeper, within the node's
		/// descendant block.
		/// </summary>
		private IEnumerable<CompartmentNodeViewModel> GetChildren(int index)
		{
			var item = Nodes[index];
			for (int i = index + 1; i < Nodes.Count; i++)
			{
				if (Nodes[i].Indent <= item.Indent)
				{
					break; // End of child hierarchy
				}
				if (Nodes[i].Indent == item.Indent + 1)
				{
					yield return Nodes[i]; // Child
				}
			}
		}
	}
}
