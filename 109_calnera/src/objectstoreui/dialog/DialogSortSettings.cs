/*
 * Stores the primary and secondary grid sort settings as JSON strings under a "sort" preferences
 * node. Each property read loads and deserializes the value afresh, with no caching. Each write
 * compares with the stored value and saves only when it differs. SortFeatureSetting defines the
 * value equality used for that comparison.
 */
using System;
using calnera.browser.preferences;
using calnera.objectstoreui.data;
using Newtonsoft.Json;

namespace calnera.objectstoreui.dialog;

[System.Reflection.Obfuscation]
public class DialogSortSettings {
    private const string Preferences_ID = "objectstoreui";
    private const string Preferences_NodeId = "sort";
    private const string Preferences_Primary_Settings = "primary";
    private const string Preferences_Secondary_Settings = "secondary";

    /// <summary>
    /// The setter reads the stored value first; assigning null never writes, because Save ignores
    /// null.
    /// </summary>
    public static SortFeatureSetting PrimaryOrderSetting {
        get { return Load( Preferences_Primary_Settings ); }
        set {
            if( PrimaryOrderSetting == value ) {
                return;
            }

            Save( value, Preferences_Primary_Settings );
        }
    }

    public static SortFeatureSetting SecondaryOrderSetting {
        get { return Load( Preferences_Secondary_Settings ); }
        set {
            if( SecondaryOrderSetting == value ) {
                return;
            }

            Save( value, Preferences_Secondary_Settings );
        }
    }

    /// <summary>
    /// Missing or unreadable JSON gives a default of no feature, value 0 and ascending order;
    /// deserialization errors are swallowed.
    /// </summary>
    private static SortFeatureSetting Load( string key ) {
        string json = PreferencesNode.getString( key, null );
        SortFeatureSetting s = null;
        try {
            if( !string.IsNullOrEmpty( json ) ) {
                s = JsonConvert.DeserializeObject<SortFeatureSetting>( json );
            }
        } catch( Exception ) { }

        if( s == null ) {
            s = new() {
                FeatureId = null,
                FeatureValue = 0,
                Direction = SortDirection.Ascending
            };
        }

        return s;
    }

    private static void Save( SortFeatureSetting setting, string key ) {
        if( setting == null ) {
            return;
        }
        string json = JsonConvert.SerializeObject( setting );
        PreferencesNode.setString( key, json );
    }

    public static IPreferencesNode PreferencesNode => Browser.PreferencesService.getPreferences( Preferences_ID )
        .getPreferencesNode( Preferences_NodeId );
}

[System.Reflection.Obfuscation]
public class SortFeatureSetting {
    public string FeatureId { get; set; }

    public int FeatureValue { get; set; }

    public SortDirection Direction { get; set; }

    /// <summary>
    /// Two settings are equal when both are null, or when feature id, value and direction all
    /// match. The casts to object make the null checks compare references instead of calling this
    /// operator again.
    /// </summary>
    public static bool operator ==( SortFeatureSetting setting1, SortFeatureSetting setting2 ) {
        if( (object)setting1 == null ) {
            return (object)setting2 == null;
        }

        if( (object)setting2 == null ) {
            return false;
        } else if( setting1.FeatureId != setting2.FeatureId ) {
            return false;
        } else if (setting1.FeatureValue != setting2.FeatureValue) { 
            return false;
        } else if (setting1.Direction != setting2.Direction) {
            return false;
        }

        return true;
    }

    public static bool operator !=( SortFeatureSetting a, SortFeatureSetting b ) {
        return !( a == b );
    }
}
