/*
 * Sets up watershed-based splitting of segments. It exposes the splitter's sensitivity as a
 * fraction and as a percentage, and stores the splitter's Level together with the object name
 * pattern as JSON. Only Level and the pattern are written to and read from the settings; the
 * sensitivity itself goes straight to the modifier.
 */
using System.Reflection;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.objectmodification.modifiers;
using calnera.analysis.utils;
using Newtonsoft.Json;

namespace calnera.analysis.objectmodification.operations;

[Obfuscation]
class ObjectSplitSettings
{
    public static ObjectSplitSettings CreateDefault() => new()
    {
        Level = SplitSensitivityConverter.ToLevel(0.9, 1000000),
        ObjectNamePattern = "$n ($o)"
    };

    public double Level;
    public string ObjectNamePattern;
}

[Operation(ObjectSplitOperationID, Name = "Splitting", CategoryId = "operation.category.volume", HelpId = 1072)]
public class ObjectSplitOperation : ObjectModificationOperation<WatershedBasedObjectSplitter>
{
    public const string ObjectSplitOperationID = "calnera.analysis.volume.ObjectSplit";
    protected override ObjectOperationType OperationType => ObjectOperationType.ObjectModification;

    protected override string TaskDescription => "Splitting";

    protected override string OutputPortName => "Split";

    public override bool RequiresAdditionalPlanesFor2DPreview => false;

    public override bool SupportsPreviewScaling => false;
    [Scriptable(Name = "SplitSensitivity")]
    public double SplitSensitivityAsPercentage
    {
        // Scripts use percent: setting 90 stores a sensitivity of 0.9, and reading it back returns
        // 90.
        get => SplitSensitivity * 100;
        set => SplitSensitivity = value / 100;
    }
    public double SplitSensitivity
    {
        get  => Modifier.SplitSensitivity;
        set
        {
            // Exact floating-point comparison, so only an identical value skips the notification.
            if (SplitSensitivity == value) return;
            
            Modifier.SplitSensitivity = value;
            OnPropertyChanged(nameof(SplitSensitivity));
        }
    }
    
    public ObjectSplitOperation(OperationDescriptor descriptor) : base(descriptor)
    {
        Modifier = new WatershedBasedObjectSplitter();
        ObjectNamePattern = "$n ($o)";
    }

    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
        var settings = LoadJsonSettings(json, errorHandler, ObjectSplitSettings.CreateDefault);
        // Only Level goes back to the splitter; the name pattern goes back to the operation.
        Modifier.Level = settings.Level;
        ObjectNamePattern = settings.ObjectNamePattern;
    }

    public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
    {
        // Starting from defaults and then overwriting both fields yields settings with the
        // splitter's current Level and the operation's pattern.
        var settings = ObjectSplitSettings.CreateDefault();
        settings.Level = Modifier.Level;
        settings.ObjectNamePattern = ObjectNamePattern;
        element.InnerText = JsonConvert.SerializeObject(settings);
    }
}
