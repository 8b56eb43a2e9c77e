/*
 * Counterpart of AlgorithmDescriptor for optimizers: creates AlignmentOptimizer instances, returns
 * no settings control by default and has XML settings hooks that do nothing unless overridden.
 */
using System.Xml;
using System.Windows.Forms;

namespace calnera.alignment.core
{
  public abstract class OptimizerDescriptor : DescriptorBase
  {    
    public abstract AlignmentOptimizer CreateInstance();

    public virtual Control CreateSettingsControl(AlignmentOptimizer alignmentOptimizer)
    {
      return null;
    }
    public virtual void LoadSettings(AlignmentOptimizer optimizer, XmlElement operatorXmlElement) { }
    public virtual void SaveSettings(AlignmentOptimizer optimizer, XmlElement operatorXmlElement) { }
  }
}
