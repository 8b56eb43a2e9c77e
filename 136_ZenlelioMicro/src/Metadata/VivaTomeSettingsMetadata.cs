/*
 * Holds optional processing settings, each a nullable value that is present only when its element
 * exists in the underlying storage. A getter first checks for the element and returns null when it
 * is absent. Otherwise, enum settings are converted from the stored element with a fallback, and
 * the boolean and integer settings are read through GetValue. Setting null removes the element and
 * setting a value writes it through SetValue, so "unset" and a stored value stay distinguishable.
 * Clone builds a new instance and copies the items into it.
 */
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Metadata;

public class VivaTomeSettingsMetadata : MetadataStore
{
  private static string[] schemaPath = new string[1] { "VivaTomeSettings" };

  private const AuroxProcessingMode DefaultProcessingMode = AuroxProcessingMode.Sectioned;

  private const CompensationMode DefaultCompensationMode = CompensationMode.Calibration;

  private const NormalizeMode DefaultNormalizeMode = NormalizeMode.Clip;

  /// <summary>
  /// Tests the storage directly, so it reports whether the element exists, whether it was set here
  /// or loaded.
  /// </summary>
  public bool HasProcessingModeSetting => ((IXStorage)base.Storage).HasElement("ProcessingModeSetting");

  public AuroxProcessingMode? ProcessingModeSetting
  {
    get
    {
      if (!HasProcessingModeSetting)
      {
        return null;
      }
      // This fallback is only used once the element exists, because the absent case has already
      // returned null.
      AuroxProcessingMode defaultValue = AuroxProcessingMode.Sectioned;
      return ((IXStorage)base.Storage).GetConvertedElementValue<AuroxProcessingMode>("ProcessingModeSetting", defaultValue);
    }
    set
    {
      // A null value removes the element, so HasProcessingModeSetting turns false and the getter
      // returns null again.
      if (!value.HasValue)
      {
        ((IXStorage)base.Storage).RemoveElement("ProcessingModeSetting");
      }
      else
      {
        SetValue("ProcessingModeSetting", value);
      }
    }
  }

  public bool HasCompensationModeSetting => ((IXStorage)base.Storage).HasElement("CompensationModeSetting");

  public CompensationMode? CompensationModeSetting
  {
    get
    {
      if (!HasCompensationModeSetting)
      {
        return null;
      }
      CompensationMode defaultValue = CompensationMode.Calibration;
      return ((IXStorage)base.Storage).GetConvertedElementValue<CompensationMode>("CompensationModeSetting", defaultValue);
    }
    set
    {
      if (!value.HasValue)
      {
        ((IXStorage)base.Storage).RemoveElement("CompensationModeSetting");
      }
      else
      {
        SetValue("CompensationModeSetting", value);
      }
    }
  }

  public bool HasNormalizeModeSetting => ((IXStorage)base.Storage).HasElement("NormalizeModeSetting");

  public NormalizeMode? NormalizeModeSetting
  {
    get
    {
      if (!HasNormalizeModeSetting)
      {
        return null;
      }
      NormalizeMode defaultValue = NormalizeMode.Clip;
      return ((IXStorage)base.Storage).GetConvertedElementValue<NormalizeMode>("NormalizeModeSetting", defaultValue);
    }
    set
    {
      if (!value.HasValue)
      {
        ((IXStorage)base.Storage).RemoveElement("NormalizeModeSetting");
      }
      else
      {
        SetValue("NormalizeModeSetting", value);
      }
    }
  }

  public bool HasUseShadingCorrectionSetting => ((IXStorage)base.Storage).HasElement("UseShadingCorrectionSetting");

  public bool? UseShadingCorrectionSetting
  {
    get
    {
      if (!HasUseShadingCorrectionSetting)
      {
        return null;
      }
      // The false default is reachable only when the element is present, so an absent setting
      // reads as null, not false.
      return GetValue("UseShadingCorrectionSetting", defaultValue: false);
    }
    set
    {
      if (!value.HasValue)
      {
        ((IXStorage)base.Storage).RemoveElement("UseShadingCorrectionSetting");
      }
      else
      {
        SetValue("UseShadingCorrectionSetting", value);
      }
    }
  }

  public bool HasUseChannelRegistrationSetting => ((IXStorage)base.Storage).HasElement("UseChannelRegistrationSetting");

  public bool? UseChannelRegistrationSetting
  {
    get
    {
      if (!HasUseChannelRegistrationSetting)
      {
        return null;
      }
      return GetValue("UseChannelRegistrationSetting", defaultValue: false);
    }
    set
    {
      if (!value.HasValue)
      {
        ((IXStorage)base.Storage).RemoveElement("UseChannelRegistrationSetting");
      }
      else
      {
        SetValue("UseChannelRegistrationSetting", value);
      }
    }
  }

  public bool HasSaturationThreshold => ((IXStorage)base.Storage).HasElement("SaturationThreshold");

  public int? SaturationThreshold
  {
    get
    {
      if (!HasSaturationThreshold)
      {
        return null;
      }
      // Likewise, 0 is only a fallback for a present element. An unset threshold reads as null,
      // never 0.
      return GetValue("SaturationThreshold", 0);
    }
    set
    {
      if (!value.HasValue)
      {
        ((IXStorage)base.Storage).RemoveElement("SaturationThreshold");
      }
      else
      {
        SetValue("SaturationThreshold", value);
      }
    }
  }

  public VivaTomeSettingsMetadata Clone()
  {
    VivaTomeSettingsMetadata vivaTomeSettingsMetadata = new VivaTomeSettingsMetadata();
    // Copies this store's items into the new instance through AddClonedItems. The method returns
    // the concrete type, so callers need no cast.
    AddClonedItems(vivaTomeSettingsMetadata);
    return vivaTomeSettingsMetadata;
  }

  protected override string[] GetSchemaPath()
  {
    return schemaPath;
  }
}
