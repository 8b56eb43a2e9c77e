/*
 * Holds the dialog's user settings as one object that is loaded lazily as JSON from the
 * "objectstoreui" preferences node under the key "settings" and written back by Save. Static
 * helpers turn saved column settings into feature columns and back. They drop entries whose
 * feature is unknown or whose value index is out of range, and put any fixed UI features not
 * already present at the front. The smaller classes below are plain data that the JSON serializer
 * reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using calnera.browser.preferences;
using calnera.objectstore.features;
using calnera.objectstoreui.preferences;
using Newtonsoft.Json;

namespace calnera.objectstoreui.dialog;

[System.Reflection.Obfuscation]
class DialogSettings {
    /// <summary>
    /// These defaults apply to a fresh instance and to any property missing from the stored JSON.
    /// </summary>
    public bool IsPinned { get; set; } = true;

    public Rectangle Bounds { get; set; } = Rectangle.Empty;

    public bool ShowTags { get; set; } = true;

    public bool ShowStatistics { get; set; }

    public float WidthTags { get; set; }

    public float WidthStatistics { get; set; }

    public FeatureColumnSetting[] View1 { get; set; }

    public FeatureColumnSetting[] View2 { get; set; }

    public SummarySetting SummarySetting1 { get; set; }

    public SummarySetting SummarySetting2 { get; set; }

    private const string Preferences_ID = "objectstoreui";
    private const string Preferences_Settings = "settings";

    private static IPreferencesNode PreferencesNode => Browser.PreferencesService.getPreferencesRootNode( Preferences_ID );

    private static DialogSettings m_instance;
    /// <summary>
    /// Created on first access and then kept, so later changes to the stored preference are not
    /// read again.
    /// </summary>
    public static DialogSettings Instance {
        get {
            if( m_instance == null ) {
                m_instance = Load();
            }
            return m_instance;
        }
    }

    /// <summary>
    /// Does nothing if Instance was never read, because nothing has been loaded to store.
    /// </summary>
    public static void Save() {
        if( m_instance == null ) {
            return;
        }
        string json = JsonConvert.SerializeObject( m_instance );
        PreferencesNode.setString( Preferences_Settings, json );
    }

    /// <summary>
    /// A missing, empty or unreadable value yields a new instance with default values;
    /// deserialization errors are swallowed.
    /// </summary>
    private static DialogSettings Load() {
        string json = PreferencesNode.getString( Preferences_Settings, null );
        DialogSettings s = null;
        try {
            if( !string.IsNullOrEmpty( json ) ) {
                s = JsonConvert.DeserializeObject<DialogSettings>( json );
            }
        } catch( Exception ) { }

        if( s == null ) {
            s = new();
        }

        return s;
    }

    /// <summary>
    /// Defaults are used only when the array is null or empty; if every saved entry is dropped as
    /// invalid, only the fixed columns remain. Fixed features that are already in the list are not
    /// added again, and the missing ones go before the saved columns.
    /// </summary>
    public static List<FeatureColumn> ToFeatureColumns( FeatureColumnSetting[] settings ) {
        List<FeatureColumn> columns = new();
        if( settings == null || settings.Length == 0 ) {
            AddColumns( columns, KnownFeatures.DefaultUIFeatures, false );
        } else {
            foreach( FeatureColumnSetting setting in settings ) {
                IFeatureDescriptor<IFeature> descriptor = FeatureRegistry.Instance.GetFeatureDescriptor( setting.Id );
                if( descriptor != null && setting.Value >= 0 && setting.Value < descriptor.ValueCount ) {
                    FeatureColumn column = new(descriptor, setting.Value);
                    column.ApplySettings( setting );
                    columns.Add( column );
                }
            }
        }
        AddColumns( columns, KnownFeatures.FixedUIFeatures, true );
        return columns;
    }

    /// <summary>
    /// Lazy sequence that creates a column for each reference whose feature is registered and whose
    /// value index is in range, and silently skips the rest.
    /// </summary>
    internal static IEnumerable<FeatureColumn> CreateFeatureColumns( IEnumerable<FeatureValueReference> items ) {
        foreach (FeatureValueReference item in items) {
            var descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(item.FeatureId);
            if (descriptor != null && item.ValueIndex >= 0 && item.ValueIndex < descriptor.ValueCount)
            {
                yield return new FeatureColumn(descriptor, item.ValueIndex);
            }
        }
    }

    public static FeatureColumnSetting[] ToColumnSettings( IEnumerable<FeatureColumn> columns ) {
        return columns.Select( column => column.GetSetting() ).ToArray();
    }

    private static void AddColumns( List<FeatureColumn> columns, FeatureValueReference[] references, bool insertFront ) {
        // Skips references that already have a column with the same feature id and value index,
        // then inserts the rest as a block at the front or the end.
        IEnumerable<FeatureColumn> tmp = CreateFeatureColumns(references.Where(x => !columns.Any(c => c.Feature.Id == x.FeatureId && c.ValueIndex == x.ValueIndex)));
        columns.InsertRange( insertFront ? 0 : columns.Count, tmp );
    }
}

[System.Reflection.Obfuscation]
class DialogOpeningSettings {
    public bool? ShowTags { get; set; }
}

[System.Reflection.Obfuscation]
public class FeatureColumnSetting {
    public string Id { get; set; }
    public int Value { get; set; }
    public int Width { get; set; }

    /// <summary>
    /// When the stored JSON lacks this property, the object keeps the current global default.
    /// </summary>
    public int FixedDecimals { get; set; } = ObjectPreferences.FixedDecimals;

    public Color? FeatureColor { get; set; }
}

[System.Reflection.Obfuscation]
public class SummarySetting {
    public bool IsEnabled { get; set; }
    public bool ShowBarchart { get; set; }
    public bool SelectedOnly { get; set; }
    public string[] ActiveValueNames { get; set; }
}
