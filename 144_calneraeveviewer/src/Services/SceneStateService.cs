using calnera.eve;
using calnera.eve.model;

namespace calnera.eveviewer.Services
{
    /// <summary>
    /// Service responsible for lighting and material appearance in the 4D viewer.
    /// 
    /// Manages:
    /// - Scene light direction, intensity, and mode
    /// - Tone mapping (exposure, white point, shadows)
    /// - Volume rendering material properties (ambient, diffuse, specular, shininess)
    /// - Geometry (segment mesh) material properties
    /// 
    /// All rendering state changes are properly notified via <see cref="ServiceBase.NotifyRenderModelChanged"/>.
    /// 
    /// This service handles appearance; <see cref="RenderService"/> handles geometry/camera rendering settings.
    /// </summary>
    internal class SceneStateService : ServiceBase
    {
        public SceneStateService(EveViewerModel viewModel)
            : base(viewModel)
        {
        }

        /// <summary>
        /// Sets the scene light to the specified values.
        /// </summary>
        /// <param name="azimut">Light azimut.</param>
        /// <param name="elongation">Light elongation.</param>
        /// <param name="intensity">Light intensity.</param>
        /// <param name="mode">Light mode, or null to keep current.</param>
        /// <param name="isToneMappingEnabled">Tone mapping enabled state, or null to keep current.</param>
        public void SetLight(float azimut, float elongation, float intensity, Lightmode? mode = null, bool? isToneMappingEnabled = null)
        {
            if (EveModel == null) return;

            // Mode and tone mapping are left unchanged when null, but intensity and direction are
            // always overwritten.
            if (mode != null)
                EveModel.RenderSettings.Light.Lightmode = mode.Value;

            if (isToneMappingEnabled != null)
                EveModel.RenderSettings.Light.EnhancedUniform = isToneMappingEnabled.Value;

            EveModel.RenderSettings.Light.Intensity = intensity;
            EveModel.RenderSettings.Light.SetDirection(azimut, elongation);

            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        /// <summary>
        /// Sets the material properties for volume rendering.
        /// </summary>
        /// <param name="material">The material to apply to volume rendering.</param>
        public void SetVolumeMaterial(Material material)
        {
            if (EveModel == null) return;

            // Volume and geometry materials write separate light fields, so setting one never
            // affects the other.
            EveModel.RenderSettings.Light.VolumetricAmbientStrength = material.Ambient;
            EveModel.RenderSettings.Light.VolumetricDiffuseStrength = material.Diffuse;
            EveModel.RenderSettings.Light.VolumetricSpecularStrength = material.Specular;
            EveModel.RenderSettings.Light.VolumeShininess = material.Shininess;

            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        /// <summary>
        /// Sets tone-mapping parameters for volume rendering.
        /// </summary>
        /// <param name="exposure">Exposure value.</param>
        /// <param name="whitePointCorrection">White point correction.</param>
        /// <param name="shadows">Shadow strength.</param>
        public void SetVolumeToneMapping(float exposure, float whitePointCorrection, float shadows)
        {
            if (EveModel == null) return;

            // The static helper is kept separate so tone mapping can be applied to any model; only
            // this wrapper raises the notice.
            ApplyToneMapping(EveModel, exposure, whitePointCorrection, shadows);
            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        /// <summary>
        /// Sets the material properties for geometry (segments) rendering.
        /// </summary>
        /// <param name="material">The material to apply to geometry rendering.</param>
        public void SetGeometryMaterial(Material material)
        {
            if (EveModel == null) return;

            EveModel.RenderSettings.Light.GeometryAmbientStrength = material.Ambient;
            EveModel.RenderSettings.Light.GeometryDiffuseStrength = material.Diffuse;
            EveModel.RenderSettings.Light.GeometrySpecularStrength = material.Specular;
            EveModel.RenderSettings.Light.GeometryShininess = material.Shininess;

            NotifyRenderModelChanged(EveModelChanges.Rendering);
        }

        #region Static Utility Methods

        /// <summary>
        /// Applies tone mapping to the specified model.
        /// </summary>
        /// <param name="model">The model to apply tone mapping to.</param>
        /// <param name="exposure">Exposure value.</param>
        /// <param name="whitePointCorrection">White point correction.</param>
        /// <param name="shadows">Shadow value.</param>
        public static void ApplyToneMapping(EveModel model, float exposure, float whitePointCorrection, float shadows)
        {
            // WhitePoint scales exposure by (1 + correction); e.g. exposure 2 and correction 0.5
            // give 2 + 2*0.5 = 3.
            float correctedGamma = exposure + exposure * whitePointCorrection;

            model.RenderSettings.Light.Exposure = exposure;
            model.RenderSettings.Light.WhitePoint = correctedGamma;
            // Highlights is pinned to 0.25 on every call and is not exposed as a parameter.
            model.RenderSettings.Light.Highlights = 0.25f;
            model.RenderSettings.Light.Shadows = shadows;
        }

        #endregion
    }
}
