/*
 * Supplies metadata tag names and turns an XML document into a configuration.
 */
using System.Xml;

namespace calnera.machinelearning.core;

public interface ISerializer
{
    string ClassifierTag { get; }
    string ActiveClassifierTag { get; }
    IConfiguration GetConfiguration(XmlDocument document);
}
