using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace calnera.analysisui.settings
{
	public class OutputDefinitionControl : UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;
		private Panel m_content;

		public OutputDefinitionModel Model { get; } = new OutputDefinitionModel();
		public bool VisualizeOptionalAsRemoval { get; set; } = false;

		public OutputDefinitionControl()
		{
			InitializeComponent();
			Model.Outputs.ListChanged += OnModelOutputsListChanged;
			UpdateOutputControls();
		}

		private void OnModelOutputsListChanged(object sender, ListChangedEventArgs e)
		{
			if (e.ListChangedType == ListChangedType.ItemChanged)
				return;
			UpdateOutputControls();
		}

		private void UpdateOutputControls()
		{
			if (Model.Outputs.SequenceEqual(m_content.Controls.OfType<OutputItemControl>().Select(control => control.Model)))
				return; // lists are already matching, nothing to update

			var createdItems = Model.Outputs.ToDictionary(item => item, item => (OutputItemControl)null);

			// if not the old controls are being used where possible new controls will be created
			var controls = m_content.Controls.OfType<OutputItemControl>().ToArray();
			m_content.SuspendLayout();

			// clear all controls
			m_content.Controls.Clear();

			// store old unused controls for disposal later
			foreach (var control in controls)
			{
				if (createdItems.ContainsKey(control.Model)) // dont dispose if model is stil needed
					createdItems[control.Model] = control; // reuse old control instead of disposing it
				else
					control.Dispose();
			}

			// fill content with controls
			foreach (var input in Model.Outputs)
			{
				var outputControl = createdItems[input] ?? CreateNewControl(input);

				m_content.Controls.Add(outputControl);
			}

			m_content.ResumeLayout();
		}

		private OutputItemControl CreateNewControl(OutputItemModel model)
		{
			var control = new OutputItemControl(model, VisualizeOptionalAsRemoval)
			{
				Dock = DockStyle.Bottom
			};

			return control;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			m_content = new Panel();
			SuspendLayout();
			// 
			// m_content
			// 
			this.m_content.AutoSize = true;
			this.m_content.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.m_content.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_content.Location = new System.Drawing.Point(0, 0);
			this.m_content.Name = "m_content";
			this.m_content.Size = new System.Drawing.Size(100, 0);
			this.m_content.TabIndex = 1;
			// 
			// InputSelectionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Controls.Add(this.m_content);
			this.MinimumSize = new System.Drawing.Size(100, 0);
			this.Name = "InputSelectionControl";
			this.Size = new System.Drawing.Size(100, 0);
			ResumeLayout(false);
			PerformLayout();
		}
		#endregion
	}

    public class OutputDefinitionModel
    {
        private BindingList<OutputItemModel> m_outputs = new BindingList<OutputItemModel>();

        public BindingList<OutputItemModel> Outputs { get { return m_outputs; } }
    }
}
