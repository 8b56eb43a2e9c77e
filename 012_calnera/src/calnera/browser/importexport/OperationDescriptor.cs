/*
 * Describes one import/export operation by identifier and display name and creates its operator
 * instances. Subclasses may add a settings control and XML load/save; by default there is no
 * control and nothing is stored.
 */
using System.Windows.Forms;
using System.Xml;

namespace calnera.browser.importexport
{
    public abstract class OperationDescriptor
    {
        public string Identifier;
        public string Name;

        public abstract IOperator CreateInstance();

        public virtual Control CreateSettingsControl(IOperator operatorInstance)
        {
            return null;
        }


        public virtual void LoadSettings(IOperator operatorInstace, XmlElement operatorXmlElement)
        {
        }

        public virtual void SaveSettings(IOperator operatorInstace, XmlElement operatorXmlElement)
        {
        }
    }
}
