/*
 * A WinForms row that shows one ObjectClassificationClass as an active checkbox, a colour swatch
 * and a name label. The user can toggle the flag, pick a colour or rename the class through
 * dialogs. Each edit changes the shared model object in place and then calls OnModelChanged, which
 * raises ModelChanged and redraws the row from the model.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BrowserControls.InputDialog;

namespace calnera.analysis.ui.classifier
{
	internal partial class ObjectClassificationClassControl : UserControl
	{

		#region Members


		private ObjectClassificationClass m_model;
        public delegate void Validation(object o, ValidateInputEventArgs e);
		/// <summary>
		/// Optional check set by the owner; validation events from the rename dialog are passed to
		/// it, and nothing is passed while it is null.
		/// </summary>
		public Validation m_validator;
		public EventHandler ModelChanged;

		#endregion

		#region Properties

		public ObjectClassificationClass Model
		{
			get
			{
				return m_model;
			}
			set
			{
				// Because the overloaded != compares by value, assigning an instance whose fields
				// equal the current model's neither replaces it nor refreshes the row.
				if (m_model != value)
				{
					m_model = value;
					OnModelChanged();
				}
			}
		}

		#endregion

		#region Constructors

		public ObjectClassificationClassControl()
		{
			m_validator = null;
			this.BackColorChanged += new EventHandler(AdaptBackColors);
			InitializeComponent();
		}

		void AdaptBackColors(object sender, EventArgs e)
		{
			m_name.BackColor = this.BackColor;
			m_colorButton.BackColor = this.BackColor;
			m_classPanel.BackColor = this.BackColor;
			m_active.BackColor = this.BackColor;
		}

		#endregion

		private void OnModelChanged()
		{
			// With a null model nothing is raised and the child controls keep whatever they last
			// showed.
			if (Model != null)
			{
				if (ModelChanged != null)
					ModelChanged(this, EventArgs.Empty);
				// Every refresh creates a new 16x16 bitmap filled with the class colour and uses
				// it as the swatch image.
				Bitmap colorbmp = new Bitmap(16, 16);
				Graphics g = Graphics.FromImage(colorbmp);

				g.FillRectangle(new SolidBrush(Model.Color), 0, 0, 16, 16);
				m_colorButton.Image = colorbmp;
				m_name.Text = Model.Name;
				m_active.Checked = Model.Active;
				// An inactive class disables its swatch and name, so colour picking and renaming
				// are greyed out until it is switched back on.
				m_colorButton.Enabled = Model.Active;
				m_name.Enabled = Model.Active;
			}
		}

		private void ClassColorButton_ChangeActiveColor(object sender, EventArgs e)
		{
			if (Model != null)
			{
				ColorDialog activeColorPicker = new ColorDialog();
				activeColorPicker.FullOpen = true;
				activeColorPicker.Color = Model.Color;
				if (activeColorPicker.ShowDialog(this) == DialogResult.OK)
				{
					Model.Color = activeColorPicker.Color;
					OnModelChanged();
				}
			}
		}

		private void m_name_DoubleClick(object sender, EventArgs e)
		{
			using (InputDialog dialog = new InputDialog("Class name", "Name:", Model.Name))
			{
				
				dialog.ValidateInput += Dialog_ValidateInput;
				dialog.StartPosition = FormStartPosition.Manual;
				Point loc = this.PointToScreen(Point.Empty);
				// Centres the dialog horizontally over this control and places its top 10 pixels
				// below the control's bottom edge.
				loc.X = loc.X + this.Width / 2 - dialog.Width / 2;
				loc.Y = loc.Y + this.Height + 10;
				dialog.Location = loc;
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					Model.Name = dialog.InputValue;
					OnModelChanged();
				}
			}
		}

		private void Dialog_ValidateInput(object sender, ValidateInputEventArgs args)
		{
			if (m_validator != null)
				m_validator(sender, args);
		}

		/// <summary>
		/// Toggles the model's flag directly; OnModelChanged then sets the checkbox state from the
		/// model.
		/// </summary>
		private void m_active_Click(object sender, EventArgs e)
		{
			if (Model != null)
			{
				Model.Active = !Model.Active;
				OnModelChanged();
			}
		}
	}
}
