/*
 * A named item with a numeric Id fixed at construction and a brush color that notifies listeners
 * only when it actually changes.
 */
using System.Windows.Media;

namespace Vision.Wpf.Controls {
	public class Channel : NamedItem {
		private Brush m_color;

		public Channel (int id) {
			Id = id;
		}

		public int Id { get; }

		public Brush ChannelColor {
			get => m_color;
			set {
				if (m_color != value) {
					m_color = value;
					OnPropertyChanged(nameof(ChannelColor));
				}
			}
		}
	}
}
