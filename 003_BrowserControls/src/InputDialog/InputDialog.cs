/*
 * Text-entry form whose constructors set the caption, instruction label and starting text. Each
 * edit of the text box runs the ValidateInput handlers, and their verdict enables or disables the
 * OK button.
 */
using System;
using System.Windows.Forms;

namespace BrowserControls.InputDialog
{
    public partial class InputDialog : Form
    {
        public InputDialog()
        {
            InitializeComponent();
            
        }  
        public InputDialog(string caption, string instruction, string inputValue)
        {
            InitializeComponent();
            this.Text = caption;
            this.Instruction = instruction;
            this.InputValue = inputValue;
        }

        public InputDialog(string caption, string instruction, string inputValue, ValidateInputEventHandler validateInput)
        {
            InitializeComponent();
            this.Text = caption;
            this.Instruction = instruction;
            this.InputValue = inputValue;
            this.ValidateInput += validateInput;
            // Setting InputValue above raised TextChanged before any handler was attached, so this
            // call runs the first check and lets the initial text disable OK.
            handleInputTextChanged(m_textBox, EventArgs.Empty);
        }

        public string InputValue
        {
            get
            {
                return m_textBox.Text;
            }
            set
            {
                m_textBox.Text = value;
            }
        }

        public string Instruction
        {
            get
            {
                return m_label.Text;
            }
            set
            {
                m_label.Text = value;
            }
        }


        public event ValidateInputEventHandler ValidateInput;

        private void handleInputTextChanged(object sender, EventArgs e)
        {
            // With no handlers, OK keeps its current state. All handlers share one args object, so
            // the last one to set InputIsValid decides.
            if (ValidateInput != null)
            {
                var args = new ValidateInputEventArgs(m_textBox.Text);
                ValidateInput(this, args);
                m_okButton.Enabled = args.InputIsValid;
            }
        }

    }
}
