/*
 * Shows, in a tooltip that follows the mouse, the preview value under the pointer for the tool
 * model's first selected channel. A left click hands that value to the tool model for assignment.
 * Values are read from the preview's desired layer after the viewer point is transformed into
 * preview-data coordinates.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.analysis.ui.figures;
using calnera.analysis.ui.utils;
using calnera.browser;
using calnera.browser.drawing;

using Microsoft.Extensions.Logging;


namespace calnera.analysis.ui.wpf.tools {

    public class PreviewDataBasedAnalysisTool : AnalysisToolBase<PreviewDataBasedPropertyToolModel> {

        private MouseToolTipFigure ToolTipFigure => Figure as MouseToolTipFigure;

        protected override Figure CreateFigure() {
            return new MouseToolTipFigure();
        }

        /// <summary>
        /// Returns null when there is no preview result or no data for the channel and layer. It
        /// also returns null when the transformed point falls outside the first two data
        /// dimensions. Only index 0 of the third dimension is read.
        /// </summary>
        private float? GetPreviewValue(InputId channel, Point point) {
            PreviewResult previewResult = ToolModel?.Preview?.PreviewData;
            if (previewResult == null) {
                return null;
            }

            if (previewResult.TryGetData(channel, ToolModel.DesiredPreviewLayer, out float[,,] data)) {
                Point dataPoint = ToolModel.Preview.TransformToPreviewData(point);
                int x = dataPoint.X;
                int y = dataPoint.Y;
                if (x < 0 || x >= data.GetLength(0) || y < 0 || y >= data.GetLength(1)) {
                    return null;
                }
                return data[x, y, 0];
            }

            return null;
        }

        private string GetChannelName(InputId channel) {
            return ChannelDataReader.GetChannelName(ToolModel.Operation, ToolModel.Context, channel);
        }

        protected override void HandleMouseMove(object sender, MouseEventArgs e)
        {
            // Defaults used by the finally block after an early return or an exception: empty text
            // within 512×512 bounds.
            string toolTipText = string.Empty;
            Rectangle viewBounds = new Rectangle(0, 0, 512, 512);
            try {
                if (ToolModel?.Context == null) {
                    return;
                }
                if (ToolModel.FirstChannel == null) {
                    return;
                }
                if (ViewModel == null) {
                    return;
                }

                InputId channel = ToolModel.FirstChannel;
                float? value = GetPreviewValue(channel, e.Location);
                if (value == null) {
                    return;
                }

                // The value passes through ConvertValue before display and is shown with up to two
                // decimals.
                toolTipText = $"{GetChannelName(channel)}: {ToolModel.ConvertValue(value.Value):0.##}";
                viewBounds = ToolModel.Context.getViewerBounds();
            } catch (Exception exception) {
                Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(PreviewDataBasedAnalysisTool)).Error("Failed to get a preview value.", exception);
            } finally {
                // Runs after every early return too, so the tooltip is cleared whenever no value
                // is found.
                ToolTipFigure.Text = toolTipText;
                ToolTipFigure.TextPosition = e.Location;
                ToolTipFigure.ViewBounds = viewBounds;
                FeedbackLayer.update();
            }
        }

        protected override void HandleMouseClick(object sender, MouseEventArgs args)
        {
            if (ToolModel?.Context == null) {
                return;
            }
            if (ToolModel.FirstChannel == null) {
                return;
            }
            if (ViewModel == null) {
                return;
            }
            if (args.Button != MouseButtons.Left) {
                return;
            }

            try {
                // The first selected input is the same channel that FirstChannel returns.
                InputId channel = ToolModel.ChannelAdapter.SelectedInputs.FirstOrDefault();
                float? value = GetPreviewValue(channel, args.Location);

                if (value == null) {
                    return;
                }

                ToolModel.AssignValue(value.Value);
            } catch (Exception exception) {
                Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(PreviewDataBasedAnalysisTool)).Error("Failed to assign a value.", exception);
            }
        }
    }
}
