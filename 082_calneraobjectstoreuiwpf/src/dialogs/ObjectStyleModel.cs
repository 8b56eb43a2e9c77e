/*
 * Backs one style rule in the style dialog. It gathers the tag assignment, coloring mode, fixed or
 * dynamic color, opacities, z-index, visualization and material choices, and turns them into a
 * preview ObjectStyle through ObjectStyleModelFactory. Two child models, the tag model and the
 * dynamic color model, report changes and errors through events. Their handlers recompute HasError
 * and ErrorMessage and then rebuild the effective style. Most setters end in
 * InternalUpdateEffectiveStyle, which refreshes the style only while no error is present, so the
 * last valid style stays visible during invalid input.
 */
using System.Linq;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.styles;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.wpf.dialogs
{
    internal class ObjectStyleModel : PropertyChangedModel
    {
        /// <summary>
        /// The opacity and z-index holders are created once and observed for EffectiveValue
        /// changes; only their contents change.
        /// </summary>
        private readonly OptionalValue m_opacity2D = new OptionalValue();
        private readonly OptionalValue m_opacity3D = new OptionalValue();
        private readonly OptionalValue m_opacity = new OptionalValue();
        private readonly OptionalValue m_zindex = new OptionalValue();
        private ObjectColoringMode m_colorMode;

        private int m_visualization2D = -1;
        private int m_visualization3D = -1;
        private int m_visualization = -1;
        private int m_material = -1;

        private System.Windows.Media.Color m_fixedColor = System.Windows.Media.Colors.Cyan;
        private bool m_hasError;
        private string m_errorMessage;
        private string m_name;
        private ObjectStyle m_effectiveStyle;
        private string m_effectiveStyleInfo;
        private bool m_isModified;
        private int m_order;
        private bool m_isGlobal;
        private bool m_showMaterial = true;
        private StyleObjectTypes m_objectType;
        private int m_objectTypeIndex;
        private bool m_separate2d3d;

        /// <summary>
        /// Parameterless form with no site and no rule; the child models are then built without a
        /// site.
        /// </summary>
        public ObjectStyleModel() : this(null, null)
        {
        }
        public ObjectStyleModel(IObjectStyleSite site, StyleRule styleRule)
        {
            OriginalRule = styleRule;
            TagModel = new ObjectStyleTagModel(site);
            DynamicColor = new DynamicColorModel(site);
            // Passes the field's initial mode to the child before the handlers below are attached.
            DynamicColor.SetColorMode(m_colorMode);
            DynamicColor.PropertyChanged += OnDynamicColor_PropertyChanged;
            TagModel.ErrorsChanged += OnTagModel_ErrorsChanged;
            TagModel.PropertyChanged += OnTagModel_PropertyChanged;
            m_opacity2D.PropertyChanged += OnOptionalValue_PropertyChanged;
            m_opacity3D.PropertyChanged += OnOptionalValue_PropertyChanged;
            m_opacity.PropertyChanged += OnOptionalValue_PropertyChanged;
            m_zindex.PropertyChanged += OnOptionalValue_PropertyChanged;
            // These run after all subscriptions. InternalUpdateName sets IsModified, so a new
            // model starts out modified.
            InternalUpdateName();
            InternalUpdateEffectiveStyle();
            InternalUpdateShowMaterial();
        }

        /// <summary>
        /// The rule this model was built from; it is null when the parameterless constructor is
        /// used.
        /// </summary>
        public StyleRule OriginalRule { get; }

        public StyleObjectTypes ObjectType
        {
            get => m_objectType;
            set
            {
                if (m_objectType != value)
                {
                    m_objectType = value;
                    OnPropertyChanged(nameof(ObjectType));
                    // ObjectType and ObjectTypeIndex set each other, and the equality checks end
                    // the loop. Setting Tracks sets the index, whose setter assigns Tracks back to
                    // ObjectType, finds no change and returns.
                    ObjectTypeIndex = (int)m_objectType;
                    // Runs before the style is rebuilt, so a mode the new type cannot use is
                    // already reset to None.
                    ValidateColorMode();
                    InternalUpdateEffectiveStyle();
                    InternalUpdateShowMaterial();
                }
            }
        }
        public int ObjectTypeIndex
        {
            get => m_objectTypeIndex;
            set
            {
                if (m_objectTypeIndex != value)
                {
                    m_objectTypeIndex = value;
                    OnPropertyChanged(nameof(ObjectTypeIndex));
                    ObjectType = (StyleObjectTypes)m_objectTypeIndex;
                }
            }
        }

        public ObjectStyleTagModel TagModel { get; }
        public string EffectiveStyleInfo => m_effectiveStyleInfo;
        public ObjectStyle EffectiveStyle => m_effectiveStyle;

        public ObjectColoringMode ColorMode
        {
            get => m_colorMode;
            set
            {
                if (m_colorMode != value)
                {
                    // The check keeps SetColorMode from re-raising events and rebuilding the style
                    // when the mode is unchanged.
                    SetColorMode(value);
                }
            }
        }
        public DynamicColorModel DynamicColor { get; }

        public System.Windows.Media.Color FixedColor
        {
            get => m_fixedColor;
            set
            {
                if (m_fixedColor != value)
                {
                    m_fixedColor = value;
                    OnPropertyChanged(nameof(FixedColor));
                    InternalUpdateEffectiveStyle();
                }
            }
        }

        public int Order
        {
            get => m_order;
            set
            {
                if (m_order != value)
                {
                    m_order = value;
                    OnPropertyChanged(nameof(Order));
                }
            }
        }

        public string Name
        {
            get => m_name;
            private set
            {
                if (m_name != value)
                {
                    m_name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public bool HasColorMode
        {
            get => ColorMode != ObjectColoringMode.None;
            set
            {
                if (HasColorMode != value)
                {
                    // Turning color on selects FixedColor and turning it off selects None; setting
                    // true while another coloring mode is active changes nothing.
                    SetColorMode(value ? ObjectColoringMode.FixedColor : ObjectColoringMode.None);
                }
            }
        }

        public bool ShowVisualization
        {
            // Read from and written to StyleDialogPreferences rather than a field, so the value is
            // not kept per rule.
            get => StyleDialogPreferences.ShowVisualization;
            set
            {
                if (StyleDialogPreferences.ShowVisualization != value)
                {
                    StyleDialogPreferences.ShowVisualization = value;
                    OnPropertyChanged(nameof(ShowVisualization));
                }
            }
        }

        public bool ShowZIndex => StyleDialogPreferences.ShowZIndex;

        public bool ShowMaterial
        {
            get => m_showMaterial;
            set
            {
                if (m_showMaterial != value)
                {
                    m_showMaterial = value;
                    OnPropertyChanged(nameof(ShowMaterial));
                }
            }
        }
        public OptionalValue Opacity2D => m_opacity2D;
        public OptionalValue Opacity3D => m_opacity3D;
        public OptionalValue Opacity => m_opacity;
        public OptionalValue ZIndex => m_zindex;

        public int Visualization2D
        {
            get => m_visualization2D;
            set
            {
                if (m_visualization2D != value)
                {
                    m_visualization2D = value;
                    OnPropertyChanged(nameof(Visualization2D));
                    InternalUpdateEffectiveStyle();
                }
            }
        }

        public int Visualization3D
        {
            get => m_visualization3D;
            set
            {
                if (m_visualization3D != value)
                {
                    m_visualization3D = value;
                    OnPropertyChanged(nameof(Visualization3D));
                    InternalUpdateEffectiveStyle();
                }
            }
        }

        public int Visualization
        {
            get => m_visualization;
            set
            {
                if (m_visualization != value)
                {
                    m_visualization = value;
                    OnPropertyChanged(nameof(Visualization));
                    InternalUpdateEffectiveStyle();
                }
            }
        }
        public int Material
        {
            get => m_material;
            set
            {
                if (m_material != value)
                {
                    m_material = value;
                    OnPropertyChanged(nameof(Material));
                    InternalUpdateEffectiveStyle();
                }
            }
        }

        public bool Separate2D3D
        {
            get => m_separate2d3d;
            set
            {
                if (m_separate2d3d != value)
                {
                    m_separate2d3d = value;
                    OnPropertyChanged(nameof(Separate2D3D));
                }
            }
        }

        public string ErrorMessage
        {
            get => m_errorMessage;
            private set
            {
                if (m_errorMessage != value)
                {
                    m_errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }
        }
        public bool HasError
        {
            get => m_hasError;
            private set
            {
                if (m_hasError != value)
                {
                    m_hasError = value;
                    OnPropertyChanged(nameof(HasError));
                }
            }
        }
        public bool IsModified
        {
            get => m_isModified;
            set
            {
                if (m_isModified != value)
                {
                    m_isModified = value;
                    OnPropertyChanged(nameof(IsModified));
                }
            }
        }
        public bool IsGlobal
        {
            get => m_isGlobal;
            private set
            {
                if (m_isGlobal != value)
                {
                    m_isGlobal = value;
                    OnPropertyChanged(nameof(IsGlobal));
                }
            }
        }

        public void Validate()
        {
            // Only the tag model needs an explicit validation step; the dynamic color model
            // revalidates its range on every change.
            TagModel.Validate();
        }

        private void SetColorMode(ObjectColoringMode colorMode)
        {
            // HasColorMode is derived from the mode, so its change is raised only when it actually
            // flips between None and a coloring mode.
            var before = HasColorMode;
            m_colorMode = colorMode;
            OnPropertyChanged(nameof(ColorMode));
            if (HasColorMode != before)
            {
                OnPropertyChanged(nameof(HasColorMode));
            }
            // The child gets the new mode before the style is rebuilt, so its range errors already
            // match that mode.
            DynamicColor.SetColorMode(m_colorMode);
            InternalUpdateEffectiveStyle();
        }

        private void OnTagModel_ErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            InternalUpdateHasError();
            InternalUpdateEffectiveStyle();
        }

        private void OnTagModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only a changed tag name or tag mode alters the displayed name; other tag
                // properties are ignored here.
                case (nameof(ObjectStyleTagModel.EffectiveTagName)):
                case (nameof(ObjectStyleTagModel.TagMode)):
                    InternalUpdateName();
                    InternalUpdateEffectiveStyle();
                    break;
            }
        }
        private void OnDynamicColor_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on the dynamic color model may come with a changed range error,
            // so errors are recomputed before the style is rebuilt.
            InternalUpdateHasError();
            InternalUpdateEffectiveStyle();
        }

        private void OnOptionalValue_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property changes on the holders do not affect the style.
            if (nameof(OptionalValue.EffectiveValue) == e.PropertyName)
            {
                InternalUpdateEffectiveStyle();
            }
        }

        private void InternalUpdateName()
        {
            switch (TagModel.TagMode)
            {
                case TagAssignmentMode.None:
                    // Each of the three shown modes sets its own label; any other mode leaves Name
                    // unchanged, but IsGlobal is still updated.
                    Name = "Global";
                    break;
                case TagAssignmentMode.NewTag:
                    Name = "New: " + TagModel.EffectiveTagName;
                    break;
                case TagAssignmentMode.ExistingTag:
                    Name = "Tag: " + TagModel.EffectiveTagName;
                    break;
            }
            IsGlobal = TagModel.TagMode == TagAssignmentMode.None;
            IsModified = true;
        }

        private void InternalUpdateEffectiveStyle()
        {
            // While an error is present, the previous style and info are kept and IsModified is
            // left as it is.
            if (!HasError)
            {
                m_effectiveStyle = ObjectStyleModelFactory.ToObjectStyle(this);
                m_effectiveStyleInfo = ObjectStyleModelFactory.ToInfo(this);
                // IsModified is set on every rebuild, even when the new style equals the old one.
                IsModified = true;
                OnPropertyChanged(nameof(EffectiveStyle));
                OnPropertyChanged(nameof(EffectiveStyleInfo));
            }
        }

        private void InternalUpdateHasError()
        {
            // Tag errors take precedence over dynamic color errors, and only the first string
            // message of that model is shown.
            if (TagModel.HasErrors)
            {
                ErrorMessage = TagModel.GetAllErrors().OfType<string>().FirstOrDefault();
                HasError = true;
                return;
            }

            if (DynamicColor.HasErrors)
            {
                ErrorMessage = DynamicColor.GetAllErrors().OfType<string>().FirstOrDefault();
                HasError = true;
                return;
            }

            ErrorMessage = null;
            HasError = false;
        }

        private void ValidateColorMode()
        {
            // Objects reject both trace-only and track-only modes, tracks reject trace-only modes
            // and traces reject track-only modes.
            if (m_objectType == StyleObjectTypes.Objects)
            {
                if (m_colorMode.IsTraceOnlyColorMode() || m_colorMode.IsTrackOnlyColorMode())
                {
                    ColorMode = ObjectColoringMode.None;
                }
            }

            if (m_objectType == StyleObjectTypes.Tracks)
            {
                if (m_colorMode.IsTraceOnlyColorMode())
                {
                    ColorMode = ObjectColoringMode.None;
                }
            }
            if (m_objectType == StyleObjectTypes.Traces)
            {
                if (m_colorMode.IsTrackOnlyColorMode())
                {
                    // For traces the mode is also reset through the ColorMode setter, so the
                    // change is raised and the child model is told about the new mode.
                    ColorMode = ObjectColoringMode.None;
                }
            }
        }

        private void InternalUpdateShowMaterial()
        {
            // Material is offered only outside VR, and only for objects and traces; tracks hide
            // it.
            ShowMaterial = !Browser.Product.IsVR && (m_objectType == StyleObjectTypes.Objects || m_objectType == StyleObjectTypes.Traces);
        }
    }
}
