/*
 * Wraps a serializer together with a panel id, exposing the serializer's classifier tags and
 * turning an XML document into a configuration through it.
 */
using calnera.analysis.classifier.classifier.design;
// using calnera.analysis.classifier.model.vigra;
using calnera.machinelearning.core;
// using calnera.machinelearning.vigra;

namespace calnera.analysis.classifier
{
    public class IUIAdapter<T> where T:ISerializer
    {
        public string PanelId;
        public readonly string ActiveClassifierTag;
        private ISerializer serializer;
        public string ClassifierTag => serializer.ClassifierTag;

        public IUIAdapter(T serializer, string panelId)
        {
            this.serializer = serializer;
            PanelId = panelId;
            // ActiveClassifierTag is copied once here, whereas ClassifierTag asks the serializer
            // on each read.
            ActiveClassifierTag = serializer.ActiveClassifierTag;
        }

        public IConfiguration LoadConfiguration(System.Xml.XmlDocument xmlDocument)
        {
            return serializer.GetConfiguration(xmlDocument);
        }
    }
}
