/*
 * Carries the text being checked to ValidateInput handlers. InputIsValid starts true, so the input
 * counts as valid unless some handler sets it to false.
 */
using System.Windows.Forms;

namespace BrowserControls.InputDialog
{
    public class ValidateInputEventArgs
    {
        string m_value;
        bool m_isValid; 

        public ValidateInputEventArgs(string value)
        {
            m_value = value;
            m_isValid = true;
        }

        public bool InputIsValid
        {
            get
            {
                return m_isValid;
            }
            set
            {
                m_isValid = value;
            }
        }


        public string Value
        {
            get
            {
                return m_value;
            }
        }
    }
}
