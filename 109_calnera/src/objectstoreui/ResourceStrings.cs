using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
namespace calnera.objectstoreui;

[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
[DebuggerNonUserCode]
public class ResourceStrings
{
	private static ResourceManager resourceMan;

	private static CultureInfo resourceCulture;

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static ResourceManager ResourceManager
	{
		get
		{
			if (resourceMan == null)
			{
				resourceMan = new ResourceManager("calnera.objectstoreui.ResourceStrings", typeof(ResourceStrings).Assembly);
			}
			return resourceMan;
		}
	}

	[EditorBrowsable(EditorBrowsableState.Advanced)]
	public static CultureInfo Culture
	{
		get
		{
			return resourceCulture;
		}
		set
		{
			resourceCulture = value;
		}
	}

	public static string AdvancedModification_CloseObjects_Header => ResourceManager.GetString("AdvancedModification_CloseObjects_Header", resourceCulture);

	public static string AdvancedModification_CloseObjects_Message => ResourceManager.GetString("AdvancedModification_CloseObjects_Message", resourceCulture);

	public static string AdvancedModification_CloseObjects_Name => ResourceManager.GetString("AdvancedModification_CloseObjects_Name", resourceCulture);

	public static string AdvancedModification_DilateObjects_Header => ResourceManager.GetString("AdvancedModification_DilateObjects_Header", resourceCulture);

	public static string AdvancedModification_DilateObjects_Message => ResourceManager.GetString("AdvancedModification_DilateObjects_Message", resourceCulture);

	public static string AdvancedModification_DilateObjects_Name => ResourceManager.GetString("AdvancedModification_DilateObjects_Name", resourceCulture);

	public static string AdvancedModification_ErodeObjects_Header => ResourceManager.GetString("AdvancedModification_ErodeObjects_Header", resourceCulture);

	public static string AdvancedModification_ErodeObjects_Message => ResourceManager.GetString("AdvancedModification_ErodeObjects_Message", resourceCulture);

	public static string AdvancedModification_ErodeObjects_Name => ResourceManager.GetString("AdvancedModification_ErodeObjects_Name", resourceCulture);

	public static string AdvancedModification_ExtractInclusions_Header => ResourceManager.GetString("AdvancedModification_ExtractInclusions_Header", resourceCulture);

	public static string AdvancedModification_ExtractInclusions_Message => ResourceManager.GetString("AdvancedModification_ExtractInclusions_Message", resourceCulture);

	public static string AdvancedModification_ExtractInclusions_Name => ResourceManager.GetString("AdvancedModification_ExtractInclusions_Name", resourceCulture);

	public static string AdvancedModification_ExtractSkeleton_Header => ResourceManager.GetString("AdvancedModification_ExtractSkeleton_Header", resourceCulture);

	public static string AdvancedModification_ExtractSkeleton_Name => ResourceManager.GetString("AdvancedModification_ExtractSkeleton_Name", resourceCulture);

	public static string AdvancedModification_FillInclusions_Header => ResourceManager.GetString("AdvancedModification_FillInclusions_Header", resourceCulture);

	public static string AdvancedModification_FillInclusions_Message => ResourceManager.GetString("AdvancedModification_FillInclusions_Message", resourceCulture);

	public static string AdvancedModification_FillInclusions_Name => ResourceManager.GetString("AdvancedModification_FillInclusions_Name", resourceCulture);

	public static string AdvancedModification_MessageObjectStatistics => ResourceManager.GetString("AdvancedModification_MessageObjectStatistics", resourceCulture);

	public static string AdvancedModification_OpenObjects_Header => ResourceManager.GetString("AdvancedModification_OpenObjects_Header", resourceCulture);

	public static string AdvancedModification_OpenObjects_Message => ResourceManager.GetString("AdvancedModification_OpenObjects_Message", resourceCulture);

	public static string AdvancedModification_OpenObjects_Name => ResourceManager.GetString("AdvancedModification_OpenObjects_Name", resourceCulture);

	public static string FeatureEditor_FeatureName => ResourceManager.GetString("FeatureEditor_FeatureName", resourceCulture);

	public static string FeatureEditor_FeatureNameAlreadyExists => ResourceManager.GetString("FeatureEditor_FeatureNameAlreadyExists", resourceCulture);

	public static string FeatureEditor_InvalidFeatureName => ResourceManager.GetString("FeatureEditor_InvalidFeatureName", resourceCulture);

	public static string MathFeatureEditor_CancelButton => ResourceManager.GetString("MathFeatureEditor_CancelButton", resourceCulture);

	public static string MathFeatureEditor_FeatureTypeMismatch => ResourceManager.GetString("MathFeatureEditor_FeatureTypeMismatch", resourceCulture);

	public static string MathFeatureEditor_Formula => ResourceManager.GetString("MathFeatureEditor_Formula", resourceCulture);

	public static string MathFeatureEditor_FormulaMissingFunctions => ResourceManager.GetString("MathFeatureEditor_FormulaMissingFunctions", resourceCulture);

	public static string MathFeatureEditor_Header => ResourceManager.GetString("MathFeatureEditor_Header", resourceCulture);

	public static string MathFeatureEditor_InvalidFormula => ResourceManager.GetString("MathFeatureEditor_InvalidFormula", resourceCulture);

	public static string MathFeatureEditor_MissingFeature => ResourceManager.GetString("MathFeatureEditor_MissingFeature", resourceCulture);

	public static string MathFeatureEditor_OkButton => ResourceManager.GetString("MathFeatureEditor_OkButton", resourceCulture);

	public static string MathFeatureEditor_Parameters => ResourceManager.GetString("MathFeatureEditor_Parameters", resourceCulture);

	public static string MathFeatureEditor_SelectFeature => ResourceManager.GetString("MathFeatureEditor_SelectFeature", resourceCulture);

	public static string MathFeatureEditor_Unit => ResourceManager.GetString("MathFeatureEditor_Unit", resourceCulture);

	public static string MathFeatureEditor_UnitWarning => ResourceManager.GetString("MathFeatureEditor_UnitWarning", resourceCulture);

	internal ResourceStrings()
	{
	}
}
