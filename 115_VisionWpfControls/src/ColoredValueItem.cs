/*
 * A named item with a text value and an optional color. Each setter compares the new value with
 * the stored one and raises PropertyChanged only when they differ.
 */
using System.Windows.Media;

namespace Vision.Wpf.Controls {
	public class ColoredValueItem : NamedItem {
		private string m_value;
		private Color? m_color;

		public ColoredValueItem(string name) {
			Name = name;
		}

		public string Value { get => m_value;
			set {
				if (m_value != value) {
					m_value = value;
					OnPropertyChanged(nameof(Value));
				}
			}
		}

		public Color? Color { get => m_color;
			set {
				if (m_color != value) {
					m_color = value;
					OnPropertyChanged(nameof(Color));
				}
			}
		}
	}
}
