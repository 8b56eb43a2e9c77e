/*
 * View model for the tracing preferences, bound to the tracing control. The constructor loads
 * colors and the branch-depth gradient from ObjectStyleDefaults and the show-points flag from
 * TracePreferences. ResetValues puts fixed values into the model only, and nothing is stored until
 * SaveSettings writes everything back and raises ObjectStyleDefaults' change notification. Colors
 * cross between System.Drawing and WPF types channel by channel. Every property setter raises
 * PropertyChanged only when the value actually differs.
 */
using calnera.browser.gradients;
using calnera.objectstore.styles;

using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.traces.preferences
{
	public class TracingPreferencesModel : PropertyChangedModel, IDisposable
	{
		Color somaColor;
		public Color SomaColor
		{
			get => somaColor;
			set
			{
				if (somaColor != value)
				{
					somaColor = value;
					OnPropertyChanged();
				}
			}
		}

		Color branchingNodeColor;
		public Color BranchingNodeColor
		{
			get => branchingNodeColor;
			set
			{
				if (branchingNodeColor != value)
				{
					branchingNodeColor = value;
					OnPropertyChanged();
				}
			}
		}

		Color endNodeColor;
		public Color EndNodeColor
		{
			get => endNodeColor;
			set
			{
				if (endNodeColor != value)
				{
					endNodeColor = value;
					OnPropertyChanged();
				}
			}
		}

		Color startNodeColor;
		public Color StartNodeColor
		{
			get => startNodeColor;
			set
			{
				if (startNodeColor != value)
				{
					startNodeColor = value;
					OnPropertyChanged();
				}
			}
		}

		Color edgeColor;
		public Color EdgeColor
		{
			get => edgeColor;
			set
			{
				if (edgeColor != value)
				{
					edgeColor = value;
					OnPropertyChanged();
				}
			}
		}

		Color secondaryEdgeColor;
		public Color SecondaryEdgeColor
		{
			get => secondaryEdgeColor;
			set
			{
				if (secondaryEdgeColor != value)
				{
					secondaryEdgeColor = value;
					OnPropertyChanged();
				}
			}
		}

		Color spineColor;
		public Color SpineColor
		{
			get => spineColor;
			set
			{
				if (spineColor != value)
				{
					spineColor = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Index into gradients, not a gradient id; -1 means no entry matched.
		/// </summary>
		int selectedGradient;
		public int SelectedGradient
		{
			get => selectedGradient;
			set
			{
				if (selectedGradient != value)
				{
					selectedGradient = value;
					OnPropertyChanged();
				}
			}
		}

		bool showPointsForSelectedTrace;
		public bool ShowPointsForSelectedTrace
		{
			get => showPointsForSelectedTrace;
			set
			{
				if (showPointsForSelectedTrace != value)
				{
					showPointsForSelectedTrace = value;
					OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Copied once from the registry when the model is built, so a saved index refers to this
		/// same list even if the registry changes later.
		/// </summary>
		List<GradientDescriptor> gradients = new List<GradientDescriptor>(Browser.GradientRegistry.Gradients);
		public List<GradientDescriptor> Gradients => gradients;

		public ICommand ResetValuesCommand { get; private set; }

		public TracingPreferencesModel()
		{
			SomaColor = ConvertFromDrawingColor(ObjectStyleDefaults.SomaColor);
			BranchingNodeColor = ConvertFromDrawingColor(ObjectStyleDefaults.BranchingNodeColor);
			EndNodeColor = ConvertFromDrawingColor(ObjectStyleDefaults.EndNodeColor);
			StartNodeColor = ConvertFromDrawingColor(ObjectStyleDefaults.StartNodeColor);
			EdgeColor = ConvertFromDrawingColor(ObjectStyleDefaults.EdgeColor);
			SecondaryEdgeColor = ConvertFromDrawingColor(ObjectStyleDefaults.SecondaryEdgeColor);
			SpineColor = ConvertFromDrawingColor(ObjectStyleDefaults.SpineColor);
			ShowPointsForSelectedTrace = TracePreferences.ShowPointsOfSelectedTrace;
			// FindIndex gives -1 when the stored gradient id is not in the list, and SaveSettings
			// then leaves the stored gradient alone.
			SelectedGradient = gradients.FindIndex(g => g.Id == ObjectStyleDefaults.ColorByBranchDepthGradient);
			ResetValuesCommand = new RelayCommand(ResetValues);
		}

		/// <summary>
		/// These are fixed ARGB values and a fixed gradient id, not the stored defaults. They
		/// appear in the bound controls at once but are lost unless SaveSettings runs.
		/// </summary>
		void ResetValues(object param)
		{
			SomaColor = ConvertFromDrawingColor(System.Drawing.Color.FromArgb(-11629313));
			BranchingNodeColor = ConvertFromDrawingColor(System.Drawing.Color.FromArgb(-45313));
			EndNodeColor = ConvertFromDrawingColor(System.Drawing.Color.FromArgb(-8388786));
			StartNodeColor = ConvertFromDrawingColor(System.Drawing.Color.FromArgb(-11599873));
			EdgeColor = ConvertFromDrawingColor(System.Drawing.Color.FromArgb(-32946));
			SecondaryEdgeColor = ConvertFromDrawingColor(System.Drawing.Color.FromArgb(-178));
			SpineColor = ConvertFromDrawingColor(System.Drawing.Color.FromArgb(-588796));
			ShowPointsForSelectedTrace = true;
			// If this gradient is not registered, the index becomes -1 and saving keeps the
			// previously stored gradient.
			SelectedGradient = gradients.FindIndex(g => g.Id == new Guid("{6C0E7CAC-78E4-495B-9387-EBA6632777D4}"));
		}

		public void SaveSettings()
		{
			ObjectStyleDefaults.SomaColor = ConvertToDrawingColor(SomaColor);
			ObjectStyleDefaults.BranchingNodeColor = ConvertToDrawingColor(BranchingNodeColor);
			ObjectStyleDefaults.EndNodeColor = ConvertToDrawingColor(EndNodeColor);
			ObjectStyleDefaults.StartNodeColor = ConvertToDrawingColor(StartNodeColor);
			ObjectStyleDefaults.EdgeColor = ConvertToDrawingColor(EdgeColor);
			ObjectStyleDefaults.SecondaryEdgeColor = ConvertToDrawingColor(SecondaryEdgeColor);
			ObjectStyleDefaults.SpineColor = ConvertToDrawingColor(SpineColor);

			TracePreferences.ShowPointsOfSelectedTrace = ShowPointsForSelectedTrace;

			// With no gradient chosen (-1) the stored gradient is kept.
			if (selectedGradient >= 0)
				ObjectStyleDefaults.ColorByBranchDepthGradient = gradients[selectedGradient].Id;

			// Raised once after all assignments, so listeners see the complete new set rather than
			// each change on its own.
			ObjectStyleDefaults.RaiseChanged();
		}

		/// <summary>
		/// Nothing to release; the preference page calls this when it closes.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Alpha and each channel are copied unchanged, so converting a color there and back gives
		/// the same value.
		/// </summary>
		Color ConvertFromDrawingColor(System.Drawing.Color color)
		{
			return Color.FromArgb(color.A, color.R, color.G, color.B);
		}

		System.Drawing.Color ConvertToDrawingColor(Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
