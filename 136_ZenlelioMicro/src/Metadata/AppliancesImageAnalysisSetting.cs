using System;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Metadata;

/// <summary>Class representing the appliances image analysis settings.</summary>
public class AppliancesImageAnalysisSetting : RuntimeExtensibleMetadataStore
{
	/// <summary>The xml element name for the image analysis setting.</summary>
	public const string ImageAnalysisSettingXmlElementName = "ImageAnalysisSetting";

	/// <summary>Sets the image analysis setting.</summary>
	/// <param name="setting">The image analysis setting.</param>
	/// <exception cref="ArgumentNullException">setting is <see langword="null" />.</exception>
	public void SetImageAnalysisSetting(IDeepCloneablePersistable setting)
	{
		// A null setting is rejected here so the store never holds a null live object under this
		// name.
		ArgumentNullException.ThrowIfNull(setting);
		// Registering the live object also drops any raw "ImageAnalysisSetting" child from the
		// storage, so from now on its data lives only in the object and is written back on save.
		SetLiveObject(ImageAnalysisSettingXmlElementName, setting);
	}

	/// <summary>Gets the image analysis setting.</summary>
	/// <returns>The <see cref="IDeepCloneablePersistable" />.</returns>
	public IDeepCloneablePersistable? GetImageAnalysisSetting() => GetLiveObject(ImageAnalysisSettingXmlElementName);
}
