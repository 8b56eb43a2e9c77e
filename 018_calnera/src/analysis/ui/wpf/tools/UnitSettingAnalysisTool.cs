/*
 * Lets the user set a unit-valued setting by measuring a figure drawn with the mouse on the
 * viewer. The selected dimensionality picks the figure: an unfilled line for diameter, and a
 * filled figure for area or volume. The base class drives InitMeasure, UpdateMeasure and
 * FinishMeasure in turn. FinishMeasure computes the figure's size in micrometre units and writes
 * it to a single-value property, either directly or through a sign menu, or to a range property
 * through a lower/upper menu, and then resets the figure.
 */
using System;
using System.Windows.Forms;

using calnera.browser;
// using calnera.browser.viewer; (no such namespace; nothing of it is used here)

using calnera.analysis.utils;
using calnera.analysis.ui;
using calnera.analysis.ui.utils;
using calnera.analysis.ui.figures;
using calnera.analysis.ui.wpf.tools;

namespace calnera.analysis.ui.wpf.tools
{
	public class UnitSettingAnalysisTool : MeasureAnalysisToolBase<UnitSettingToolModel>
	{
		protected override bool IsButtonAllowed(MouseButtons button)
		{
			// A right-button measurement reaches UpdateProperty as the alternate button, which can
			// offer a choice of sign.
			return button == MouseButtons.Left || button == MouseButtons.Right;
		}

		protected override bool PointModeFinished()
		{
			switch (ToolModel.Property.SelectedDimensionality)
			{
				case UnitType.Area:
					// For area this is true only when the last point lies within MinDragDistance
					// of the first. For diameter, volume and any other type it is always true.
					return DrawingUtils.Distance(FirstPoint, LastPoint) < MinDragDistance;
				case UnitType.Diameter:
				case UnitType.Volume:
				default:
					return true;
			}
		}

		protected override void InitMeasure(MouseEventArgs e)
		{
			switch (ToolModel.Property.SelectedDimensionality)
			{
				case UnitType.Diameter:
					MeasureFigure.FigureType = MeasureFigureType.Diameter;
					break;

				case UnitType.Area:
					MeasureFigure.FigureType = MeasureFigureType.Area;
					break;

				case UnitType.Volume:
					MeasureFigure.FigureType = MeasureFigureType.Volume;
					break;
			}

			// Only diameter is drawn without fill.
			MeasureFigure.Fill = ToolModel.Property.SelectedDimensionality != UnitType.Diameter;

			base.InitMeasure(e);
		}

		protected override void UpdateMeasure(MouseEventArgs e, bool inMotion)
		{
			base.UpdateMeasure(e, inMotion);

			// DragMode follows the base class mode on every update.
			if (m_mode == ToolMode.Drag)
				MeasureFigure.DragMode = true;
			else
				MeasureFigure.DragMode = false;

			switch (ToolModel.Property.SelectedDimensionality)
			{
				case UnitType.Diameter:
					ReplaceLastPointOfFigure(MeasureFigure, e.Location);
					UpdateLineMeasureFigure(MeasureFigure, m_viewerAdapter, 0.0, double.PositiveInfinity, 1.0, false);
					break;

				case UnitType.Area:
					// For area, each drag step or non-motion event adds a vertex, while plain
					// motion in point mode only moves the last vertex.
					if (m_mode == ToolMode.Drag || !inMotion)
						AddPointToFigure(MeasureFigure, e.Location);
					else
						ReplaceLastPointOfFigure(MeasureFigure, e.Location);
					UpdateAreaMeasureFigure(MeasureFigure, m_viewerAdapter);
					break;

				case UnitType.Volume:
					ReplaceLastPointOfFigure(MeasureFigure, e.Location);
					UpdateVolumeMeasureFigure(MeasureFigure, m_viewerAdapter);
					break;
			}

			FeedbackLayer.update();
		}

		protected override void FinishMeasure(MouseEventArgs e)
		{
			// Stays 0 for any dimensionality outside the three cases below.
			double value = 0.0;

			switch (ToolModel.Property.SelectedDimensionality)
			{
				case UnitType.Diameter:
					value = CalculateLengthInMicroMeters(MeasureFigure, m_viewerAdapter);
					break;

				case UnitType.Area:
					value = CalculateAreaInSquareMicroMeters(MeasureFigure, m_viewerAdapter);
					break;

				case UnitType.Volume:
					value = CalculateVolumeInCubicMicroMeters(MeasureFigure, m_viewerAdapter);
					break;
			}

			// If the property is neither type, the value is dropped and only the figure is reset.
			if (ToolModel.Property is UnitSettingPropertyModel unitProperty)
				UpdateProperty(unitProperty, value, e.Button != MouseButtons.Left);
			else if (ToolModel.Property is UnitRangeSettingPropertyModel unitRangeProperty)
				UpdateRangeProperty(unitRangeProperty, value);
			
			// Runs before any menu item can be clicked, so the menu handlers rely on the captured
			// value, not on the figure.
			CleanupFigure();
		}


		protected override void CleanupFigure()
		{
			m_mode = ToolMode.Init;
			MeasureFigure.Points = null;
			MeasureFigure.Text = string.Empty;
			MeasureFigure.Visible = false;
			FeedbackLayer.update();
		}

		#region "private methods"

		private void UpdateProperty(UnitSettingPropertyModel unitProperty, double value, bool alternateButton)
		{
			UnitType unitType = unitProperty.SelectedDimensionality;

			// The value is assigned directly unless negatives are allowed and a non-left button
			// finished the measure. For example, a right-button 12.5 on such a property opens a
			// menu offering 12.5 and -12.5.
			if (!unitProperty.AllowsNegativeValues || !alternateButton)
			{
				unitProperty.Value = new UnitSetting { Type = unitType, Value = value };
				return;
			}

			ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
			contextMenuStrip.ShowCheckMargin = false;
			contextMenuStrip.ShowImageMargin = false;

			var positivValue = UnitConverter.AsUnitValue(unitType, value);
			contextMenuStrip.Items.Add(new ToolStripMenuItem(
				text: $"Set {positivValue.GetFormatedStringValue("G5")} as value",
				image: null,
				onClick: (object s, System.EventArgs a) => { unitProperty.Value = new UnitSetting { Type = unitType, Value = value }; }));

			var negativValue = UnitConverter.AsUnitValue(unitType, -value);
			contextMenuStrip.Items.Add("-");
			contextMenuStrip.Items.Add(new ToolStripMenuItem(
				text: $"Set {negativValue.GetFormatedStringValue("G5")} as value",
				image: null,
				onClick: (object s, System.EventArgs a) => { unitProperty.Value = new UnitSetting { Type = unitType, Value = -value }; }));

			// The menu opens at the last point relative to MouseControl, and the property changes
			// only when an item is clicked.
			contextMenuStrip.Show(MouseControl, LastPoint);
		}

		/// <summary>
		/// Always shows a menu, and each choice keeps the range ordered. For example, with the
		/// range [2, 10] and 15 measured, choosing lower gives [15, 15] and choosing upper gives
		/// [2, 15].
		/// </summary>
		private void UpdateRangeProperty(UnitRangeSettingPropertyModel unitRangeProperty, double value)
		{
			UnitType unitType = unitRangeProperty.SelectedDimensionality;

			ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
			contextMenuStrip.ShowCheckMargin = false;
			contextMenuStrip.ShowImageMargin = false;

			var positivValue = UnitConverter.AsUnitValue(unitType, value);
			contextMenuStrip.Items.Add(new ToolStripMenuItem(
				text: $"Set {positivValue.GetFormatedStringValue("G5")} as lower value",
				image: null,
				onClick: (object s, System.EventArgs a) => { unitRangeProperty.Value = new UnitRangeSetting { Type = unitType, LowerValue = value, UpperValue = Math.Max(unitRangeProperty.Value.UpperValue, value) }; }));
			contextMenuStrip.Items.Add(new ToolStripMenuItem(
				text: $"Set {positivValue.GetFormatedStringValue("G5")} as upper value",
				image: null,
				onClick: (object s, System.EventArgs a) => { unitRangeProperty.Value = new UnitRangeSetting { Type = unitType, LowerValue = Math.Min(unitRangeProperty.Value.LowerValue, value), UpperValue = value }; }));

			// The same two choices with the sign flipped, added below a separator.
			if (unitRangeProperty.AllowsNegativeValues)
			{
				var negativValue = UnitConverter.AsUnitValue(unitType, -value);
				contextMenuStrip.Items.Add("-");
				contextMenuStrip.Items.Add(new ToolStripMenuItem(
					text: $"Set {negativValue.GetFormatedStringValue("G5")} as lower value",
					image: null,
					onClick: (object s, System.EventArgs a) => { unitRangeProperty.Value = new UnitRangeSetting { Type = unitType, LowerValue = -value, UpperValue = Math.Max(unitRangeProperty.Value.UpperValue, -value) }; }));
				contextMenuStrip.Items.Add(new ToolStripMenuItem(
					text: $"Set {negativValue.GetFormatedStringValue("G5")} as upper value",
					image: null,
					onClick: (object s, System.EventArgs a) => { unitRangeProperty.Value = new UnitRangeSetting { Type = unitType, LowerValue = Math.Min(unitRangeProperty.Value.LowerValue, -value), UpperValue = -value }; }));
			}

			contextMenuStrip.Show(MouseControl, LastPoint);
		}

		#endregion
	}
}
