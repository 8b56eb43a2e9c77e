/*
 * Sets up segment morphology: the method, the structuring element, the step count, the
 * inclusion-size filter, the skeleton type and the grouping and merge options. All of these live
 * in an ObjectMorphologySettings object held by the ObjectMorphologyModifier. Every scriptable
 * property reads and writes that settings object directly and raises a change notification only
 * when the value differs. Settings are stored as JSON in the XML element, with the name pattern
 * kept in step with the operation's ObjectNamePattern. Configure adds a step-count check on top of
 * the base validation.
 */
using System;
using System.Reflection;
using System.Xml;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.objectmodification.modifiers;
using calnera.analysis.utils;
using calnera.objectstore.regionmask;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace calnera.analysis.objectmodification.operations;

[Obfuscation]
class ObjectMorphologySettings
{
    /// <summary>
    /// Factory passed to LoadJsonSettings to supply a settings object when loading.
    /// </summary>
    public static ObjectMorphologySettings CreateDefault() => new ObjectMorphologySettings
    {
        Method = AdvancedObjectModification.Erosion,
        Shape = StructuringElement.Ball,
        PerformPlaneWise = true,
        Steps = 1,
        MergeOverlappingObjects = false,
        InclusionSizeFilter = InclusionSizeFilter.All,
        InclusionSize = 100.0,
        SkeletonType = SkeletonLUT.Simple,
        CreateGroups = false,
        ObjectNamePattern = "$n ($o)"
    };

    /// <summary>
    /// The converter stores these enums by name in the JSON rather than by number.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public AdvancedObjectModification Method;
    [JsonConverter(typeof(StringEnumConverter))]
    public StructuringElement Shape;
    public int Steps;
    [JsonConverter(typeof(StringEnumConverter))]
    public InclusionSizeFilter InclusionSizeFilter;
    public double InclusionSize;
    [JsonConverter(typeof(StringEnumConverter))]
    public SkeletonLUT SkeletonType;
    public bool PerformPlaneWise;
    public bool MergeOverlappingObjects { get; set; }
    public bool CreateGroups;
    public string ObjectNamePattern;
}


[Operation(ID, Name = "Segment Morphology", ShortName = "Morphology", CategoryId = "operation.category.volume", HelpId = 1065)]
public class ObjectMorphologyOperation : ObjectModificationOperation<ObjectMorphologyModifier>
{
    private const string ID = "calnera.analysis.volume.Morphology";

    [Scriptable]
    public AdvancedObjectModification Method
    {
        get  => Modifier.Settings.Method;
        set
        {
            if (Method == value) return;
            
            Modifier.Settings.Method = value;
            OnPropertyChanged(nameof(Method));
        }
    }

    [Scriptable]
    public StructuringElement Shape
    {
        get  => Modifier.Settings.Shape;
        set
        {
            if (Shape == value) return;
            
            Modifier.Settings.Shape = value;
            OnPropertyChanged(nameof(Shape));
        }
    }

    [Scriptable]
    public int Steps
    {
        get  => Modifier.Settings.Steps;
        set
        {
            if (Steps == value) return;

            Modifier.Settings.Steps = value;
            OnPropertyChanged(nameof(Steps));
        }
    }

    [Scriptable]
    public InclusionSizeFilter InclusionSizeFilter
    {
        get => Modifier.Settings.InclusionSizeFilter;
        set
        {
            if (InclusionSizeFilter == value) return;

            Modifier.Settings.InclusionSizeFilter = value;
            OnPropertyChanged(nameof(InclusionSizeFilter));
        }
    }

    [Scriptable("InclusionSize")]
    public UnitSetting InclusionSizeAsUnitSetting
    {
        // Wraps the raw InclusionSize as a volume-typed unit value for scripting.
        get =>
            new UnitSetting
            {
                Type = UnitType.Volume,
                Value = InclusionSize
            };
        set
        {
            if (InclusionSizeAsUnitSetting == value) return;

            // The value is converted to a plain volume number and stored through InclusionSize,
            // which raises its own notification in addition to this one.
            InclusionSize = UnitConverter.GetVolume(value);
            OnPropertyChanged(nameof(InclusionSizeAsUnitSetting));
        }
    }

    public double InclusionSize
    {
        get  => Modifier.Settings.InclusionSize;
        set
        {
            if (InclusionSize.Equals(value)) return;

            Modifier.Settings.InclusionSize = value;
            OnPropertyChanged(nameof(InclusionSize));
        }
    }

    [Scriptable]
    public SkeletonLUT SkeletonType
    {
        get => Modifier.Settings.SkeletonType;
        set
        {
            if (SkeletonType == value) return;

            Modifier.Settings.SkeletonType = value;
            OnPropertyChanged(nameof(SkeletonType));
        }
    }


    [Scriptable]
    public bool PerformPlaneWise
    {
        get => Modifier.Settings.PerformPlaneWise;
        set
        {
            if (PerformPlaneWise == value) return;

            Modifier.Settings.PerformPlaneWise = value;
            OnPropertyChanged(nameof(PerformPlaneWise));
        }
    }

    [Scriptable]
    public bool CreateGroups
    {
        get => Modifier.Settings.CreateGroups;
        set
        {
            if (CreateGroups == value) return;

            Modifier.Settings.CreateGroups = value;
            OnPropertyChanged(nameof(CreateGroups));
        }
    }

    [Scriptable]
    public bool MergeOverlappingObjects
    {
        get => Modifier.Settings.MergeOverlappingObjects;
        set
        {
            if (MergeOverlappingObjects == value) return;

            Modifier.Settings.MergeOverlappingObjects = value;
            OnPropertyChanged(nameof(MergeOverlappingObjects));
        }
    }

    protected override ObjectOperationType OperationType => ObjectOperationType.ObjectModification;

    protected override string TaskDescription => "Modifying";

    protected override string OutputPortName => "Modified";

    public override bool RequiresAdditionalPlanesFor2DPreview => false;

    public override bool SupportsPreviewScaling => false;

    public ObjectMorphologyOperation(OperationDescriptor descriptor) : base(descriptor)
    {
        Modifier = new ObjectMorphologyModifier();
        // Takes the pattern from the modifier's settings so that the operation and the settings
        // agree from the start.
        ObjectNamePattern = Modifier.Settings.ObjectNamePattern;
    }

    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
        // Replaces the modifier's whole settings object; the name pattern is then copied back to
        // the operation.
        Modifier.Settings = LoadJsonSettings(json, errorHandler, ObjectMorphologySettings.CreateDefault);
        ObjectNamePattern = Modifier.Settings.ObjectNamePattern;
    }

    public override void SaveSettings(XmlElement element, SerializationContext context)
    {
        // The operation's pattern is the one that gets edited, so it is copied into the settings
        // before serializing.
        Modifier.Settings.ObjectNamePattern = ObjectNamePattern;
        element.InnerText = JsonConvert.SerializeObject(Modifier.Settings);
    }
    
    public override OperationResult Configure()
    {
        // Base validation errors take precedence; the step check runs only on a configuration that
        // otherwise passes.
        var result = base.Configure();

        if (result.IsError)
            return result;
        
        var method = Method;
        // Only these four methods are held to a positive step count. For example, Dilation with
        // Steps 0 fails, while any other method passes with any step count.
        if ((method == AdvancedObjectModification.Erosion ||
             method == AdvancedObjectModification.Dilation ||
             method == AdvancedObjectModification.Opening ||
             method == AdvancedObjectModification.Closing) &&
            Steps <= 0)
        {
            return OperationResult.Error("Steps have to be larger than 0.");
        }
        else return result;
    }
}
