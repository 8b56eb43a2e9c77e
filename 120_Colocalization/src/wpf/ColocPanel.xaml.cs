/*
 * Fills a status text with pointer details while the mouse moves over the panel's grid, and clears
 * the text when the mouse leaves. GetScaledLocation maps the pointer on the editor and on both
 * gradients to a 0–256 scale, with Y flipped so the bottom is 0. Over the editor, the count from
 * the view model's buffer is added when the data is valid.
 */
using Colocalization.data;
// using Colocalization.util; // a namespace this code base lacks; nothing of it is used
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Colocalization.wpf
{
    public partial class ColocPanel : UserControl
    {
        public ColocPanel()
        {
            InitializeComponent();
        }

        private void Grid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (editor.IsMouseOver)
            {
                var (x, y) = GetScaledLocation(e, editor);

                if (base.DataContext is ColocViewModel viewModel)
                {
                    var colocBuffer = viewModel.Data.ColocBuffer;
                    // Edge positions can round to 256 or fall outside the buffer's bounds, so such
                    // points show coordinates only.
                    if (viewModel.Data.State == ColocDataState.Valid &&
                        colocBuffer != null &&
                        x >= 0 && y >= 0 &&
                        x < colocBuffer.GetLength(0) &&
                        y < colocBuffer.GetLength(1))
                    {
                        infoText.Text = $"X: {x:D3} | Y: {y:D3} | Count: {colocBuffer[x, y]}";
                        return;
                    }
                }
                infoText.Text = $"X: {x:D3} | Y: {y:D3}";
            }
            else if (gradientX.IsMouseOver)
            {
                var (x, _) = GetScaledLocation(e, gradientX);
                // The scaled value can reach 256 at the far edge, so it is clamped.
                infoText.Text = $"X: {Math.Clamp(x, 0, 255)}";
            }
            else if (gradientY.IsMouseOver)
            {
                var (_, y) = GetScaledLocation(e, gradientY);
                infoText.Text = $"Y: {Math.Clamp(y, 0, 255)}";
            }
            else if (scaleBar.IsMouseOver)
            {
                var mousePosition = e.GetPosition(scaleBar);
                if (base.DataContext is ColocViewModel viewModel)
                {
                    // The top of the bar gives 1 and the bottom gives 0. For example, a pointer a
                    // quarter of the way down gives 0.75.
                    var barLocation = Math.Clamp(1.0 - (mousePosition.Y / scaleBar.ActualHeight), 0, 1);
                    var barVal = ColocalizationData.ReverseHeatmap(viewModel.HeatmapMax, barLocation);
                    infoText.Text = $"Count: {barVal}";
                }
            }
        }

        private (int x, int y) GetScaledLocation(MouseEventArgs e, FrameworkElement element)
        {
            double scalingWidth = element.ActualWidth;
            double scalingHeight = element.ActualHeight;
            var mousePosition = e.GetPosition(element);

            // status bar can (per definition) only display integers. Alternatively, specified them as float and round here
            int x = (int)Math.Round(mousePosition.X * 256.0 / scalingWidth);
            // For example, a height of 200 and a pointer Y of 50 give round(150*256/200)=192.
            int y = (int)Math.Round((scalingHeight - mousePosition.Y) * 256.0 / scalingHeight);
            return (x, y);
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            infoText.Text = null;
        }
    }
}
