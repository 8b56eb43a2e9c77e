using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.VisualStyles;

namespace calnera.analysis.ui.dialogs
{
	/// <summary>
	/// Panel hosting a borderless single-line rich text box; the panel paints the themed edit
	/// border itself inside its 2-pixel padding.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Generic")]
	class KeywordTextBox : Panel
	{
		private KeywordRichtTextBox m_textbox;

		#region Constructor

		/// <summary>
		/// Public constructor.
		/// Default size and padding for the text box.
		/// Limits the portion of the container that can be printed upon.
		/// Creates and places the child text box.
		/// </summary>
		public KeywordTextBox()
		{
			m_textbox = new KeywordRichtTextBox();

			// flat style text box, we will draw our own border
			m_textbox.BorderStyle = BorderStyle.None;

			// fill entire parent rectangle
			m_textbox.Dock = DockStyle.Fill;

			// default text box is multi line. This is a single line text box.
			m_textbox.Multiline = false;

			m_textbox.AutoWordSelection = false;

			// handlers to assign border painting
			m_textbox.GotFocus += OnTextboxStateChanged;
			m_textbox.LostFocus += OnTextboxStateChanged;
			m_textbox.MouseEnter += OnTextboxStateChanged;
			m_textbox.MouseLeave += OnTextboxStateChanged;
			m_textbox.EnabledChanged += OnTextboxStateChanged;
			m_textbox.ReadOnlyChanged += OnTextboxStateChanged;
			m_textbox.TextChanged += OnTextboxTextChange;

			// assign default font
			m_textbox.Font = new Font("Consolas", 10f);

			m_textbox.HandleCreated += OnTextboxHandleCreated;

			// default text padding
			this.Padding = new Padding(2);

			SetStyle(ControlStyles.UserPaint, true);

			// add the text box into the container
			Controls.Add(m_textbox);
		}
		#endregion

		private void OnTextboxHandleCreated(object sender, EventArgs e)
		{
			// Toggling on and back off once the handle exists is what makes the false setting take
			// effect; setting false before the handle exists alone is not relied on.
			m_textbox.AutoWordSelection = true;
			m_textbox.AutoWordSelection = false;
		}

		#region Event Handlers

		/// <summary>
		/// Relays text box text changed events to the container.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnTextboxTextChange(object sender, EventArgs e)
		{
			// Raises the panel's own TextChanged so subscribers to the container see edits made in
			// the child box.
			base.OnTextChanged(e);
		}
		#endregion

		#region Overridden Properties

		/// <summary>
		/// The contained text box will also host the container's text.
		/// </summary>
		public override string Text
		{
			get => m_textbox.Text;
			set
			{
				// Skipping equal values avoids a TextChanged event and a full re-highlight when
				// nothing changed.
				if (m_textbox.Text != value)
				{
					m_textbox.Text = value;
				}
			}
		}

		public string[] Keywords
		{
			get
			{
				return m_textbox.Keywords;
			}
			set
			{
				m_textbox.Keywords = value;
			}
		}

		/// <summary>
		/// A reasonable size for the container.
		/// </summary>
		protected override Size DefaultSize => new Size(100, 20);

		/// <summary>
		/// Default padding for the container.
		/// </summary>
		protected override Padding DefaultPadding => new Padding(2);
		#endregion

		#region Overridden Methods

		/// <summary>
		/// Styled button drawing is done here.
		/// In other words: We are painting our own border.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// default style
			TextBoxState state = TextBoxState.Normal;

			// conditional style switcheroos:

			if (!m_textbox.Enabled)
			{
				state = TextBoxState.Disabled;
			}
			else if (m_textbox.Focused)
			{
				state = TextBoxState.Selected;
			}
			else if (m_textbox.ClientRectangle.Contains(m_textbox.PointToClient(MousePosition)))
			{
				state = TextBoxState.Hot;
			}

			// draw border
			InitializeRenderer((int)state);
			visualStyleRenderer.DrawBackground(e.Graphics, ClientRectangle);
			System.Diagnostics.Trace.WriteLine(state);
		}
		#endregion

		/// <summary>
		/// Invalidating redraws the whole control. Needed on every state change.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnTextboxStateChanged(object sender, EventArgs e)
		{
			Invalidate();
		}
		#region Style Set-Up

		/// <summary>
		/// One renderer is shared by all instances and reset to the requested state before each
		/// draw, so painting must stay on the UI thread.
		/// </summary>
		static void InitializeRenderer(int state)
		{
			if (visualStyleRenderer == null)
			{
				visualStyleRenderer = new VisualStyleRenderer(ClassName, EP_EDITBORDER_NOSCROLL, state);
			}
			else
			{
				visualStyleRenderer.SetParameters(ClassName, EP_EDITBORDER_NOSCROLL, state);
			}
		}

		static VisualStyleRenderer visualStyleRenderer = null;
		static string ClassName = VisualStyleElement.TextBox.TextEdit.Normal.ClassName;
		/// <summary>
		/// Part id passed to the renderer for the edit-border element together with the TextEdit
		/// class name.
		/// </summary>
		static int EP_EDITBORDER_NOSCROLL = 6;
		#endregion

		private class KeywordRichtTextBox : RichTextBox
		{
			private string[] m_keywords = new string[0];
			private Color m_highlight = Color.FromArgb(0, 96, 192);
			private bool m_ignoreTextChanged;

			public string[] Keywords
			{
				get
				{
					return m_keywords;
				}
				set
				{
					m_keywords = value ?? new string[0];
				}
			}

			protected override void OnTextChanged(EventArgs e)
			{
				base.OnTextChanged(e);
				if (!m_ignoreTextChanged)
					UpdateSyntaxHighlight();
			}

			protected override void OnHandleCreated(EventArgs e)
			{
				base.OnHandleCreated(e);
				UpdateSyntaxHighlight();
			}

			private void UpdateSyntaxHighlight()
			{
				// Recoloring changes selection but not text; the flag still guards against
				// re-entering the highlight from OnTextChanged.
				m_ignoreTextChanged = true;
				var selStart = SelectionStart;
				var selLength = SelectionLength;
				var str = this.Text;
				SelectAll();
				SelectionFont = this.Font;
				SelectionColor = ForeColor;
				foreach (var s in m_keywords)
				{
					// Matching is ordinal-by-culture and case-sensitive; starting the next search
					// at index + 1 also colours overlapping hits, e.g. "aa" in "aaa" at 0 and 1.
					// An empty keyword matches at every position.
					var index = str.IndexOf(s);
					while (index >= 0 && index < str.Length)
					{
						Select(index, s.Length);
						SelectionColor = m_highlight;
						index = str.IndexOf(s, index + 1);
					}
				}
				// Restores the caret and selection the user had before highlighting moved it.
				SelectionStart = selStart;
				SelectionLength = selLength;
				m_ignoreTextChanged = false;
			}
		}
	}
}
