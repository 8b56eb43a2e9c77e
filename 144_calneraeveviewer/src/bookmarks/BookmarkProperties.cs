/*
 * Defines the serializable parts of a bookmark's view state: channel display and opacity curve,
 * lighting, object visibility, projection and data slice settings. It also defines a converter
 * that writes a SharpDX Vector3 as a plain X/Y/Z object. Most classes follow one pattern: a
 * constructor captures values from a live settings object, ApplyTo writes them back and returns an
 * EveModelChanges flag naming what it touched, and Copy duplicates the snapshot. Lighting can be
 * applied either to the UI lighting model or directly to the render model's light. Defaults set in
 * the parameterless constructors of LightingProperties and ProjectionProperties remain when the
 * JSON omits those fields, because Json.NET fills the fields after construction.
 */
using System;
using calnera.eve.model;
using calnera.eveviewer.viewer;
using calnera.visionui;
using calnera.eveviewer.OpacityHandling;
using Newtonsoft.Json;

namespace calnera.eveviewer.bookmarks
{
    #region ChannelProperties

    /// <summary>
    /// Snapshot of one channel's display state. SisChannel is supplied by the caller and is not
    /// read from the channel.
    /// </summary>
    internal class ChannelProperties
    {
        #region Members

        public uint SisChannel;

        public bool Visible;

        /// <summary>
        /// Holds the channel's InvertCtf flag despite the Itf in its name; the constructor and
        /// ApplyTo map the two one to one.
        /// </summary>
        public bool InvertItf;

        public calnera.eve.CtfMapping CtfMapping;

        /// <summary>
        /// Null when the channel's ITF is not an EveItf, or after CopyNoItf. In either case ApplyTo
        /// leaves the channel's ITF untouched.
        /// </summary>
        public ItfProperties ItfProperties;
        
        #endregion Members

        #region Constructor

        public ChannelProperties()
        {
        }

        public ChannelProperties(calnera.eve.ChannelSettings channel, uint sisChannel)
        {
            this.SisChannel = sisChannel;
            this.Visible = channel.Visible;
            this.InvertItf = channel.InvertCtf;
            this.CtfMapping = channel.CtfMapping;
            // The as-cast with ?. yields null instead of throwing when the ITF is some other type.
            ItfProperties = (channel.ITF as EveItf)?.CreateProperties();
        }

        /// <summary>
        /// The node selection bookmark does not save adn load the ITF. 
        /// The reason is that bookmarks can only be created for identical images. So the ITF and Lut will never change between the calls.
        /// The ITF might have changed however between creating a bookmark and adding a node selection, which could lead to a state where the ITFs are invalid.
        /// </summary>
        /// <returns></returns>
        public ChannelProperties CopyNoItf()
        {
            return new ChannelProperties
            {
                SisChannel = this.SisChannel,
                Visible = this.Visible,
                InvertItf = this.InvertItf,
                CtfMapping = this.CtfMapping,
            };
        }

        /// <summary>
        /// Writes only the values that differ and ORs in one flag per group: visibility adds
        /// ObjectsProperties, and inversion or mapping adds ChannelsProperties. For example, a
        /// channel whose visibility and mapping both differ returns ObjectsProperties |
        /// ChannelsProperties. A channel that already matches, with no ITF data to apply, returns
        /// None.
        /// </summary>
        public EveModelChanges ApplyTo(calnera.eve.ChannelSettings channel)
        {
            EveModelChanges changes = EveModelChanges.None;

            if (channel.Visible != this.Visible)
            {
                channel.Visible = this.Visible;
                changes |= EveModelChanges.ObjectsProperties;
            }

            // Inversion and mapping are written together, so a change to either one rewrites both.
            if (channel.InvertCtf != this.InvertItf || channel.CtfMapping != this.CtfMapping)
            {
                channel.InvertCtf = this.InvertItf;
                channel.CtfMapping = this.CtfMapping;
                changes |= EveModelChanges.ChannelsProperties;
            }

            var eiItf = channel.ITF as EveItf;
            // ITF properties are applied without any comparison, so ChannelsProperties is reported
            // whenever both sides are present, even if the opacity points already match.
            if (eiItf != null && ItfProperties != null)
            {
                eiItf.ApplyProperties(ItfProperties);
                changes |= EveModelChanges.ChannelsProperties;
            }

            return changes;
        }

        #endregion Constructor
    }

    #endregion ChannelProperties

    #region ItfProperties

    /// <summary>
    /// Opacity transfer curve kept as a point array. EveItf.CreateProperties produces it and
    /// EveItf.ApplyProperties consumes it.
    /// </summary>
    internal class ItfProperties
    {
        #region Members

        public System.Drawing.PointF[] OpacityPoints;

        #endregion Members
    }

    #endregion ItfProperties

    #region LightingProperties

    /// <summary>
    /// Lighting snapshot that translates between the UI's four-valued LightMode and the engine's
    /// three-valued Lightmode plus the EnhancedUniform flag.
    /// </summary>
    internal class LightingProperties
    {
        #region Members

        public System.Drawing.Color Color;

        public float Intensity;

        public float Exposure;

        public float WhitePointCorrection;

        public float ShadowBoost;

        public float Azimuth;

        public float Elongation;


        public float VolumeShininess;

        public float GeometryShininess;



        public float VolumetricDiffuseStrength;

        public float VolumetricSpecularStrength;

        public float VolumetricAmbientStrength;

        public float GeometrySpecularStrength;

        public float GeometryAmbientStrength;

        public float GeometryDiffuseStrength;

        public calnera.eve.Lightmode Lightmode;

        public bool EnhancedUniform;

        #endregion Members

        #region ConstructorDestructor

        /// <summary>
        /// Defaults: opaque white light in directional mode, with unit intensity and exposure.
        /// Azimuth and Elongation stay 0.
        /// </summary>
        public LightingProperties()
        {
            VolumeShininess = 0.25f;
            GeometryShininess = 0.25f;
            Lightmode = calnera.eve.Lightmode.Directional;
            Intensity = 1;
            Color = System.Drawing.Color.FromArgb(255, 255, 255, 255);
            VolumetricDiffuseStrength = 1.0f;
            VolumetricSpecularStrength = 0.25f;
            VolumetricAmbientStrength = 0.25f;
            GeometryDiffuseStrength = 1.0f;
            GeometrySpecularStrength = 0.25f;
            GeometryAmbientStrength = 0.25f;
            EnhancedUniform = true;
            Exposure = 1;
            WhitePointCorrection = -0.1f;
            ShadowBoost = 0;
        }

        public LightingProperties(LightingSettingsModel lightSettings)
        {
            // Colour is not read from the settings model, so captured bookmarks always store
            // opaque white.
            Color = System.Drawing.Color.FromArgb(255, 255, 255, 255);
            Intensity = (float)lightSettings.Intensity;
            Azimuth = (float)lightSettings.Azimuth;
            Elongation = (float)lightSettings.Elongation;
            VolumeShininess = (float)lightSettings.VolumeShininess;
            GeometryShininess = (float)lightSettings.GeometryShininess;
            VolumetricDiffuseStrength = (float)lightSettings.VolumeMaterial.Diffuse;
            VolumetricSpecularStrength = (float)lightSettings.VolumeMaterial.Specular;
            VolumetricAmbientStrength = (float)lightSettings.VolumeMaterial.Ambient;
            GeometrySpecularStrength = (float)lightSettings.GeometryMaterial.Specular;
            GeometryAmbientStrength = (float)lightSettings.GeometryMaterial.Ambient;
            GeometryDiffuseStrength = (float)lightSettings.GeometryMaterial.Diffuse;
            Exposure = lightSettings.Exposure;
            WhitePointCorrection = lightSettings.WhitePointCorrection;
            ShadowBoost = lightSettings.Shadows;

            // Folds the UI mode into an engine mode plus a flag. Uniform gives (Uniform, false)
            // and UniformEnhanced gives (Uniform, true). Directional and Point keep their mode
            // with the flag set to true. Any other value leaves Lightmode and EnhancedUniform at
            // their type defaults.
            switch (lightSettings.LightMode)
            {
                case LightMode.Uniform:
                    this.Lightmode = calnera.eve.Lightmode.Uniform;
                    EnhancedUniform = false;
                    break;

                case LightMode.UniformEnhanced:
                    this.Lightmode = calnera.eve.Lightmode.Uniform;
                    EnhancedUniform = true;
                    break;

                case LightMode.Directional:
                    this.Lightmode = calnera.eve.Lightmode.Directional;
                    EnhancedUniform = true;
                    break;

                case LightMode.Point:
                    this.Lightmode = calnera.eve.Lightmode.Point;
                    EnhancedUniform = true;
                    break;
            }
        }

        #endregion ConstructorDestructor

        #region Methods

        /// <summary>
        /// Wraps the writes in BeginUpdate/EndUpdate so the model receives them as one batch.
        /// Azimuth and Elongation are cast to int, which truncates, so 37.9 becomes 37. Always
        /// reports LightProperties.
        /// </summary>
        public EveModelChanges ApplyTo(LightingSettingsModel lightSettings)
        {
            lightSettings.BeginUpdate();
            lightSettings.Intensity = Intensity;
            lightSettings.Azimuth = (int)Azimuth;
            lightSettings.Elongation = (int)Elongation;
            lightSettings.VolumeMaterial = new Services.Material (VolumetricDiffuseStrength,
                VolumetricSpecularStrength, VolumetricAmbientStrength, VolumeShininess);
            lightSettings.GeometryMaterial = new Services.Material(GeometryDiffuseStrength,
                GeometrySpecularStrength, GeometryAmbientStrength, GeometryShininess);
            lightSettings.Exposure = Exposure;
            lightSettings.WhitePointCorrection = WhitePointCorrection;
            lightSettings.Shadows = ShadowBoost;
            // Reverses the constructor's mapping. EnhancedUniform matters only for Uniform, where
            // it chooses between UniformEnhanced and Uniform.
            switch (Lightmode)
            {
                case calnera.eve.Lightmode.Directional:
                    lightSettings.LightMode = LightMode.Directional;
                    break;

                case calnera.eve.Lightmode.Point:
                    lightSettings.LightMode = LightMode.Point;
                    break;

                case calnera.eve.Lightmode.Uniform:
                    if (EnhancedUniform)
                    {
                        lightSettings.LightMode = LightMode.UniformEnhanced;
                    }
                    else
                    {
                        lightSettings.LightMode = LightMode.Uniform;
                    }
                    break;
            }
            lightSettings.EndUpdate();

            return EveModelChanges.LightProperties;
        }

        /// <summary>
        /// Writes straight to the render model's light instead of the UI settings. Colour channels
        /// are scaled from 0–255 bytes to 0–1 floats, so R=255 gives 1.0 and R=51 gives 0.2.
        /// </summary>
        public EveModelChanges ApplyTo(calnera.eve.model.EveModel model)
        {
            calnera.eve.Light light = model.RenderSettings.Light;
            light.Color = new SharpDX.Color3(Color.R / 255.0f, Color.G / 255.0f, Color.B / 255.0f);
            light.Intensity = Intensity;
            light.SetDirection(Azimuth, Elongation);
            light.VolumeShininess = VolumeShininess;
            light.VolumetricSpecularStrength = VolumeShininess * 0.5f;
            light.GeometryShininess = GeometryShininess;
            // Point mode is sent to the light as Directional; only Uniform passes through
            // unchanged.
            switch (Lightmode)
            {
                case calnera.eve.Lightmode.Point:
                case calnera.eve.Lightmode.Directional:
                    light.Lightmode = calnera.eve.Lightmode.Directional;
                    break;

                case calnera.eve.Lightmode.Uniform:
                    light.Lightmode = Lightmode;
                    break;
            }
            // The enhanced flag is forced on for every mode except Uniform, where the stored flag
            // decides.
            light.EnhancedUniform = EnhancedUniform || Lightmode != calnera.eve.Lightmode.Uniform;
            light.VolumetricDiffuseStrength = VolumetricDiffuseStrength;
            light.VolumetricSpecularStrength = VolumetricSpecularStrength;
            light.VolumetricAmbientStrength = VolumetricAmbientStrength;
            light.GeometryDiffuseStrength = GeometryDiffuseStrength;
            light.GeometrySpecularStrength = GeometrySpecularStrength;
            light.GeometryAmbientStrength = GeometryAmbientStrength;

            // Exposure, white point and shadow boost are applied through the scene state service
            // rather than set on the light object.
            Services.SceneStateService.ApplyToneMapping(model, Exposure, WhitePointCorrection, ShadowBoost);

            return EveModelChanges.LightProperties;
        }

        /// <summary>
        /// Creates a copy.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// For future-compatibility with new members, this uses <see cref="object.MemberwiseClone"/>.
        /// </remarks>
        public LightingProperties Copy()
        {
            // A shallow clone is a full copy here because every field is a value type.
            return MemberwiseClone() as LightingProperties;
        }

        #endregion Methods
    }

    #endregion LightingProperties

    #region MVectorConverter

    /// <summary>
    /// Write-only converter that emits a SharpDX Vector3 as an object with only X, Y and Z. Because
    /// CanRead is false, Json.NET reads these values with its default handling and never calls
    /// ReadJson.
    /// </summary>
    internal class MVectorConverter : JsonConverter
    {
        /// <summary>
        /// Shared instance that BookmarkSerializer passes to its serializers.
        /// </summary>
        public static MVectorConverter Instance = new MVectorConverter();

        public override bool CanRead => false;

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(SharpDX.Vector3));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // A value that is not a Vector3 is written as an empty object.
            if (value is SharpDX.Vector3 vector)
            {
                writer.WritePropertyName(nameof(vector.X));
                writer.WriteValue(vector.X);
                writer.WritePropertyName(nameof(vector.Y));
                writer.WriteValue(vector.Y);
                writer.WritePropertyName(nameof(vector.Z));
                writer.WriteValue(vector.Z);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }

    #endregion MVectorConverter

    #region ObjectProperties

    /// <summary>
    /// Wraps ObjectVisibilitySettings: whether objects are shown, and the primary and secondary
    /// tags that filter them.
    /// </summary>
    internal class ObjectProperties
    {
        #region Constructor

        public geometry.objects.ObjectVisibilitySettings ObjectVisibilitySettings { get; } = new geometry.objects.ObjectVisibilitySettings();

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Copies visibility and tag filters into the view model's object settings. Primary tags
        /// are always assigned. Secondary tags are assigned only when the bookmark holds some, so a
        /// null value keeps the current secondary filter. The ObjectSettings setter is called only
        /// when one of the three compared parts differs.
        /// </summary>
        public void ApplyObjectViewSettings(EveViewerModel viewModel)
        {
            ObjectViewSettings newSettings = viewModel.ObjectSettings;
            newSettings.ShowObjects = ObjectVisibilitySettings.ShowObjects;
            ObjectFilterSettings primaryObjectFilterSettings = calnera.visionui.ObjectFilterSettings.CopyOrDefault(newSettings.Primary);
            primaryObjectFilterSettings.Tags = this.ObjectVisibilitySettings.PrimaryTags;
            newSettings.Primary = primaryObjectFilterSettings;
            if (this.ObjectVisibilitySettings.SecondaryTags != null)
            {
                ObjectFilterSettings secondaryObjectFilterSettings = calnera.visionui.ObjectFilterSettings.CopyOrDefault(newSettings.Secondary);
                secondaryObjectFilterSettings.Tags = this.ObjectVisibilitySettings.SecondaryTags;
                newSettings.Secondary = secondaryObjectFilterSettings;
            }
            if (viewModel.ObjectSettings.Primary != newSettings.Primary
                 || viewModel.ObjectSettings.Secondary != newSettings.Secondary
                 || viewModel.ObjectSettings.ShowObjects != newSettings.ShowObjects)
            {
                viewModel.ObjectSettings = newSettings;
            }
        }

        #endregion Methods

        #region Constructors

        public ObjectProperties(geometry.objects.ObjectVisibilitySettings objectVisibilitySettings)
        {
            ObjectVisibilitySettings = objectVisibilitySettings;
        }

        public ObjectProperties()
        {
        }


        #endregion Constructors

        public ObjectProperties(ObjectViewSettings objectSettings)
        {
            ObjectVisibilitySettings = new geometry.objects.ObjectVisibilitySettings(objectSettings);
        }

        internal ObjectProperties Copy()
        {
            // The visibility settings are duplicated through their own Copy rather than shared by
            // reference.
            return new ObjectProperties(ObjectVisibilitySettings.Copy());
        }

    }

    #endregion ObjectProperties

    #region ProjectionProperties

    /// <summary>
    /// Stereo and projection snapshot. Parallax maps to the camera's FocalLengthAdjustment and
    /// EyeSeparation maps to EyeSeparationFactor.
    /// </summary>
    internal class ProjectionProperties
    {
        #region Members

        public bool StereoEnabled;

        public calnera.eve.ProjectionMode Mode;

        public float EyeSeparation;

        public float Parallax;

        public float ProjectionFactor;

        public float ZScaling;

        #endregion Members

        #region ConstructorDestructor

        /// <summary>
        /// Defaults: mono perspective view, 0.05 eye separation, no parallax, projection factor 0.5
        /// and no Z scaling.
        /// </summary>
        public ProjectionProperties()
        {
            StereoEnabled = false;
            Mode = calnera.eve.ProjectionMode.Perspective;
            EyeSeparation = 0.05f;
            Parallax = 0;
            ProjectionFactor = 0.5f;
            ZScaling = 1;
        }


        public ProjectionProperties(calnera.eve.RenderSettings settings)
        {
            StereoEnabled = settings.UI.EnableStereo;
            Mode = settings.UI.ProjectionMode;
            EyeSeparation = settings.Camera.EyeSeparationFactor;
            Parallax = settings.Camera.FocalLengthAdjustment;
            ProjectionFactor = settings.Camera.ProjectionFactor;
            ZScaling = settings.ZScaling;

        }
        #endregion ConstructorDestructor

        #region Methods

        /// <summary>
        /// Overwrites every setting without comparing and always reports ProjectionProperties.
        /// </summary>
        public EveModelChanges ApplyTo(calnera.eve.RenderSettings settings)
        {
            settings.UI.EnableStereo = StereoEnabled;
            settings.UI.ProjectionMode = Mode;
            settings.Camera.EyeSeparationFactor = EyeSeparation;
            settings.Camera.FocalLengthAdjustment = Parallax;
            settings.Camera.ProjectionFactor = ProjectionFactor;
            settings.ZScaling = ZScaling;

            return EveModelChanges.ProjectionProperties;
        }

        /// <summary>
        /// Creates a copy.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// For future-compatibility with new members, this uses <see cref="object.MemberwiseClone"/>.
        /// </remarks>
        internal ProjectionProperties Copy()
        {
            // A shallow clone is a full copy here because every field is a value type.
            return this.MemberwiseClone() as ProjectionProperties;
        }

        #endregion
    }

    #endregion ProjectionProperties
    
    #region SliceProperties

    /// <summary>
    /// Snapshot of one data slice: its position, colour, two rotation angles, render mode and
    /// clipping flags.
    /// </summary>
    internal class SliceProperties
    {
        #region Members

        public SharpDX.Vector3 Position;

        public calnera.eve.SliceRenderMode RenderMode;

        public SharpDX.Vector3 Color;

        public bool Enabled;

        public bool OutlineVisible;

        public bool ClipNormal;

        public bool ClipCounterNormal;

        public bool ApplyClippingToVolumeRendering;

        public bool ApplyClippingToGeometryRendering;

        public float Angle1;

        public float Angle2;
        
        #endregion Members

        #region Constructors

        public SliceProperties()
        {
        }

        public SliceProperties(calnera.eve.DataSlice dataSlice, bool isClippingObjects)
        {
            Angle1 = dataSlice.FirstRotationAngle;
            Angle2 = dataSlice.SecondRotationAngle;
            ApplyClippingToVolumeRendering = dataSlice.ApplyClippingToVolumeRendering;
            // Geometry clipping comes from the caller's flag, not from the slice, and ApplyTo does
            // not write it back to the slice.
            ApplyClippingToGeometryRendering = isClippingObjects;
            ClipCounterNormal = dataSlice.ClipCounterNormal;
            ClipNormal = dataSlice.ClipNormal;
            // Colour is stored as a Vector3, which MVectorConverter writes as X/Y/Z. ApplyTo casts
            // it back to Color3.
            Color = (SharpDX.Vector3)dataSlice.SliceColor;
            Enabled = dataSlice.Enabled;
            OutlineVisible = dataSlice.OutlineVisible;
            Position = dataSlice.Position;
            RenderMode = dataSlice.RenderMode;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Overwrites every slice setting except geometry clipping and always reports
        /// SliceProperties.
        /// </summary>
        public EveModelChanges ApplyTo(calnera.eve.DataSlice dataSlice)
        {
            dataSlice.FirstRotationAngle = Angle1;
            dataSlice.SecondRotationAngle = Angle2;
            dataSlice.ApplyClippingToVolumeRendering = ApplyClippingToVolumeRendering;
            dataSlice.ClipCounterNormal = ClipCounterNormal;
            dataSlice.ClipNormal = ClipNormal;
            dataSlice.SliceColor = (SharpDX.Color3)Color;
            dataSlice.Enabled = Enabled;
            dataSlice.OutlineVisible = OutlineVisible;
            dataSlice.Position = Position;
            dataSlice.RenderMode = RenderMode;
            return EveModelChanges.SliceProperties;
        }

        /// <summary>
        /// Creates a copy.
        /// </summary>
        /// <returns></returns>
        /// <remarks>
        /// For future-compatibility with new members, this uses <see cref="object.MemberwiseClone"/>.
        /// </remarks>
        public SliceProperties Copy()
        {
            // A shallow clone is a full copy here because every field is a value type.
            return this.MemberwiseClone() as SliceProperties;
        }

        #endregion Methods
    }

    #endregion SliceProperties
}
