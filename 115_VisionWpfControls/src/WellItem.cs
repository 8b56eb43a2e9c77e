/*
 * A colored value item that also carries a list of child fields. Only assigning a new list raises
 * PropertyChanged, because adding to or removing from a List notifies nobody.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Vision.Wpf.Controls {
	public class WellItem : ColoredValueItem {
		private List<ColoredValueItem> m_fields = new List<ColoredValueItem>();

		public WellItem(string name) : base(name) {
			Name = name;
		}

		public static Color DefaultColor { get { return System.Windows.Media.Color.FromArgb(0, 1, 1, 1); } }
		public static Color Empty { get { return Colors.Transparent; } }

		public List<ColoredValueItem> Fields { get => m_fields;
			set {
				if (m_fields != value) {
					m_fields = value;
					OnPropertyChanged(nameof(Fields));
				}
			}
		}
	}
}
