/*
 * Draws the copilot button over another element by hosting a CopilotButtonUserControl, bound to
 * the given view model, as the adorner's single visual child. VisualChildrenCount and
 * GetVisualChild must agree on that one child, and ArrangeOverride stretches the child over the
 * adorner's full size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Zenlelio.Micro.Copilot.ViewModels;

namespace Zenlelio.Micro.Copilot.Views
{
    public class CopilotAdorner : Adorner
    {
        private readonly UserControl userControl;

        public CopilotAdorner(UIElement adornedElement, CopilotButtonViewModel copilotButtonViewModel)
            : base(adornedElement)
        {
            this.userControl = new CopilotButtonUserControl()
            {
                DataContext = copilotButtonViewModel
            };

            this.AddVisualChild(this.userControl);

            // Lets the button draw beyond the adorned element's bounds.
            IsClipEnabled = false;
        }


        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            if (index == 0)
            {
                return this.userControl;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.userControl.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
