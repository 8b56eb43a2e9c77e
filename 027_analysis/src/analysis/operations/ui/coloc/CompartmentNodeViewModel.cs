/*
 * Presents one CompartmentNode to a WPF view. It exposes bindable flags for moving, removing and
 * customizing output, the node's depth as Indent, and three booleans that mirror the compartment
 * mode flags in the node's settings. Input selection goes through an InputTagAdapter, and its
 * SelectedInput changes are written into Node.Input. The configure command edits Node.Settings
 * through a modal dialog. The four required commands must be set by the creator, and Dispose
 * detaches the adapter's PropertyChanged handler.
 */
using System;
using System.Windows.Input;
using calnera.analysis.core;
using calnera.analysisoperations.coloc;
using calnera.browser;
using Vision.Wpf.Controls;

namespace analysis.operations.ui.coloc
{
	internal class CompartmentNodeViewModel : PropertyChangedModel, IDisposable
	{
		public CompartmentNodeViewModel(CompartmentNode node)
		{
			ConfigureCompartment = RelayCommand.Create(ConfigureCompartmentsExecute);

			Node = node;
			// Setting Indent through the property also raises ConfigurePossible, which is false
			// only at depth 0.
			Indent = Node.GetDepth();
			InputTag = new InputTagAdapter();
			InputTag.PropertyChanged += InputTagPropertyChanged;
			// The mode booleans start from the stored flags; for example, Modes holding Inside and
			// Close makes those two true and Intersecting false.
			SetCompartmentMode(node.Settings.Modes);
		}

		public bool CanMoveRight
		{
			get { return m_canMoveRight; }
			set { SetProperty(ref m_canMoveRight, value); }
		}

		public bool CanMoveLeft
		{
			get { return m_canMoveLeft; }
			set { SetProperty(ref m_canMoveLeft, value); }
		}

		public bool HasCustomizedOutput
		{
			get { return m_hasCustomizedOutput; }
			set { SetProperty(ref m_hasCustomizedOutput, value); }
		}

		public bool CanCustomizeOutput
		{
			get { return m_canCustomizeOutput; }
			set { SetProperty(ref m_canCustomizeOutput, value); }
		}

		public bool CanRemove
		{
			get { return m_canRemove; }
			set { SetProperty(ref m_canRemove, value); }
		}

		/// <summary>
		/// A node at depth 0 cannot be configured; any deeper node can.
		/// </summary>
		public bool ConfigurePossible { get => Indent != 0; }

		public required ICommand EditOutput { get; init; }

		public required ICommand MoveRight { get; init; }

		public required ICommand MoveLeft { get; init; }

		public required ICommand RemoveInput { get; init; }

		public ICommand ConfigureCompartment { get; }

		public bool CompartmentModeInside
		{
			get { return m_compartmentModeInside; }
			private set { SetProperty(ref m_compartmentModeInside, value); }
		}

		public bool CompartmentModeIntersecting
		{
			get { return m_compartmentModeIntersecting; }
			private set { SetProperty(ref m_compartmentModeIntersecting, value); }
		}

		/// <summary>
		/// True if touching is included
		/// </summary>
		public bool CompartmentModeClose
		{
			get { return m_compartmentModeClose; }
			private set { SetProperty(ref m_compartmentModeClose, value); }
		}

		public InputTagAdapter InputTag { get; }

		public int Indent
		{
			get { return m_indent; }
			set
			{
				SetProperty(ref m_indent, value);
				OnPropertyChanged(nameof(ConfigurePossible));
			}
		}

		public void SetInputTagFromNode()
		{
			// Fills the adapter from Node.Input only when nothing is selected yet, so an existing
			// selection is never overwritten.
			if (InputTag.SelectedInput == null)
			{
				InputTag.SelectedInput = InputTag.FindInputByID(Node.Input?.Id);
			}
		}

		public void Dispose()
		{
			// Without this, the adapter's event keeps a reference to this view model through the
			// handler delegate.
			InputTag?.PropertyChanged -= InputTagPropertyChanged;
		}

		internal CompartmentNode Node { get; }

		private void ConfigureCompartmentsExecute()
		{
			EditCompartmentModeModel model = new EditCompartmentModeModel(InputTag.SelectedInput?.Name, Node.Settings);
			EditCompartmentModeDialog dialog = new EditCompartmentModeDialog { DataContext = model };
			// GetValueOrDefault treats a null dialog result as cancel. Only an accepted dialog
			// writes Modes, Overlap and MaxDistance back and refreshes the mode booleans.
			if (dialog.ShowDialog(true).GetValueOrDefault())
			{
				Node.Settings.Modes = model.Modes;
				Node.Settings.Overlap = model.Overlap;
				Node.Settings.MaximumDistance = model.MaxDistance;
				SetCompartmentMode(model.Modes);
			}
		}

		private void SetCompartmentMode(CompartmentMode mode)
		{
			CompartmentModeClose = mode.HasFlag(CompartmentMode.Close);
			CompartmentModeInside = mode.HasFlag(CompartmentMode.Inside);
			CompartmentModeIntersecting = mode.HasFlag(CompartmentMode.Intersecting);
		}

		private void InputTagPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(InputTag.SelectedInput))
			{
				// Clearing the selection leaves Node.Input as it was; a new selection replaces it
				// with an InputId built from the selected id and null.
				if (InputTag.SelectedInput != null)
				{
					Node.Input = new InputId(InputTag.SelectedInput.Value.Id, null);
				}
				// Raised for the whole InputTag, so bindings that read through the adapter are
				// re-evaluated.
				OnPropertyChanged(nameof(InputTag));
			}
		}

		private bool m_canMoveRight;
		private bool m_canMoveLeft;
		private bool m_hasCustomizedOutput;
		private bool m_canCustomizeOutput;
		private bool m_canRemove;
		private bool m_compartmentModeInside;
		private bool m_compartmentModeIntersecting;
		private bool m_compartmentModeClose;
		private int m_indent;
	}
}
