/*
 * A stack panel that leaves a Spacing gap between neighbouring children along its orientation.
 * Measure sums the children's sizes along the stack axis, takes the largest size across it, and
 * adds one Spacing per gap between non-collapsed children. Arrange places each visible child at a
 * running offset. The metadata flags re-run both passes when Spacing changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Vision.Wpf.Controls {
	/// <summary>
	/// An equivalent of <see cref="StackPanel"/> with some additional properties, e.g. for spacing
	/// </summary>
	internal class StackPanelWithSpacing : StackPanel {
		public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(nameof(Spacing), typeof(double), typeof(StackPanelWithSpacing), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

		/// <summary>
		/// Gets or sets the spacing between element in pixel
		/// </summary>
		public double Spacing {
			get => (double)GetValue(SpacingProperty);
			set => SetValue(SpacingProperty, value);
		}

		protected override Size MeasureOverride (Size constraint) {
			double width = 0;
			double height = 0;
			double myWidth = 0;
			double maxHeight = 0;
			int childCount = 0;

			foreach (UIElement child in InternalChildren) {
				if (child is not null) {
					// Each child is measured with the panel's full constraint in both directions.
					child.Measure (constraint);
					var childSize = child.DesiredSize;

					if (Orientation == Orientation.Horizontal) {
						width += childSize.Width;
						maxHeight = Math.Max (maxHeight, childSize.Height);
					}
					else {
						height += childSize.Height;
						myWidth = Math.Max (myWidth, childSize.Width);
					}
					// Collapsed children measure to zero size, so only the gap count has to skip
					// them.
					if (child.Visibility != Visibility.Collapsed) {
						childCount++;
					}
				}
			}

			if (Orientation == Orientation.Horizontal) {
				// For example, three visible children 50, 30 and 20 wide with Spacing 10 give 100
				// + 10 * 2 = 120.
				if (childCount > 1) {
					width += Spacing * (childCount - 1);
				}

				return new Size (width, maxHeight);
			}
			else {
				if (childCount > 1) {
					height += Spacing * (childCount - 1);
				}

				return new Size (myWidth, height);
			}
		}

		protected override Size ArrangeOverride (Size arrangeSize) {
			double offset = 0;

			foreach (UIElement child in InternalChildren) {
				if (child is not null && child.Visibility != Visibility.Collapsed) {
					var childSize = child.DesiredSize;

					Rect rect;
					if (Orientation == Orientation.Horizontal) {
						rect = new Rect (offset, 0, childSize.Width, arrangeSize.Height);
						// Spacing is also added after the last child, but that final offset is
						// never used.
						offset += childSize.Width + Spacing;
					}
					else {
						rect = new Rect (0, offset, arrangeSize.Width, childSize.Height);
						offset += childSize.Height + Spacing;
					}

					child.Arrange (rect);
				}
			}

			// The panel always reports the whole size it was given.
			return arrangeSize;
		}
	}
}
