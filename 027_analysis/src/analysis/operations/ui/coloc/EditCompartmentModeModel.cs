/*
 * Holds a working copy of a node's modes, overlap and maximum distance for the mode dialog,
 * without writing anything back into the settings it was built from. Callers read Modes, Overlap
 * and MaxDistance afterward. The overlap fraction is kept as a rounded whole percentage, and
 * IsValid tracks whether at least one mode flag is set.
 */
using System;
using calnera.analysisoperations.coloc;
using Vision.Wpf.Controls;

namespace analysis.operations.ui.coloc
{
	internal class EditCompartmentModeModel : PropertyChangedModel
	{
		public EditCompartmentModeModel(string? inputShortName, CompartmentNodeSettings settings)
		{
			Title = "Edit Input " + inputShortName;
			m_modes = settings.Modes;
			// Rounds to whole percent; for example, 0.456 becomes 46, so Overlap later returns
			// 0.46.
			m_overlap = (int)Math.Round(settings.Overlap * 100);
			m_maxDistance = settings.MaximumDistance;

			Validate();
		}

		public string Title { get; }

		private CompartmentMode m_modes;
		public CompartmentMode Modes
		{
			get
			{
				return m_modes;
			}
		}

		private int m_overlap;
		public double Overlap
		{
			get
			{
				return m_overlap / 100.0d;
			}
		}

		public bool InsideChecked
		{
			get
			{
				return m_modes.HasFlag(CompartmentMode.Inside);
			}
			set
			{
				if (InsideChecked != value)
				{
					// XOR toggles the flag, and the inequality check above ensures it flips only
					// when the requested state differs.
					m_modes ^= CompartmentMode.Inside;
					OnPropertyChanged(nameof(InsideChecked));
					Validate();
				}
			}
		}

		public bool IntersectingChecked
		{
			get
			{
				return m_modes.HasFlag(CompartmentMode.Intersecting);
			}
			set
			{
				if (IntersectingChecked != value)
				{
					m_modes ^= CompartmentMode.Intersecting;
					OnPropertyChanged(nameof(IntersectingChecked));
					Validate();
				}
			}
		}

		public bool CloseChecked
		{
			get
			{
				return m_modes.HasFlag(CompartmentMode.Close);
			}
			set
			{
				if (CloseChecked != value)
				{
					m_modes ^= CompartmentMode.Close;
					OnPropertyChanged(nameof(CloseChecked));
					Validate();
				}
			}
		}

		public int OverlapAsPercentage
		{
			get
			{
				return m_overlap;
			}
			set
			{
				if (m_overlap != value)
				{
					m_overlap = value;
					OnPropertyChanged(nameof(OverlapAsPercentage));
				}
			}
		}

		private double m_maxDistance;
		public double MaxDistance
		{
			get
			{
				return m_maxDistance;
			}
			set
			{
				if (m_maxDistance != value)
				{
					m_maxDistance = value;
					OnPropertyChanged(nameof(MaxDistance));
				}
			}
		}

		private bool m_isValid;
		public bool IsValid
		{
			get
			{
				return m_isValid;
			}
			private set
			{
				if (m_isValid != value)
				{
					m_isValid = value;
					OnPropertyChanged(nameof(IsValid));
				}
			}
		}

		private void Validate()
		{
			// Validation runs only on mode changes. Overlap and distance edits do not affect
			// IsValid.
			IsValid = m_modes != 0;
		}
	}
}
