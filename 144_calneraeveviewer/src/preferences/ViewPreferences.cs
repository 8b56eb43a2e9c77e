/*
 * View preference category "view-settings" holding display toggles and the measure box opacity.
 * Each property reads with a default and writes through the category, then raises a change
 * notification. The private constructor leaves Current as the only instance.
 */
using TeltaTec.Scripting;

namespace calnera.eveviewer.preferences;

internal class ViewPreferences : Category
{
    private ViewPreferences() : base("view-settings")
    {
        // Self-assignment writes the current or default value back so the key is stored.
        IsOrientationMarkerContextSensitive = IsOrientationMarkerContextSensitive;
        // Forces slice handle interaction on every time the instance is built, overwriting a
        // stored false.
        IsSliceHandleInteractionEnabled = true;
    }

    public bool ShowScalebar
    {
        get { return GetBool(false, "ShowScalebar"); }
        set { SetBool(value, "ShowScalebar"); NotifyPropertyChanged("ShowScalebar"); }
    }

    public bool ShowOrientationCross
    {
        get { return GetBool(true, "ShowOrientationCross"); }
        set { SetBool(value, "ShowOrientationCross"); NotifyPropertyChanged("ShowOrientationCross"); }
    }

    public bool UseZoomToCursor
    {
        get { return GetBool(true, "UseZoomToCursor"); }
        set { SetBool(value, "UseZoomToCursor"); NotifyPropertyChanged("UseZoomToCursor"); }
    }

    public bool IsOrientationMarkerContextSensitive
    {
        get => GetBool(true, "IsOrientationMarkerContextSensitive");
        set { SetBool(value, "IsOrientationMarkerContextSensitive"); NotifyPropertyChanged("IsOrientationMarkerContextSensitive"); }
    }

    public bool IsMomentumEnabled
    {
        get => GetBool(true, "IsMomentumEnabled");
        set { SetBool(value, "IsMomentumEnabled"); NotifyPropertyChanged("IsMomentumEnabled"); }
    }

    public bool ShowMeasurebox
    {
        get { return GetBool(true, "ShowMeasurebox"); }
        set { SetBool(value, "ShowMeasurebox"); NotifyPropertyChanged("ShowMeasurebox"); }
    }

    public float MeasureBoxOpacity
    {
        // Default 0.9 within 0.1 to 1.0; PreferenceHandler reads it when building the measure box
        // setup.
        get { return GetFloat(0.9f, 0.1f, 1.0f, "MeasureBoxOpacity"); }
        set { SetFloat(value, 0.1f, 1.0f, "MeasureBoxOpacity"); NotifyPropertyChanged("MeasureBoxOpacity"); }
    }

    public bool IsSliceHandleInteractionEnabled
    {
        get => GetBool(true, "IsSliceHandleInteractionEnabled");
        set { SetBool(value, "IsSliceHandleInteractionEnabled"); NotifyPropertyChanged("IsSliceHandleInteractionEnabled"); }
    }

    /// <summary>
    /// Shared instance created once on first use of the class.
    /// </summary>
    public static ViewPreferences Current { get; } = new ViewPreferences();
}
