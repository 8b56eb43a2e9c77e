/*
 * Defines two bindable models for the object-classification UI. OCMetadata stores a training as an
 * id, a display name and its configuration serialized to XML, and converts that XML to and from an
 * ObjectClassificationConfiguration through ObjectClassificationSerializer. ClassItemModel wraps
 * an ObjectClass for display: its Guid, its name, its color and a list of ObjectItemModel entries
 * that callers add, remove, select and query by their long ids. Both raise change notifications
 * through PropertyChangedModel so bound views refresh.
 */
using calnera.machinelearning.core.oc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using Vision.Wpf.Controls;
// using calnera.machinelearning.core.classifier;
// using calnera.machinelearning.core.segmenter;
// using calnera.machinelearning.core.classifier.random_forest;
using System.Windows.Media;
// using HistogramDisplay;
// using ImageCore.Interop;

namespace calnera.browser.objectclassification.model
{
    public class OCMetadata : PropertyChangedModel
    {
        private long id;

        public long Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }
        private string name;

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }
        private string xml;

        public string Xml
        {
            get { return xml; }
            set { xml = value; this.OnPropertyChanged("Xml"); }
        }

        /// <summary>
        /// When no id is given, -1 is used, and the XML and name come from the configuration.
        /// </summary>
        public OCMetadata(ObjectClassificationConfiguration configuration) : this(-1, configuration)
        {

        }

        /// <summary>
        /// The configuration is serialized once into a string, so later edits to the configuration
        /// object appear here only after UpdateTraining.
        /// </summary>
        public OCMetadata(long id, ObjectClassificationConfiguration configuration) : this(id, ObjectClassificationSerializer.SerializeConfiguration(configuration).OuterXml, configuration.Name)
        {
        }

        /// <summary>
        /// The name is read from the name attribute of the first oc_training element. A missing
        /// element or attribute gives an empty name, and malformed XML is caught and also leaves it
        /// empty.
        /// </summary>
        public OCMetadata(string xml) : this(-1, xml, "")
        {
            XmlDocument theXmlDocument = new XmlDocument();
            try
            {
                theXmlDocument.LoadXml(xml);
                var theRootNode = theXmlDocument.GetElementsByTagName("oc_training").Item(0) as XmlElement;
                this.name = theRootNode?.GetAttribute("name") ?? string.Empty;
            }
            catch
            {
                this.name = string.Empty;
            }

        }

        public OCMetadata(string xml, string name) : this(-1, xml, name)
        {

        }
        public OCMetadata(long id, string xml, string name)
        {
            this.id = id;
            this.xml = xml;
            this.name = name;
        }

        /// <summary>
        /// The fields are written directly, so replacing the XML and name raises no Xml or Name
        /// notification.
        /// </summary>
        public void UpdateTraining(ObjectClassificationConfiguration configuration)
        {
            xml = ObjectClassificationSerializer.SerializeConfiguration(configuration).OuterXml;
            name = configuration.Name;
        }

        /// <summary>
        /// Returns null when the stored XML is not well-formed; otherwise returns whatever the
        /// serializer builds from it.
        /// </summary>
        public ObjectClassificationConfiguration CreateConfiguration()
        {
            XmlDocument theXmlDocument = new XmlDocument();
            try
            {
                theXmlDocument.LoadXml(Xml);
            }
            catch
            {
                return null;
            }

            return ObjectClassificationSerializer.DeserializeConfiguration(theXmlDocument);
        }
    }

    /// <summary>
    /// Equality and hashing use only the Guid, so two instances for one ObjectClass are equal even
    /// if their names, colors or objects differ.
    /// </summary>
    public class ClassItemModel : PropertyChangedModel
    {
        private Guid m_id;
        public Guid Id
        {
            get { return m_id; }
        }

        private String m_name;
        public String Name
        {
            get { return m_name; }
            // These setters notify only when the value actually changes.
            set
            {
                if (value != m_name)
                {
                    m_name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private Color m_color;
        public Color Color
        {
            get { return m_color; }
            set
            {
                if (value != m_color)
                {
                    m_color = value;
                    OnPropertyChanged("Color");
                }
            }
        }


        private bool isTrainable;
        public bool IsTrainable
        {
            get { return isTrainable; }
            set
            {
                if (value != isTrainable)
                {
                    isTrainable = value;
                    OnPropertyChanged("IsTrainable");
                }
            }
        }

        private string errorTooltip;
        public string ErrorTooltip
        {
            get { return errorTooltip; }
            set
            {
                if (value != errorTooltip)
                {
                    errorTooltip = value;
                    OnPropertyChanged("ErrorTooltip");
                }
            }
        }


        private bool isExpanded;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Editing this list directly raises no notification; Add and Remove raise Objects after
        /// they change it.
        /// </summary>
        private List<ObjectItemModel> m_objects;
        public List<ObjectItemModel> Objects
        {
            get { return m_objects; }
        }

        public ClassItemModel(ObjectClass data)
        {
            m_id = data.Id;
            m_name = data.Name;
            m_objects = new List<ObjectItemModel>();

            // The low four bytes are read in machine byte order. On a little-endian machine
            // 0xFF102030 gives bytes 30, 20, 10, FF, so FromArgb gets A=FF, R=10, G=20, B=30.
            var bytes = BitConverter.GetBytes(data.Color);

            m_color = Color.FromArgb(bytes[3], bytes[2], bytes[1], bytes[0]);
        }
        /// <summary>
        /// An object is skipped if its Id is already present, including one added earlier in the
        /// same batch, so two entries with Id 5 add only the first. Objects is announced even when
        /// nothing was added.
        /// </summary>
        public void Add(List<ObjectItemModel> objects)
        {
            foreach (var obj in objects)
            {
                // Check if there are duplicates
                if (!Objects.Any(o => o.Id == obj.Id))
                {
                    Objects.Add(obj);
                }
            }

            OnPropertyChanged("Objects");
        }
        public void Remove(IEnumerable<long> objectIds)
        {
            // An empty id set returns without raising a notification.
            if (!objectIds.Any())
            {
                return;
            }

            // ToList takes the matches first, because removing from the list while the lazy Where
            // enumerates it would throw.
            foreach (var obj in Objects.Where(o => objectIds.Contains(o.Id)).ToList())
            {
                Objects.Remove(obj);
            }

            OnPropertyChanged("Objects");
        }

        /// <summary>
        /// Objects whose Id is in the set are selected and all others are deselected. No Objects
        /// notification is raised.
        /// </summary>
        public void SelectObjects(ISet<long> ids)
        {
            foreach (var obj in Objects)
            {
                obj.IsSelected = ids.Contains(obj.Id);
            }

            return;
        }

        /// <summary>
        /// Returns false for empty input or an empty object list.
        /// </summary>
        public bool ContainsAny(IEnumerable<long> objectIds)
        {
            return Objects.Select(o => o.Id).Intersect(objectIds).Any();
        }

        public override bool Equals(object obj)
        {
            var item = obj as ClassItemModel;
            return item != null && item.m_id == m_id;
        }

        public override int GetHashCode()
        {
            return m_id.GetHashCode();
        }
    }

}
