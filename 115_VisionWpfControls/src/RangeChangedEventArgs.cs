/*
 * Event data for a range change. It carries the old and new numeric values and which
 * RangeSelectorProperty changed, all fixed by the constructor.
 */
using System;

namespace Vision.Wpf.Controls {
	public class RangeChangedEventArgs : EventArgs {
		public double OldValue { get; private set; }
		public double NewValue { get; private set; }
		public RangeSelectorProperty ChangedRangeProperty { get; private set; }

		public RangeChangedEventArgs (double oldValue, double newValue, RangeSelectorProperty changedRangeProperty) {
			OldValue = oldValue;
			NewValue = newValue;
			ChangedRangeProperty = changedRangeProperty;
		}
	}
}
