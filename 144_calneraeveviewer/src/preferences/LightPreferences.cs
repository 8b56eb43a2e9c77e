/*
 * Lighting settings kept in the "light-settings-v2" preference category. Each property reads
 * through the category's typed getters with a default and a minimum and maximum, and writes
 * through the matching setter with the same bounds, then raises a change notification under the
 * property's own name. The enum property is stored as its integer value. The private constructor
 * leaves Current as the only instance.
 */
using TeltaTec.Scripting;

namespace calnera.eveviewer.preferences;

using viewer;
using Services;

internal class LightPreferences : Category
{
    /// <summary>
    /// Private, so every caller shares the single instance exposed by Current.
    /// </summary>
    private LightPreferences() : base("light-settings-v2")
    {
    }

    public double Intensity
    {
        // Default 1.0 within 0.01 to 3.0; the lower bound is a float literal widened to double, so
        // it is the float nearest 0.01 rather than exactly 0.01.
        get { return GetDouble(1.0, 0.01f, 3.0, "Intensity"); }
        set { SetDouble(value, 0.01f, 3.0, "Intensity"); NotifyPropertyChanged("Intensity"); }
    }

    public int Azimuth
    {
        // Default 65 within 0 to 90.
        get { return GetInt32(65, 0, 90, "Azimuth"); }
        set { SetInt32(value, 0, 90, "Azimuth"); NotifyPropertyChanged("Azimuth"); }
    }

    public int Elongation
    {
        // Default 135 within -180 to 180.
        get { return GetInt32(135, -180, 180, "Elongation"); }
        set { SetInt32(value, -180, 180, "Elongation"); NotifyPropertyChanged("Elongation"); }
    }

    public LightMode LightMode
    {
        // Stored as an int bounded by the underlying values of Uniform and Point, so reordering or
        // renumbering the enum changes which stored numbers are accepted; default is Uniform.
        get { return (LightMode)GetInt32((int)LightMode.Uniform, (int)LightMode.Uniform, (int)LightMode.Point, "LightMode"); }
        set { SetInt32((int)value, (int)LightMode.Uniform, (int)LightMode.Point, "LightMode"); NotifyPropertyChanged("LightMode"); }
    }

    public bool EnhancedUniform
    {
        // Boolean setting with no range; defaults to true.
        get { return GetBool(defaultValue: true, "EnhancedUniform"); }
        set { SetBool(value, "EnhancedUniform"); NotifyPropertyChanged("EnhancedUniform"); }
    }

    public double VolumeShininess
    {
        // Volume and geometry shininess start from the same Material default but are kept under
        // separate keys, so they can diverge once set.
        get { return GetDouble(Material.Default.Shininess, 0.0, 1.0, "VolumeShininess"); }
        set { SetDouble(value, 0.0, 1.0, "VolumeShininess"); NotifyPropertyChanged("VolumeShininess"); }
    }

    public double GeometryShininess
    {
        get { return GetDouble(Material.Default.Shininess, 0.0, 1.0, "GeometryShininess"); }
        set { SetDouble(value, 0.0, 1.0, "GeometryShininess"); NotifyPropertyChanged("GeometryShininess"); }
    }

    public float Exposure
    {
        // Exposure default comes from the lighting settings model, bounded to 0.5 through 10.
        get { return GetFloat(LightingSettingsModel.DefaultExposure, 0.5f, 10f, "Exposure"); }
        set { SetFloat(value, 0.5f, 10f, "Exposure"); NotifyPropertyChanged("Exposure"); }
    }

    public float WhitePointCorrection
    {
        // Symmetric range from -5 to 5 around zero.
        get { return GetFloat(LightingSettingsModel.DefaultWhitePointCorrection, -5f, 5f, "WhitePointCorrection"); }
        set { SetFloat(value, -5f, 5f, "WhitePointCorrection"); NotifyPropertyChanged("WhitePointCorrection"); }
    }

    public float Shadows
    {
        // Symmetric range from -2.5 to 2.5.
        get { return GetFloat(LightingSettingsModel.DefaultShadows, -2.5f, 2.5f, "Shadows"); }
        set { SetFloat(value, -2.5f, 2.5f, "Shadows"); NotifyPropertyChanged("Shadows"); }
    }

    public double VolumetricDiffuseStrength
    {
        // The three volumetric strengths take their defaults from Material.Default's diffuse,
        // specular and ambient values, each limited to 0 through 1.
        get { return GetDouble(Material.Default.Diffuse, 0.0, 1.0, "VolumetricDiffuseStrength"); }
        set { SetDouble(value, 0.0, 1.0, "VolumetricDiffuseStrength"); NotifyPropertyChanged("VolumetricDiffuseStrength"); }
    }

    public double VolumetricSpecularStrength
    {
        get { return GetDouble(Material.Default.Specular, 0.0, 1.0, "VolumetricSpecularStrength"); }
        set { SetDouble(value, 0.0, 1.0, "VolumetricSpecularStrength"); NotifyPropertyChanged("VolumetricSpecularStrength"); }
    }

    public double VolumetricAmbientStrength
    {
        get { return GetDouble(Material.Default.Ambient, 0.0, 1.0, "VolumetricAmbientStrength"); }
        set { SetDouble(value, 0.0, 1.0, "VolumetricAmbientStrength"); NotifyPropertyChanged("VolumetricAmbientStrength"); }
    }

    public double GeometryDiffuseStrength
    {
        // Geometry strengths mirror the volumetric ones with the same defaults and bounds but
        // independent keys.
        get { return GetDouble(Material.Default.Diffuse, 0.0, 1.0, "GeometryDiffuseStrength"); }
        set { SetDouble(value, 0.0, 1.0, "GeometryDiffuseStrength"); NotifyPropertyChanged("GeometryDiffuseStrength"); }
    }

    public double GeometrySpecularStrength
    {
        get { return GetDouble(Material.Default.Specular, 0.0, 1.0, "GeometrySpecularStrength"); }
        set { SetDouble(value, 0.0, 1.0, "GeometrySpecularStrength"); NotifyPropertyChanged("GeometrySpecularStrength"); }
    }

    public double GeometryAmbientStrength
    {
        get { return GetDouble(Material.Default.Ambient, 0.0, 1.0, "GeometryAmbientStrength"); }
        set { SetDouble(value, 0.0, 1.0, "GeometryAmbientStrength"); NotifyPropertyChanged("GeometryAmbientStrength"); }
    }

    /// <summary>
    /// Shared instance created once on first use of the class.
    /// </summary>
    public static LightPreferences Current { get; } = new LightPreferences();
}
