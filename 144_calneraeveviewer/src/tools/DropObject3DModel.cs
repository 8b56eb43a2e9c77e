using System;
using calnera.eveviewer.tools;

namespace calnera.eveviewer.tools
{
#if false // repeat of DropMode in Drop.cs, whose explicit values are kept
    public enum DropMode
    {
        Fixed,
        Marker,
        Dynamic
    };
#endif

    /// <summary>
    /// Settings for the drop tools; each setter raises PropertyChanged only when the value really
    /// changes.
    /// </summary>
    class DropObject3DModel : System.ComponentModel.INotifyPropertyChanged
    {
        private DropMode m_mode;
        public DropMode Mode
        {
            get
            {
                return m_mode;
            }
            set
            {
                if (m_mode != value)
                {
                    m_mode = value;
                    OnPropertyChanged("Mode");
                }
            }
        }

        private string[] m_tags;
        private string[] m_tagsAvailable;
        private calnera.units.Length m_fixedSphereSize;
        public calnera.units.Length FixedSphereSize
        {
            get
            {
                return m_fixedSphereSize;
            }
            set
            {
                if (m_fixedSphereSize != value)
                {
                    m_fixedSphereSize = value;
                    OnPropertyChanged("FixedSphereSize");
                }
            }
        }

        private calnera.units.Length m_defaultDiameter;
        public calnera.units.Length DefaultDiameter
        {
            get
            {
                return m_defaultDiameter;
            }
            set
            {
                if (m_defaultDiameter != value)
                {
                    m_defaultDiameter = value;
                    OnPropertyChanged("DefaultDiameter");
                }
            }
        }

        private calnera.units.Length m_minDiameter;
        public calnera.units.Length MinDiameter
        {
            get
            {
                return m_minDiameter;
            }
            set
            {
                if (m_minDiameter != value)
                {
                    m_minDiameter = value;
                    OnPropertyChanged("MinDiameter");
                }
            }
        }

        private calnera.units.Length m_maxDiameter;
        public calnera.units.Length MaxDiameter
        {
            get
            {
                return m_maxDiameter;
            }
            set
            {
                if (m_maxDiameter != value)
                {
                    m_maxDiameter = value;
                    OnPropertyChanged("MaxDiameter");
                }
            }
        }

        public string[] TagsAvailable
        {
            get
            {
                return m_tagsAvailable;
            }
            set
            {
                // A null on either side always counts as a change, so setting null twice raises
                // the event twice.
                if (m_tagsAvailable == null ||
                    value == null ||
                    !m_tagsAvailable.AsSpan().SequenceEqual(value))
                {
                    m_tagsAvailable = value;
                    OnPropertyChanged("TagsAvailable");
                }
            }
        }

        public string[] TagsToAdd
        {
            get
            {
                return m_tags;
            }
            set
            {
                // Compared element by element, so assigning an equal new array raises no event.
                if (m_tags == null ||
                    value == null ||
                    !m_tags.AsSpan().SequenceEqual(value))
                {
                    m_tags = value;
                    OnPropertyChanged("TagsToAdd");
                }
            }
        }

        public string TagsToAddAsString
        {
            get
            {
                // No tags read as an empty string, not null.
                if (m_tags == null)
                    return String.Empty;
                else
                    return String.Join(", ", m_tags);
            }
            set
            {
                // A blank or whitespace string clears the tags to null.
                if (String.IsNullOrWhiteSpace(value))
                {
                    TagsToAdd = null;
                }
                else
                {
                    // Empty entries are dropped before trimming, so entries that trim to ""
                    // are removed afterwards.
                    string[] newTags = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < newTags.Length; i++)
                    {
                        newTags[i] = newTags[i].Trim();
                    }
                    TagsToAdd = Array.FindAll(newTags, t => t.Length > 0);
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
