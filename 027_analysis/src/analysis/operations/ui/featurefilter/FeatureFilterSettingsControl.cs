/*
 * A WinForms settings control that keeps one child control per filter part of a
 * FeatureFilterOperation, in the same order as the parts. SetOperation must run first because it
 * fills the fields the rest of the code uses. Operation FilterParts changes, experiment
 * source-scope changes and feature registry changes all pass through OnFeaturesChanged. That
 * method queues a pass that clears operands whose feature is no longer registered and then
 * rebuilds the child controls. Two counters stop the control from reacting to its own writes, and
 * DisposeSettingsControl undoes the subscriptions.
 */
using calnera.analysis.core;
using calnera.analysis.ui;
using calnera.analysisoperations.filter;
using BrowserControls;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using calnera.objectstore;
using calnera.objectstore.features;

namespace analysis.operations.ui.featurefilter
{
	internal partial class FeatureFilterSettingsControl : UserControl, ISettingsControl, DisposableSettingsControl
	{
		/// <summary>
		/// These fields hold null until SetOperation assigns them.
		/// </summary>
		private FeatureFilterOperation m_operation = null!;
		private Experiment m_experiment = null!;
		private calnera.analysisui.settings.InputSelectionModelAdapter m_inputAdapter = null!;

		/// <summary>
		/// Built once in the constructor and handed to every part control.
		/// </summary>
		private ComparisonItem[] m_comparisonItems;
		private ObjectTypeItem[] m_objectTypeItems = null!;
		/// <summary>
		/// Position i in this list always pairs with filter part i of the operation.
		/// </summary>
		private readonly List<FeatureFilterPartSettingsControl> m_partSettingsControls = new();

		/// <summary>
		/// Non-zero while the UI is being rebuilt or a part is being written into the operation. It
		/// blocks nested rebuilds and HandleFilterPartChanged.
		/// </summary>
		private int m_updateUI;
		/// <summary>
		/// Non-zero while missing features are being cleared. It blocks UI rebuilds and makes
		/// Operation_PropertyChanged ignore the resulting FilterParts change.
		/// </summary>
		private int m_updateOperation;

		public FeatureFilterSettingsControl()
		{
			InitializeComponent();

			m_comparisonItems = ComparisonItem.GetItems(true);
		}

		public void SetOperation(FeatureFilterOperation operation, Experiment experiment)
		{
			if (operation == null)
				throw new ArgumentNullException(nameof(operation));
			if (experiment == null)
				throw new ArgumentNullException(nameof(experiment));

			m_operation = operation;
			m_experiment = experiment;

			m_objectTypeItems = ObjectTypeItem.GetItems();

			UpdateUIControls();

			m_operation.PropertyChanged += Operation_PropertyChanged;

			m_experiment.SourceScopeChanged += Experiment_SourceScopeChanged;

			FeatureRegistry.Instance.FeaturesChanged += OnFeaturesChanged;

			m_inputAdapter = new calnera.analysisui.settings.InputSelectionModelAdapter(
				m_inputs.Model, m_operation.GetPrimaryInputPort(), false);
		}

		private void Operation_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only FilterParts changes that do not come from UpdateOperationForMissingFeatures
			// start a new check.
			if (m_updateOperation == 0 && e.PropertyName == nameof(FeatureFilterOperation.FilterParts))
				OnFeaturesChanged(sender, EventArgs.Empty);
		}

		/// <summary>
		/// Each step checks for null, so this also runs when SetOperation never assigned the
		/// fields.
		/// </summary>
		void DisposableSettingsControl.DisposeSettingsControl()
		{
			if (m_experiment != null)
			{
				m_experiment.SourceScopeChanged -= Experiment_SourceScopeChanged;
				m_experiment = null!;
			}

			if (m_inputAdapter != null)
			{
				m_inputAdapter.Dispose();
				m_inputAdapter = null!;
			}

			FeatureRegistry.Instance.FeaturesChanged -= OnFeaturesChanged;

			if (m_operation != null)
				m_operation.PropertyChanged -= Operation_PropertyChanged;
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);

			// Keeps the add toolstrip's background the same as the control's.
			m_addButtonToolstrip.BackColor = BackColor;
		}

		private void Experiment_SourceScopeChanged(object? sender, EventArgs e)
		{
			OnFeaturesChanged(sender, e);
		}

		private void OnFeaturesChanged(object? sender, EventArgs e)
		{
			// All change notifications end here; the work is queued with RunAsync instead of being
			// run inside the event.
			calnera.BrowserUI.RunAsync(UpdateOperationForMissingFeatures);
		}

		private void UpdateOperationForMissingFeatures()
		{
			if (m_updateOperation > 0)
				return;

			// Assigning FilterParts below raises PropertyChanged; while the counter is raised the
			// handler does not queue this method again.
			m_updateOperation++;

			var parts = m_operation.FilterParts;
			// Any operand whose descriptor id the registry no longer resolves is replaced by an
			// empty FeatureFilterOperand. For example, Feature1 naming a removed feature gets null
			// from GetFeatureDescriptor and is reset, while Feature2 is checked on its own.
			foreach (var part in parts)
			{
				if (part.Feature1 != null)
				{
					var report = FeatureRegistry.Instance.GetFeatureDescriptor(part.Feature1.Descriptor?.Id);
					if (report == null)
						part.Feature1 = new FeatureFilterOperand();
				}

				if (part.Feature2 != null)
				{
					var report = FeatureRegistry.Instance.GetFeatureDescriptor(part.Feature2.Descriptor?.Id);
					if (report == null)
						part.Feature2 = new FeatureFilterOperand();
				}
			}

			// The array is assigned back so the operation raises its change, which the raised
			// counter makes the handler ignore.
			m_operation.FilterParts = parts;

			m_updateOperation--;

			// Called only after the counter drops, because UpdateUIControls returns early while it
			// is non-zero.
			UpdateUIControls();
		}

		void ISettingsControl.InitializeOperation()
		{
			calnera.analysis.ui.SettingsControlGeneralInitializations.ConnectInputPort(m_operation.InputPorts[0], 1, 0);
			calnera.analysis.ui.SettingsControlGeneralInitializations.UpdateObjectColorSettings(
				m_operation.Adapter, ColorMode.RANDOM);

			// Defaults are applied only when part 0 is a Type part and part 1 is a SingleFeature
			// part; otherwise an error is logged and nothing changes.
			if (m_operation.FilterPartCount < 2 ||
				m_operation.FilterParts[0].Mode != FeatureFilterMode.Type ||
				m_operation.FilterParts[1].Mode != FeatureFilterMode.SingleFeature)
			{
				Microsoft.Extensions.Logging.LogManager.GetLogger("FeatureFilterSettingsControl").Error("Required filter parts not found.");
				return;
			}

			var inputObjectTypes = m_operation.GetPrimaryInputPort().GetInputObjectTypes();
			// A default feature is chosen only when the primary input has exactly one object type;
			// with none or several, the operation is left as it is.
			if (inputObjectTypes.Length == 1)
			{
				IFeatureDescriptor<IFeature> descriptor;
				int channel = 0;
				// Each of three listed types picks its own descriptor; the structure descriptor
				// uses channel 4, and any other type falls back to the plane descriptor with
				// channel 2.
				switch (inputObjectTypes[0])
				{
					case 40:
						descriptor = FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.track.length");
						break;
					case 50:
						descriptor = FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.neuron.structure");
						channel = 4;
						break;
					case 30:
						descriptor = FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.volume");
						break;
					default:
						descriptor = FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.plane");
						channel = 2;
						break;
				}
				m_operation.SetFeature(2, descriptor, channel);
			}
		}

		public void UpdateUIControls(SettingsControlChanges changes)
		{
			// Calls arriving during a rebuild or while the operation is running are dropped.
			if (m_updateUI > 0 || m_operation.Adapter.State == OperationState.Running)
				return;

			UpdateUIControls();
		}

		private void UpdateUIControls()
		{
			calnera.BrowserUI.RunUI(() =>
			{
				// The guards are checked inside the delegate so they reflect the state at the time
				// it runs.
				if (m_operation == null || m_updateOperation > 0 || m_updateUI > 0)
					return;

				m_updateUI++;

				// Surplus controls are removed from the front, and the loop below then reassigns
				// every part by index. With 3 controls and 2 parts, control 0 goes, and the old
				// controls 1 and 2 receive parts 0 and 1.
				while (m_partSettingsControls.Count < m_operation.FilterPartCount)
					AddPartControl();

				while (m_partSettingsControls.Count > m_operation.FilterPartCount)
					RemovePartControl(0);

				byte selectedObjectType = m_operation.GetSelectedObjectType();
				// Combines the tag names from both GetTagNames calls; Union drops duplicates.
				string[] tagNames = calnera.analysisui.ObjectTagSource.GetTagNames(m_experiment, false).Union(calnera.analysisui.ObjectTagSource.GetTagNames(m_experiment, true)).ToArray();

				for (int i = 0; i < m_operation.FilterPartCount; i++)
				{
					FeatureFilterPartSettingsControl control = m_partSettingsControls[i];
					// The first part never shows a remove button, and with one part none does;
					// every part except the last gets a bottom border.
					control.RemoveButtonVisible = i > 0 && m_partSettingsControls.Count > 1;
					control.AvailableTags = tagNames;
					control.FilterPart = m_operation.GetFilterPart(i);
					control.ShowBottomBorder = (i < m_operation.FilterPartCount - 1);
					control.SelectedObjectType = selectedObjectType;
				}

				m_updateUI--;
			});
		}

		private void AddPartControl()
		{
			FeatureFilterPartSettingsControl control = new FeatureFilterPartSettingsControl();
			control.Experiment = m_experiment;
			control.ComparisonModes = m_comparisonItems;
			control.ObjectTypes = m_objectTypeItems;
			control.SelectedObjectType = m_operation.GetSelectedObjectType();
			control.Dock = DockStyle.Top;
			m_partsPanel.Controls.Add(control);

			control.FilterPartChanged += HandleFilterPartChanged;
			control.RemoveClicked += HandleRemoveClicked;

			m_partSettingsControls.Add(control);
		}

		/// <summary>
		/// Events are unhooked before Dispose, and the new last control loses its bottom border.
		/// </summary>
		private void RemovePartControl(int index)
		{
			FeatureFilterPartSettingsControl control = m_partSettingsControls[index];
			m_partsPanel.Controls.Remove(control);

			control.FilterPartChanged -= HandleFilterPartChanged;
			control.RemoveClicked -= HandleRemoveClicked;

			m_partSettingsControls.Remove(control);

			control.Dispose();

			if (m_partSettingsControls.Count > 0)
				m_partSettingsControls[m_partSettingsControls.Count - 1].ShowBottomBorder = false;
		}

		private void m_addFilterButton_Click(object sender, EventArgs e)
		{
			if (m_operation == null)
				return;

			m_operation.AddPart(FeatureFilterMode.SingleFeature);
		}

		private void m_addRatioButton_Click(object sender, EventArgs e)
		{
			if (m_operation == null)
				return;

			m_operation.AddPart(FeatureFilterMode.Ratio);
		}

		private void m_addTagsButton_Click(object sender, EventArgs e)
		{
			if (m_operation == null)
				return;

			m_operation.AddPart(FeatureFilterMode.Tag);
		}

		private void HandleRemoveClicked(object sender, EventArgs e)
		{
			if (m_operation == null)
				return;

			FeatureFilterPartSettingsControl control = sender as FeatureFilterPartSettingsControl;
			if (control == null)
				return;

			int index = m_partSettingsControls.IndexOf(control);
			if (index < 0)
				return;

			// The child is removed first so that, after RemovePart, the list and the operation
			// have the same part count; the raised counter blocks rebuilds caused by the removal.
			RemovePartControl(index);

			m_updateUI++;

			m_operation.RemovePart(index);

			m_updateUI--;

			// With one part left, its remove button is hidden.
			if (m_partSettingsControls.Count == 1)
			{
				foreach (FeatureFilterPartSettingsControl ctrl in m_partSettingsControls)
					ctrl.RemoveButtonVisible = false;
			}
		}

		private void HandleFilterPartChanged(object sender, EventArgs e)
		{
			if (m_operation == null || m_updateUI > 0)
				return;

			FeatureFilterPartSettingsControl control = sender as FeatureFilterPartSettingsControl;
			if (control == null)
				return;

			int index = m_partSettingsControls.IndexOf(control);
			if (index < 0)
				return;

			m_updateUI++;

			m_operation.SetFilterPart(index, control.FilterPart);

			m_updateUI--;

			// A change to the first part repeats the missing-feature pass, whose rebuild reapplies
			// GetSelectedObjectType and the tag names to every part control.
			if (index == 0)
				OnFeaturesChanged(sender, e);
		}
	}
}
