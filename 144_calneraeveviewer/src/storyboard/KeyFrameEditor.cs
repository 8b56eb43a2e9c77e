/*
 * Keeps the controls and the assigned Keyframe in step in both directions. Assigning Model
 * subscribes to the keyframe's PropertyChanged and reloads the controls from it, and user edits
 * are written back to the keyframe. Each of the four interpolation properties is shown as a
 * checkbox, which switches it on or off, paired with a combo that picks its mode. During a reload
 * an update counter is raised, so the checkbox and combo handlers ignore the change events the
 * reload itself fires.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace calnera.eveviewer.storyboard
{
	internal partial class KeyFrameEditor : UserControl
	{
		private Keyframe m_model;
		private int m_suspendUpdate;

		public KeyFrameEditor()
		{
			InitializeComponent();
			// The range is set before the handler is attached: raising Minimum from the designer's
			// 0 to 0.01 moves the value and raises ValueChanged while no model is set yet.
			m_durationValue.Minimum = 0.01m;
			m_durationValue.Maximum = 3600;
			m_durationValue.DecimalPlaces = 2;
			m_durationValue.ValueChanged += m_durationValue_ValueChanged;

			// Every combo gets the same five entries, whose order must match the index switches in
			// SetComboValue and GetComboValue.
			InitCombo(m_frameCombo);
			InitCombo(m_cameraCombo);
			InitCombo(m_opacityCombo);
			InitCombo(m_slicesCombo);
		}

		public Keyframe Model
		{
			set
			{
				if (m_model != value)
				{
					if (m_model != null)
						m_model.PropertyChanged -= OnModelPropertyChanged;
			
					m_model = value;

					if (m_model != null)
						m_model.PropertyChanged += OnModelPropertyChanged;
				}
								
				// Runs even when the same keyframe is assigned again, so reassigning forces a
				// reload; a null value disables the whole editor.
				OnModelPropertyChanged(value, new PropertyChangedEventArgs(null));
			}
			get { return m_model; }
		}

		public decimal MaxFrameValue
		{
			set { m_frameValue.Maximum = value; }
			get { return m_frameValue.Maximum; }
		}

		private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (m_model == null)
			{
				Enabled = false;
				return;
			}

			Enabled = true;
			BeginUpdate();
			// The box shows 1-based timepoints and is clamped to its range, e.g. Maximum 10 and
			// Timepoint 12 gives 13, shown as 10.
			m_frameValue.Value = Math.Min(m_frameValue.Maximum, Math.Max(m_frameValue.Minimum, m_model.Bookmark.Timepoint + 1));
			SetComboValue(m_cameraCheckbox, m_cameraCombo, m_model.CameraMode);
			SetComboValue(m_frameCheckbox, m_frameCombo, m_model.FrameMode);
			SetComboValue(m_opacityCheckbox, m_opacityCombo, m_model.OpacityMode);
			SetComboValue(m_slicesCheckbox, m_slicesCombo, m_model.SlicesMode);
			m_durationValue.Enabled = m_model.TransitionEnabled;
			m_durationValue.Value = (decimal)m_model.DurationSeconds;
			EndUpdate();
		}

		private void m_frameValue_ValueChanged(object sender, EventArgs e)
		{
			// Converts back to 0-based: a displayed 5 stores Timepoint 4.
			if (m_model != null)
				m_model.Bookmark.Timepoint = decimal.ToInt32(m_frameValue.Value) - 1;
		}

		private void m_durationValue_ValueChanged(object sender, EventArgs e)
		{
			m_model.DurationSeconds = decimal.ToDouble(m_durationValue.Value);
		}

		private void InitCombo(ComboBox combobox)
		{
			combobox.Items.AddRange(new string[]
			{
				"Hold",
				"Linear",
				"Accelerated",
				"Decelerated",
				"Acc-/Decelerated",
			});
		}

		/// <summary>
		/// Any mode other than the five listed, None included, clears the combo selection with
		/// index -1.
		/// </summary>
		private void SetComboValue(CheckBox checkbox, ComboBox combobox, InterpolationMode value)
		{
			if (checkbox != null)
			{
				checkbox.Checked = value != InterpolationMode.None;
				checkbox.Enabled = !m_model.TransitionRequired;
			}

			if (combobox != null)
			{
				combobox.Enabled = m_model.TransitionEnabled && (value != InterpolationMode.None);

				switch (value)
				{
					case InterpolationMode.Hold:
						combobox.SelectedIndex = 0;
						break;
					case InterpolationMode.Linear:
						combobox.SelectedIndex = 1;
						break;
					case InterpolationMode.Accelerated:
						combobox.SelectedIndex = 2;
						break;
					case InterpolationMode.Decelerated:
						combobox.SelectedIndex = 3;
						break;
					case InterpolationMode.EaseInEaseOut:
						combobox.SelectedIndex = 4;
						break;
					default:
						combobox.SelectedIndex = -1;
						break;
				}
			}
		}

		private InterpolationMode GetComboValue(object sender, CheckBox checkbox, ComboBox combobox)
		{
			// Ticking the checkbox itself starts at Linear, whatever the combo shows, since after
			// None the combo may have no selection.
			if ((sender == checkbox) && checkbox.Checked)
				return InterpolationMode.Linear;

			if (!checkbox.Checked)
				return InterpolationMode.None;

			switch (combobox.SelectedIndex)
			{
				case 0:
					return InterpolationMode.Hold;
				case 1:
					return InterpolationMode.Linear;
				case 2:
					return InterpolationMode.Accelerated;
				case 3:
					return InterpolationMode.Decelerated;
				case 4:
					return InterpolationMode.EaseInEaseOut;
				default:
					return InterpolationMode.None;
			}
		}

		private void OnCameraEdit(object sender, EventArgs e)
		{
			// Skips the events OnModelPropertyChanged raises while filling the controls, which
			// would otherwise write half-loaded values back to the model.
			if (SuspendUpdate)
				return;

			m_model.CameraMode = GetComboValue(sender, m_cameraCheckbox, m_cameraCombo);
		}

		private void OnFrameEdit(object sender, EventArgs e)
		{
			if (SuspendUpdate)
				return;

			m_model.FrameMode = GetComboValue(sender, m_frameCheckbox, m_frameCombo);
		}

		private void OnOpacityEdit(object sender, EventArgs e)
		{
			if (SuspendUpdate)
				return;

			m_model.OpacityMode = GetComboValue(sender, m_opacityCheckbox, m_opacityCombo);
		}

		private void OnSlicesEdit(object sender, EventArgs e)
		{
			if (SuspendUpdate)
				return;

			m_model.SlicesMode = GetComboValue(sender, m_slicesCheckbox, m_slicesCombo);
		}

		private void BeginUpdate()
		{
			// A counter rather than a flag allows nested updates; every BeginUpdate must be paired
			// with EndUpdate, or the edit handlers stay muted.
			System.Threading.Interlocked.Increment(ref m_suspendUpdate);
		}

		private void EndUpdate()
		{
			System.Threading.Interlocked.Decrement(ref m_suspendUpdate);
		}

		private bool SuspendUpdate
		{
			get { return m_suspendUpdate > 0; }
		}
	}
}
