/*
 * Holds the editable state behind one output row: the name and the generated name, the optional
 * state, the active flag and the indent. Subclasses add either a channel gradient or object-tag
 * colour settings. Every setter stores the value and raises PropertyChanged only when the new
 * value differs, which lets the bound control write values back without echo loops. Some setters
 * also announce derived properties: a Name change raises IsValid, and an Optional change raises
 * IsOptional. The constructors set fields directly, so initial values raise no events.
 */
using System.ComponentModel;
using calnera.analysis.core;
using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.analysisui.settings
{
    public abstract class OutputItemModel : INotifyPropertyChanged
    {
        private string m_name;
        private string m_originalName;
        private OptionalState m_optional;
        private bool m_isActive;
        private int m_indent;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Indent is not a parameter, so it starts at 0 until it is set.
        /// </summary>
        protected OutputItemModel(string id, string name, string originalName, OptionalState optional, bool isActive)
        {
            this.Id = id;
            m_name = name;
            m_originalName = originalName;
            m_optional = optional;
            m_isActive = isActive;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Id { get; }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                // Uses string equality, so writing the same text again raises nothing.
                if (m_name != value)
                {
                    m_name = value;
                    OnPropertyChanged(nameof(Name));
                    // IsValid has no field of its own and is recomputed from Name, so listeners
                    // must be told that it may have changed.
                    OnPropertyChanged(nameof(IsValid));
                }
            }
        }

        public string OriginalName
        {
            get
            {
                return m_originalName;
            }
            set
            {
                if (m_originalName != value)
                {
                    m_originalName = value;
                    OnPropertyChanged(nameof(OriginalName));
                }
            }
        }

        public OptionalState Optional
        {
            get
            {
                return m_optional;
            }
            set
            {
                if (m_optional != value)
                {
                    m_optional = value;
                    OnPropertyChanged(nameof(OutputItemModel.Optional));
                    // IsOptional is derived from Optional and is announced with it.
                    OnPropertyChanged(nameof(OutputItemModel.IsOptional));
                }
            }
        }

        public bool IsActive
        {
            get
            {
                return m_isActive;
            }
            set
            {
                if (m_isActive != value)
                {
                    m_isActive = value;
                    OnPropertyChanged(nameof(OutputItemModel.IsActive));
                }
            }
        }

        public bool IsOptional => m_optional == OptionalState.Optional;

        /// <summary>
        /// False for null, empty or blank names such as "  ".
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Name);

        public int Indent
        {
            get
            {
                return m_indent;
            }
            set
            {
                if (m_indent != value)
                {
                    m_indent = value;
                    OnPropertyChanged(nameof(OutputItemModel.Indent));
                }
            }
        }
    }

    /// <summary>
    /// Adds a gradient; when the gradient is null, the control collapses the colour button.
    /// </summary>
    public class ChannelOutputItemModel : OutputItemModel
    {
        private ColorGradient m_gradient;

        public ChannelOutputItemModel(string id, string name, string originalName, OptionalState optional, bool isActive, ColorGradient gradient) : base(id, name, originalName, optional, isActive)
        {
            m_gradient = gradient;
        }

        public ColorGradient Gradient
        {
            get
            {
                return m_gradient;
            }
            set
            {
                if (m_gradient != value)
                {
                    m_gradient = value;
                    OnPropertyChanged(nameof(ChannelOutputItemModel.Gradient));
                }
            }
        }
    }

    /// <summary>
    /// Adds colour settings for object tags: the allowed modes, the current mode and a custom
    /// colour, all used by the colour dialog.
    /// </summary>
    public class ObjectTagOutputItemModel : OutputItemModel
    {
        private ColorMode[] m_supportedColorModes;
        private ColorMode m_colorMode;
        private Color m_customColor;

        public ObjectTagOutputItemModel(string id, string name, string originalName, OptionalState optional, bool isActive, ColorMode[] supportedColorModes, ColorMode colorMode, Color customColor) : base(id, name, originalName, optional, isActive)
        {
            m_supportedColorModes = supportedColorModes;
            m_colorMode = colorMode;
            m_customColor = customColor;
        }

        public ColorMode[] SupportedColorModes
        {
            get
            {
                return m_supportedColorModes;
            }
            set
            {
                // Arrays compare by reference, so changing the elements of the current array
                // raises no event; the control reads this list only when the colour button is
                // clicked.
                if (m_supportedColorModes != value)
                {
                    m_supportedColorModes = value;
                    OnPropertyChanged(nameof(ObjectTagOutputItemModel.SupportedColorModes));
                }
            }
        }

        public ColorMode ColorMode
        {
            get
            {
                return m_colorMode;
            }
            set
            {
                if (m_colorMode != value)
                {
                    m_colorMode = value;
                    OnPropertyChanged(nameof(ObjectTagOutputItemModel.ColorMode));
                }
            }
        }

        public Color CustomColor
        {
            get
            {
                return m_customColor;
            }
            set
            {
                if (m_customColor != value)
                {
                    m_customColor = value;
                    OnPropertyChanged(nameof(ObjectTagOutputItemModel.CustomColor));
                }
            }
        }
    }
}
