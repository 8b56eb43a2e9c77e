/*
 * Holds the state for choosing a list of inputs: the chosen items, the inputs they can be picked
 * from, count limits, texts and a tooltip. Property setters raise PropertyChanged only on a real
 * change. Changes to the chosen list are handled later through BrowserUI.RunAsync, which
 * re-resolves images, recomputes whether items are removable and recomputes MoreInputsPossible.
 * Changes to the available list recompute MoreInputsPossible and re-announce NoInputText so that
 * views refresh. AddItemCommand and RemoveItemCommand offer the same add and remove operations to
 * command-bound views.
 */
using calnera.analysisui.preferences;
using calnera.analysis.core;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace calnera.analysisui.settings
{
	public class InputSelectionModel
	{
		private readonly BindingList<InputItemModel> m_inputs = new BindingList<InputItemModel>();
		private readonly BindingList<InputIdentifier> m_availableInputs = new BindingList<InputIdentifier>();

		private bool m_allowDuplicates;
		private bool m_canAdd;
		private int m_minimumNumberOfInputs;
		/// <summary>
		/// This starts at 0, so MoreInputsPossible stays false until a maximum above the current
		/// count is set.
		/// </summary>
		private int m_maximumNumberOfInputs;

		private string m_noInputText = "No inputs available";
		private string m_addButtonText = "Add input";
		private string m_toolTip;

		private bool m_supportsWildcards;

		public event PropertyChangedEventHandler PropertyChanged;

		public InputSelectionModel()
		{
			m_inputs.ListChanged += OnInputsListChanged;
			m_availableInputs.ListChanged += OnAvailableInputsChanged;

			AddItemCommand = new RelayCommand(AddItem_Execute);
			RemoveItemCommand = new RelayCommand(RemoveItem_Execute);
		}

		public System.Func<InputIdentifier, Image> InputImageResolver { get; set; }

		public BindingList<InputItemModel> Inputs => m_inputs;

		public BindingList<InputIdentifier> AvailableInputs => m_availableInputs;

		public bool AllowDuplicates
		{
			get => m_allowDuplicates;
			set
			{
				if (m_allowDuplicates != value)
				{
					m_allowDuplicates = value;
					OnPropertyChanged();
					UpdateCanAddItem();
				}
			}
		}

		public string ToolTip
		{
			get => m_toolTip;
			set
			{
				if (m_toolTip != value)
				{
					m_toolTip = value;
					OnPropertyChanged();
				}
			}
		}

		public int MinimumNumberOfInputs
		{
			get => m_minimumNumberOfInputs;
			set
			{
				if (m_minimumNumberOfInputs != value)
				{
					m_minimumNumberOfInputs = value;
					OnPropertyChanged();
					UpdateInputsRemovableState();
				}
			}
		}

		public int MaximumNumberOfInputs
		{
			get => m_maximumNumberOfInputs;
			set
			{
				if (m_maximumNumberOfInputs != value)
				{
					m_maximumNumberOfInputs = value;
					OnPropertyChanged();
					UpdateCanAddItem();
				}
			}
		}

		public bool MoreInputsPossible
		{
			get => m_canAdd;
			private set
			{
				if (m_canAdd != value)
				{
					m_canAdd = value;
					OnPropertyChanged();
				}
			}
		}

		public string NoInputText
		{
			get => m_noInputText;
			set
			{
				if (m_noInputText != value)
				{
					m_noInputText = value;
					OnPropertyChanged();
				}
			}
		}

		public string AddButtonText
		{
			get => m_addButtonText;
			set
			{
				if (m_addButtonText != value)
				{
					m_addButtonText = value;
					OnPropertyChanged();
				}
			}
		}

		public bool SupportsWildcards
		{
			get => m_supportsWildcards;
			set
			{
				if (m_supportsWildcards != value)
				{
					m_supportsWildcards = value;
					OnPropertyChanged();
				}
			}
		}

		public ICommand AddItemCommand { get; }

		public ICommand RemoveItemCommand { get; }

		protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void OnInputsListChanged(object sender, ListChangedEventArgs e)
		{
			// HandleListChanged itself writes Image and RemovableState on each item. Ignoring
			// those item changes keeps it from running again because of its own updates.
			if (e.ListChangedType == ListChangedType.ItemChanged &&
				(e.PropertyDescriptor.Name == nameof(InputItemModel.Image) ||
				e.PropertyDescriptor.Name == nameof(InputItemModel.RemovableState)))
			{
				return;
			}
			BrowserUI.RunAsync(HandleListChanged);
		}

		private void HandleListChanged()
		{
			UpdateInputsImages();
			UpdateInputsRemovableState();
			UpdateCanAddItem();
		}

		private void OnAvailableInputsChanged(object sender, ListChangedEventArgs e)
		{
			UpdateCanAddItem();
			// NoInputText is re-announced so that listeners re-read AvailableInputs, for example
			// to show or hide the no-input label.
			OnPropertyChanged(nameof(NoInputText));
		}

		private void UpdateCanAddItem()
		{
			MoreInputsPossible = CanAddItems();
		}

		private bool CanAddItems()
		{
			// For example, with a maximum of 3 and 3 inputs chosen, nothing more can be added,
			// whatever the other settings.
			if (m_inputs.Count >= m_maximumNumberOfInputs)
				return false;

			if (m_allowDuplicates)
				return true;

			// Channel inputs without the extended-selection preference are limited to their latest
			// versions. With 4 latest versions and 2 of them chosen, 2 < 4 allows another add.
			bool IsExtendedSelection = !m_availableInputs.Any(input => input is ChannelIdentifier) || AnalysisUIPreferences.ExtendedChannelSelection;
			if (!IsExtendedSelection)
			{
				var latestVersions = new LatestCollection(m_availableInputs);
				return m_inputs.Select(input => input.Input).Intersect(latestVersions.Latest).Count() < latestVersions.Count;
			}

			return m_inputs.Count < m_availableInputs.Count;
		}

		private void UpdateInputsImages()
		{
			foreach (var item in Inputs)
			{
				item.Image = InputImageResolver?.Invoke(item.Input);
			}
		}

		private void UpdateInputsRemovableState()
		{
			// One state is set for all items. With a minimum of 1, a single item is Fixed, while
			// two items are both Removable.
			RemovableState state = m_inputs.Count > MinimumNumberOfInputs ? RemovableState.Removable : RemovableState.Fixed;
			for (int i = 0; i < m_inputs.Count; ++i)
			{
				m_inputs[i].RemovableState = state;
			}
		}

		/// <summary>
		/// CanAddItems reads the extended-selection preference but nothing here listens for it, so
		/// this method lets callers trigger the recomputation.
		/// </summary>
		internal void OnExtendedSelectionChanged()
		{
			UpdateCanAddItem();
		}

		/// <summary>
		/// This chooses an input the same way as the control's add button. It sets no Image;
		/// UpdateInputsImages fills that in once the ListChanged handling runs.
		/// </summary>
		private void AddItem_Execute(object parameter)
		{
			IEnumerable<InputIdentifier> inputs = m_inputs.Select(model => model.Input).Where(x => x != null);
			var latestVersions = new LatestCollection(m_availableInputs);
			InputIdentifier input = null;
			if (m_availableInputs.Any(input => input is ChannelIdentifier))
			{
				input = latestVersions.Latest.Except(inputs).FirstOrDefault();
			}
			input ??= m_availableInputs.Except(inputs).FirstOrDefault();

			m_inputs.Add(new InputItemModel(input, latestVersions.IsLatest(input)));
		}

		private void RemoveItem_Execute(object parameter)
		{
			// A parameter that is not an InputItemModel becomes null, and nothing is removed.
			m_inputs.Remove(parameter as InputItemModel);
		}
	}
}
