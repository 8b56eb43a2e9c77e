using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace calnera.browser.gallery
{
	internal class ContentPanel : Control
	{
		private bool m_hasFocus;

		public ContentPanel()
		{
			// Painting only in WM_PAINT into a back buffer avoids the flicker of separate
			// background erases.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			// Without Selectable the panel cannot take focus and receive keys.
			SetStyle(ControlStyles.Selectable, true);
		}

		public bool hasFocus()
		{
			return m_hasFocus;
		}

		protected override void OnMouseDown(MouseEventArgs args)
		{
			if (!Focused)
			{
				// A click gives the panel keyboard focus before the MouseDown handlers run.
				Focus();
			}
			base.OnMouseDown(args);
		}

		protected override void OnGotFocus(EventArgs args)
		{
			m_hasFocus = true;
			base.OnGotFocus(args);
		}

		protected override void OnLostFocus(EventArgs args)
		{
			m_hasFocus = false;
			base.OnLostFocus(args);
		}

		protected override bool IsInputKey(Keys keyData)
		{
			// Arrow keys would otherwise move focus between controls; claiming them delivers them
			// to KeyDown.
			switch (keyData)
			{
			case Keys.Left:
			case Keys.Right:
			case Keys.Up:
			case Keys.Down:
				return true;
			default:
				return base.IsInputKey(keyData);
			}
		}
	}
}
