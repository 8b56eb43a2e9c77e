/*
 * DescriptorBase gives every descriptor an identifier and a display name, both empty strings by
 * default. AlgorithmDescriptor is the factory for alignment algorithms, with an optional settings
 * control and hooks for loading and saving settings in an XML element.
 */
using System.Xml;
using System.Windows.Forms;

namespace calnera.alignment.core
{
  public abstract class DescriptorBase
  {
    private string m_identifier;
    private string m_name;

    public DescriptorBase()
    {
      m_identifier = string.Empty;
      m_name = string.Empty;
    }

    /// <summary>
    /// The unique identifier of this descriptor
    /// </summary>
    public string Identifier
    {
      get { return m_identifier; }
      set { m_identifier = value; }
    }

    /// <summary>
    /// The name of this descriptor
    /// </summary>
    public string Name
    {
      get { return m_name; }
      set { m_name = value; }
    }
  }

  public abstract class AlgorithmDescriptor : DescriptorBase
  {
    public abstract AlignmentAlgorithm CreateInstance();

    /// <summary>
    /// The base returns null, so only subclasses that override this offer a settings control.
    /// </summary>
    public virtual Control CreateSettingsControl(AlignmentAlgorithm alignmentOptimizer)
    {
      return null;
    }
    /// <summary>
    /// Both XML hooks do nothing unless a subclass overrides them.
    /// </summary>
    public virtual void LoadSettings(AlignmentAlgorithm algorithm, XmlElement operatorXmlElement) { }
    public virtual void SaveSettings(AlignmentAlgorithm algorithm, XmlElement operatorXmlElement) { }
  }

 
}
