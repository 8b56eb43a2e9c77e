/*
 * Sets up an operation that combines one or two segment inputs according to a chosen action, and
 * passes every setting to an ObjectMathModifier that does the work. The base constructor creates
 * input port 0 first, so the "segments" port made here becomes port 1, the optional second
 * operand. Whether port 1 must be connected follows the modifier's NeedsSecondInput. That
 * requirement is recomputed whenever the action changes or settings are loaded, and Configure
 * rejects the setup when a needed second input is missing. Settings, including the object name
 * pattern, are stored as JSON inside the XML element.
 */
using System;
using System.Linq;
using System.Reflection;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.objectmodification.modifiers;
using calnera.analysis.objectmodification.publishers;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;
using Newtonsoft.Json;

namespace calnera.analysis.objectmodification.operations;

[Operation(ObjectMathOperationID,
    Name = "Object Math",
    CategoryId = "operation.category.volume", HelpId = 1070)]
public class ObjectMathModificationOperation : ObjectModificationOperation<ObjectMathModifier>
{
    public const string ObjectMathOperationID = "calnera.analysis.volume.ObjectMath";
    [Scriptable][Obfuscation]
    public InputId? Input1
    {
        // Yields the first tag connected to port 0, or null when the port has no tags.
        get => InputPorts[0].ObjectTags?.FirstOrDefault();
        set
        {
            // The comparison skips reconnecting the port when the same input is assigned again.
            if (value == Input1) return;
            
            InputPorts[0].SetConnection(value);
        }
    }
    [Scriptable][Obfuscation]
    public InputId Input2 // optional
    {
        get => InputPorts[1].ObjectTags?.FirstOrDefault();
        set
        {
            if (value == Input2) return;
            
            InputPorts[1].SetConnection(value);
        }
    }

    [Scriptable("Action")]
    public ObjectMathModification ModificationType
    {
        get => Modifier.ModificationType;
        set
        {
            if (ModificationType == value) return;
            
            Modifier.ModificationType = value;
            // This must run after the modifier's type is updated, because NeedsSecondInput reads
            // it; otherwise port 1 would keep the requirement of the previous action.
            InputPorts[1].MustBeConnected = NeedsSecondInput;
            OnPropertyChanged(nameof(ModificationType));
        }
    }
    public bool NeedsSecondInput => Modifier.NeedsSecondInput;

    [Scriptable]
    public bool MergeOnlyOverlappingObjects
    {
        get => Modifier.MergeOnlyOverlappingObjects;
        set
        {
            if (MergeOnlyOverlappingObjects == value) return;
            
            Modifier.MergeOnlyOverlappingObjects = value;
            OnPropertyChanged(nameof(MergeOnlyOverlappingObjects));
        }
    }

    [Scriptable]
    public bool UseFullConnectivity
    {
        get => Modifier.UseFullConnectivity;
        set
        {
            if (UseFullConnectivity == value) return;
            
            Modifier.UseFullConnectivity = value;
            OnPropertyChanged(nameof(UseFullConnectivity));
        }
    }

    [Scriptable]
    public bool OnlyModifiedObjects
    {
        get => Modifier.OnlyModifiedObjects;
        set
        {
            if (OnlyModifiedObjects == value) return;
            
            Modifier.OnlyModifiedObjects = value;
            OnPropertyChanged(nameof(OnlyModifiedObjects));
        }
    }

    protected override ObjectOperationType OperationType => ObjectOperationType.ObjectModification;

    protected override string TaskDescription => "ObjectMath";

    protected override string OutputPortName => "ObjectMath";

    public override bool RequiresAdditionalPlanesFor2DPreview => false;

    public override bool SupportsPreviewScaling => false;

    public ObjectMathModificationOperation(OperationDescriptor descriptor) : base(descriptor)
    {
        var segmentsInput = CreateInputPort("segments", StorageType.Objects);
        segmentsInput.SupportedObjectTypes = [(int) ObjectType.Segment];
        
        // The base constructor already created port 0, so this port is InputPorts[1], the port
        // that Input2 and the second-input checks refer to.
        Modifier = new ObjectMathModifier( segmentsInput);
        ObjectNamePattern = "$n ($o)";
    }

    public void UpdateDefaultSettings(InputId input1, InputId input2)
    {
        // Both inputs are compared together so nothing is touched when neither changed; each
        // setter still skips its own unchanged value.
        if (Input1 == input1 && Input2 == input2) return;
            
        Input1 = input1;
        Input2 = input2;
    }
    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
        var settings = LoadJsonSettings(json, errorHandler, ObjectMathSettings.CreateDefault);
        
        Modifier.Settings = settings;
        ObjectNamePattern = settings.ObjectNamePattern;
        // Loaded settings may carry a different action, so the requirement on port 1 is recomputed
        // from the new modifier state.
        InputPorts[1].MustBeConnected = NeedsSecondInput;
    }

    public override void SaveSettings(System.Xml.XmlElement element, SerializationContext context)
    {
        var settings = Modifier.Settings;
        // The current name pattern is written into the settings before serializing, so it
        // round-trips with LoadJsonSettings.
        settings.ObjectNamePattern = ObjectNamePattern;
        element.InnerText = JsonConvert.SerializeObject(settings);
    }

    public override OperationResult Configure()
    {
        // Fails when fewer than two ports exist, or when the action needs a second operand and
        // port 1 has no valid connection. With an action that doesn't need it, an unconnected port
        // 1 passes on to the base checks.
        if (InputPorts == null || InputPorts.Count < 2 || 
            (NeedsSecondInput && !IsPortConnectionValid(InputPorts[1])))
        {
            return OperationResult.Error("No primary input");
        }
        
        return base.Configure();
    }
}
