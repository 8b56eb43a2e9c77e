/*
 * Holds the splash control's state: its bound model, a first-update flag and the gallery player.
 */
using System.Windows;

namespace calnera.shareui.dialogs.controls
{
	using System.Windows.Controls;
	using System.Windows.Media.Animation;
	using System.Timers;
	using calnera.browser.runtime;
	using Resources;

	public partial class SplashControl : UserControl
	{
		private SplashControlModel m_model = new();
		/// <summary>
		/// Cleared by the first blending update, so only later images cross-fade.
		/// </summary>
		private bool m_firstUpdate = true;
		/// <summary>
		/// Null until Loaded, and reset to null when the window closes.
		/// </summary>
		private SplashGalleryPlayer m_galleryPlayer;
	}
}
