/*
 * Holds the viewer's lighting and tone-mapping settings. Each change is written to
 * EvePreferences.Light and pushed to the SceneStateService resolved from the service provider.
 * Every setter follows the same path: compare with the stored field, store the value, persist it,
 * call the service if one is registered, then raise PropertyChanged through ModelBase. The
 * constructor loads stored preferences inside a BeginUpdate/EndUpdate pair, so per-property
 * notifications are held back and one aggregate notification follows. Exposure, white-point
 * correction and shadows share ApplyLighting, which sends all three together. The shininess
 * properties rebuild a whole Material and route it through the material setters.
 */
#nullable enable
using calnera.eveviewer.preferences;
using calnera.eveviewer.Services;
using SharpDX;
using System;
using System.Runtime.CompilerServices;

namespace calnera.eveviewer.viewer
{
    internal class LightingSettingsModel : ModelBase
    {
        public static readonly float DefaultExposure = 1.0f;
        public static readonly float DefaultWhitePointCorrection = -0.1f;
        public static readonly float DefaultShadows = 0.0f;
        LightMode m_lightMode;
        double m_intensity;
        double m_azimut;
        double m_elongation;
        /// <summary>
        /// Tone-mapping values. ApplyLighting reads all three at once, so each must already hold
        /// its current value before any one of them changes.
        /// </summary>
        float exposure, whitePointCorrection, shadows;
        /// <summary>
        /// Starts as true. The constructor does not assign IsToneMappingEnabled, so the stored
        /// EnhancedUniform preference is not read back here.
        /// </summary>
        bool m_enableTonemapping = true;
        Material m_volumeMaterial;
        Material m_geometryMaterial;

        public LightingSettingsModel(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            // BeginUpdate also suspends the scene service, so the assignments below are batched
            // there too. Their PropertyChanged events are held until EndUpdate raises a single one
            // with a null name.
            BeginUpdate();

            // Intensity starts at 1.0 rather than a stored value. Each setter skips all work when
            // the value equals the field, so a stored value equal to the field default (for
            // example an azimuth of 0) makes no service call here.
            Intensity = 1.0;
            Azimuth = EvePreferences.Light.Azimuth;
            Elongation = EvePreferences.Light.Elongation;
            LightMode = EvePreferences.Light.LightMode;
            Exposure = EvePreferences.Light.Exposure;
            WhitePointCorrection = EvePreferences.Light.WhitePointCorrection;
            Shadows = EvePreferences.Light.Shadows;
            VolumeMaterial = new Material((float)EvePreferences.Light.VolumetricDiffuseStrength, (float)EvePreferences.Light.VolumetricSpecularStrength, (float)EvePreferences.Light.VolumetricAmbientStrength, (float)EvePreferences.Light.VolumeShininess);
            GeometryMaterial = new Material((float)EvePreferences.Light.GeometryDiffuseStrength, (float)EvePreferences.Light.GeometrySpecularStrength, (float)EvePreferences.Light.GeometryAmbientStrength, (float)EvePreferences.Light.GeometryShininess);

            EndUpdate();
        }

        public LightMode LightMode
        {
            get => m_lightMode;
            set
            {
                if (m_lightMode != value)
                {
                    m_lightMode = value;
                    EvePreferences.Light.LightMode = value;
                    // The enum is persisted as-is. The service receives the mapped calnera.eve
                    // value and the tone-mapping flag, together with the current direction and
                    // intensity.
                    var exposure = m_enableTonemapping;
                    var lightmode = MapLightmode(m_lightMode);

                    var sceneStateService = GetService<SceneStateService>();
                    if (sceneStateService != null)
                    {
                        sceneStateService.SetLight((float)m_azimut, (float)m_elongation, (float)m_intensity, lightmode, exposure);
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        public double Intensity
        {
            get => m_intensity;
            set
            {
                if (m_intensity != value)
                {
                    m_intensity = value;
                    EvePreferences.Light.Intensity = value;

                    var sceneStateService = GetService<SceneStateService>();
                    if (sceneStateService != null)
                    {
                        // Only direction and intensity are passed here. The light mode and
                        // tone-mapping flag are sent only by the LightMode and
                        // IsToneMappingEnabled setters.
                        sceneStateService.SetLight((float)m_azimut, (float)m_elongation, (float)m_intensity);
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        public double Azimuth
        {
            get => m_azimut;
            set
            {
                if (m_azimut != value)
                {
                    m_azimut = value;
                    // The preference holds an int, so the fraction is dropped: an azimuth of 65.8
                    // stays 65.8 in the model but is saved as 65.
                    EvePreferences.Light.Azimuth = (int)value;
                    var sceneStateService = GetService<SceneStateService>();
                    if (sceneStateService != null)
                    {
                        sceneStateService.SetLight((float)m_azimut, (float)m_elongation, (float)m_intensity);
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        public double Elongation
        {
            get => m_elongation;
            set
            {
                if (m_elongation != value)
                {
                    m_elongation = value;
                    // Same truncation as Azimuth, so 135.4 is saved as 135.
                    EvePreferences.Light.Elongation = (int)value;
                    var sceneStateService = GetService<SceneStateService>();
                    if (sceneStateService != null)
                    {
                        sceneStateService.SetLight((float)m_azimut, (float)m_elongation, (float)m_intensity);
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        public Material VolumeMaterial
        {
            get => m_volumeMaterial;
            set
            {
                if (m_volumeMaterial != value)
                {
                    m_volumeMaterial = value;
                    // All four material components are written to preferences before the service
                    // receives the whole Material in one call.
                    EvePreferences.Light.VolumeShininess = m_volumeMaterial.Shininess;
                    EvePreferences.Light.VolumetricDiffuseStrength = m_volumeMaterial.Diffuse;
                    EvePreferences.Light.VolumetricSpecularStrength = m_volumeMaterial.Specular;
                    EvePreferences.Light.VolumetricAmbientStrength = m_volumeMaterial.Ambient;

                    var sceneStateService = GetService<SceneStateService>();
                    if (sceneStateService != null)
                    {
                        sceneStateService.SetVolumeMaterial(m_volumeMaterial);
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        public Material GeometryMaterial
        {
            get => m_geometryMaterial;
            set
            {
                if (m_geometryMaterial != value)
                {
                    m_geometryMaterial = value;
                    EvePreferences.Light.GeometryShininess = m_geometryMaterial.Shininess;
                    EvePreferences.Light.GeometryDiffuseStrength = m_geometryMaterial.Diffuse;
                    EvePreferences.Light.GeometrySpecularStrength = m_geometryMaterial.Specular;
                    EvePreferences.Light.GeometryAmbientStrength = m_geometryMaterial.Ambient;

                    var sceneStateService = GetService<SceneStateService>();
                    if (sceneStateService != null)
                    {
                        sceneStateService.SetGeometryMaterial(m_geometryMaterial);
                    }
                    NotifyPropertyChanged();
                }
            }
        }
        public double VolumeShininess
        {
            get => m_volumeMaterial.Shininess;
            set
            {
                // Setting shininess replaces the whole material. Specular is clamped to at most 1
                // from the same value, so 0.4 gives specular 0.4 and 32 gives specular 1, while
                // diffuse and ambient are copied. The change then flows through VolumeMaterial,
                // which persists it, updates the service and raises PropertyChanged for
                // VolumeMaterial, not for this property.
                if (m_volumeMaterial.Shininess != value)
                {
                    var shininess = value;
                    var specular = Math.Min(1f, (float)value);
                    VolumeMaterial = new Material(m_volumeMaterial.Diffuse, specular, m_volumeMaterial.Ambient, (float)shininess);
                }
            }
        }
        public double GeometryShininess
        {
            get => m_geometryMaterial.Shininess;
            set
            {
                // Same derivation as VolumeShininess, applied to the geometry material and routed
                // through GeometryMaterial.
                if (m_geometryMaterial.Shininess != value)
                {
                    var shininess = (float)value;
                    var specular = (float)Math.Min(1f, (float)value);
                    GeometryMaterial = new Material(m_geometryMaterial.Diffuse, specular, m_geometryMaterial.Ambient, shininess);
                }
            }
        }
        public float Exposure
        {
            get => exposure;
            set
            {
                if (exposure != value)
                {
                    exposure = value;
                    EvePreferences.Light.Exposure = value;
                    // ApplyLighting sends exposure together with the current white-point
                    // correction and shadows.
                    ApplyLighting();
                    NotifyPropertyChanged();
                }
            }
        }
        public float WhitePointCorrection
        {
            get => whitePointCorrection;
            set
            {
                if (whitePointCorrection != value)
                {
                    whitePointCorrection = value;
                    EvePreferences.Light.WhitePointCorrection = value;
                    ApplyLighting();
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Sends the three tone-mapping fields in one call. Without a SceneStateService it returns
        /// at once, although the caller has already stored and persisted the new value.
        /// </summary>
        private void ApplyLighting()
        {
            var sceneStateService = GetService<SceneStateService>();
            if (sceneStateService == null)
            {
                return;
            }

            sceneStateService.SetVolumeToneMapping(exposure, whitePointCorrection, shadows);
        }

        public bool IsToneMappingEnabled
        {
            get => m_enableTonemapping;
            set
            {
                if (m_enableTonemapping != value)
                {
                    m_enableTonemapping = value;
                    // The flag is persisted under the EnhancedUniform preference key.
                    EvePreferences.Light.EnhancedUniform = value;

                    var sceneStateService = GetService<SceneStateService>();
                    if (sceneStateService != null)
                    {
                        // Passes null as the light mode, so only the flag and the current
                        // direction and intensity accompany this call.
                        sceneStateService.SetLight((float)m_azimut, (float)m_elongation, (float)m_intensity, null, m_enableTonemapping);
                    }
                    NotifyPropertyChanged();
                }
            }
        }

        public float Shadows
        {
            get => shadows;
            set
            {
                if (shadows != value)
                {
                    shadows = value;
                    EvePreferences.Light.Shadows = value;
                    ApplyLighting();
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Increments the ModelBase counter first, then suspends the scene service. EndUpdate
        /// undoes these in reverse order, resuming the service before the aggregate notification
        /// can fire, so calls must be paired.
        /// </summary>
        public override void BeginUpdate()
        {
            base.BeginUpdate();
            var renderService = GetService<SceneStateService>();
            if (renderService != null)
            {
                renderService.SuspendUpdate();
            }
        }
        public override void EndUpdate()
        {
            var renderService = GetService<SceneStateService>();
            if (renderService != null)
            {
                renderService.ResumeUpdate();
            }
            base.EndUpdate();
        }
        /// <summary>
        /// Not wrapped in BeginUpdate, so each changed property notifies and updates the service on
        /// its own. The values are fixed (azimuth 65, elongation 135) rather than read from
        /// preferences. Because every setter persists, Reset also overwrites the stored lighting
        /// preferences.
        /// </summary>
        public override void Reset()
        {
            LightMode = LightMode.Directional;
            Intensity = 1.0;
            Azimuth = 65;
            Elongation = 135;
            VolumeMaterial = Material.Default;
            GeometryMaterial = Material.Default;
            ResetToneMapping();
        }
        public void ResetToneMapping()
        {
            // Each assignment that changes a value triggers ApplyLighting, so up to three
            // tone-mapping calls reach the service.
            Exposure = DefaultExposure;
            WhitePointCorrection = DefaultWhitePointCorrection;
            Shadows = DefaultShadows;
        }

        internal static calnera.eve.Lightmode MapLightmode(LightMode lightMode)
        {
            // Directional and Point map by name; any other LightMode value falls through to
            // Uniform.
            return lightMode switch
            {
                LightMode.Directional => calnera.eve.Lightmode.Directional,
                LightMode.Point => calnera.eve.Lightmode.Point,
                _ => calnera.eve.Lightmode.Uniform,
            };
        }
    }
}
