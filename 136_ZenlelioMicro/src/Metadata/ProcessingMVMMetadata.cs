/*
 * Keeps multiview processing settings as named elements in the inherited Storage. These are an
 * optional persisted multiview parameter, an optional third dimension and registration dimension,
 * and a cut rectangle held as four integer elements. Each optional property reads null when its
 * element is absent, and setting it to null removes the element. Saving writes the base content
 * first and then merges Storage into the target.
 */
using System.Windows;
using System.Xml.Linq;

using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Metadata;

public class ProcessingMVMMetadata : MetadataStore
{
    /// <summary>
    /// Returned by GetSchemaPath, so every instance shares this one array.
    /// </summary>
    private static string[] schemaPath = ["MVMProcessing"];   
    
    public bool HasMultiviewParameter => Storage.HasElement("MultiviewParameter");

    public IXPersistable? MultiviewParameter
    {
        get
        {
            if (!HasMultiviewParameter)
                return null;
            
            // Reads the element back as a MultiviewParameter and hands out only its wrapped
            // Parameter.
            return GetObject<MultiviewParameter>("MultiviewParameter").Parameter;

        }
        
        private set
        {
            if (value == null)
            {
                Storage.RemoveElement("MultiviewParameter");
            }
            else
            {
                // Reuses an existing element rather than adding a second one with the same name.
                var multiviewStorage = Storage.GetElement("MultiviewParameter") ??
                                       Storage.AddElement("MultiviewParameter");
                (new MultiviewParameter(value)).SaveToXml(multiviewStorage);
            }
        }
    }

    public bool HasThirdDimension => Storage.HasElement("ThirdDimension");

    public ThirdProcessingDimension? ThirdDimension
    {
        get
        {
            // Null means the element is missing; when it is present, None is passed as the
            // conversion fallback.
            return HasThirdDimension ? Storage.GetConvertedElementValue("ThirdDimension", ThirdProcessingDimension.None) : null;
        }

        set
        {
            if (value != null)
            {
                SetValue("ThirdDimension", value);
            }
            else
            {
                Storage.RemoveElement("ThirdDimension");
            }
        }
    }
    
    public bool HasRegistrationDimension => Storage.HasElement("RegistrationDimension");

    public Imaging.ImageDimension? RegistrationDimension
    {
        get
        {
            return HasRegistrationDimension ? Storage.GetConvertedElementValue("RegistrationDimension", Imaging.ImageDimension.None) : null;
        }

        set
        {
            if (value != null)
            {
                SetValue("RegistrationDimension", value);
            }
            else
            {
                Storage.RemoveElement("RegistrationDimension");
            }
        }
    }
    public bool HasCutRectangle
    {
        get
        {
            // All four elements must exist, so a partial set reads as no rectangle and the getter
            // returns Int32Rect.Empty.
            return Storage.HasElement("CutX") && Storage.HasElement("CutY") && Storage.HasElement("CutWidth") &&
                   Storage.HasElement("CutHeight");
        }
    }

    public Int32Rect CutRectangle
    {
        get
        {
            if (HasCutRectangle)
            {
                return new Int32Rect(GetValue("CutX", 0),
                    GetValue("CutY", 0),
                    GetValue("CutWidth", 0),
                    GetValue("CutHeight", 0));
            }
            return Int32Rect.Empty;
        }

        // Writes all four values unconditionally, so assigning Int32Rect.Empty stores zeros
        // instead of removing the elements, and HasCutRectangle then reads true.
        set
        {
            SetValue("CutX", value.X);
            SetValue("CutY", value.Y);
            SetValue("CutWidth", value.Width);
            SetValue("CutHeight", value.Height);
        }
    }

    /// <summary>
    /// Public entry to the private setter, which saves the value wrapped in a MultiviewParameter.
    /// </summary>
    public void SetMultiviewParameter(IXPersistable multiviewParameter)
    {
        MultiviewParameter = multiviewParameter;
    }

    public IXPersistable? GetRotationTransforms(string subsetKey)
    {
        if (HasMultiviewParameter)
        {
            // The null-forgiving operator relies on the check above. The stored parameter is
            // wrapped again to look up transforms for the subset key.
            return new MultiviewParameter(MultiviewParameter!).GetRotationTransforms(subsetKey);
        }

        return null;
    }
    
    /// <summary>
    /// Create a clone of ProcessingMVMMetadata.
    /// </summary>
    public ProcessingMVMMetadata Clone()
    {
        var clone = new ProcessingMVMMetadata();

        AddClonedItems(clone);

        return clone;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);

        // Base content is written first, and then this instance's elements are merged in.
        st.MergeXmlContent(Storage);
    }

    protected override string[] GetSchemaPath()
    {
        return schemaPath;
    }
}
