/*
 * Holds the tone mapping mode and the two enhancement parameters, keeping each parameter rounded
 * and within a fixed range. State turns the setting into XML text and back through SaveToXml and
 * LoadFromXml, and Clone copies a setting through that text.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Utilities;
using System;
using System.Linq;
namespace Zenlelio.Micro.Imaging.View;
public class ToneMappingSetting : IXPersistable
{
    public const double DefaultClipLimit = 3;
    public const double DefaultRegionSizePercentage = 15;

    double enhanceClipLimit = DefaultClipLimit;
    public double EnhanceClipLimit
    {
        get
        {
            return this.enhanceClipLimit;
        }
        set
        {
            // Rounds to the nearest 0.05 using Math.Round's round-half-to-even, then clamps to
            // 0..10. For example, 3.125 times 20 is 62.5, which rounds to 62, so 3.1 is stored.
            value = Math.Round(value * 20) / 20;
            this.enhanceClipLimit = Math.Min(10, Math.Max(value, 0));
        }
    }

    double enhanceRegionSizePercentage = DefaultRegionSizePercentage;
    public double EnhanceRegionSizePercentage
    {
        get
        {
            return this.enhanceRegionSizePercentage;
        }
        set
        {
            // Rounds to a whole percentage and clamps to 1..50, so 0.4 is stored as 1 and 72 as
            // 50.
            value = Math.Round(value);
            this.enhanceRegionSizePercentage = Math.Min(50, Math.Max(value, 1));
        }
    }

    ToneMappingMode toneMappingMode = ToneMappingMode.None;
    public ToneMappingMode ToneMappingMode
    {
        get
        {
            return this.toneMappingMode;
        }
        set
        {
            this.toneMappingMode = value;
        }
    }

    public string State
    {
        get
        {
            IXStorage st = new XStorage("ToneMappingSetting");
            this.SaveToXml(st);
            return st.ToString();
        }
        set
        {
            // Empty or whitespace text resets all three values to their defaults without parsing.
            if (string.IsNullOrWhiteSpace(value))
            {
                this.toneMappingMode = ToneMappingMode.None;
                this.enhanceClipLimit = DefaultClipLimit;
                this.enhanceRegionSizePercentage = DefaultRegionSizePercentage;
                return;
            }

            IXStorage st = XStorage.Parse(value);
            this.LoadFromXml(st);
        }
    }

    /// <summary>
    /// The copy goes through the XML text, so it ends up with the same rounded values.
    /// </summary>
    public ToneMappingSetting Clone()
    {
        ToneMappingSetting ret = new ToneMappingSetting();
        ret.State = State;
        return ret;
    }

    /// <summary>
    /// Values pass through the property setters, so loaded numbers are rounded and clamped again. A
    /// missing element yields the default rather than the current value, and a missing mode passes
    /// None as the fallback.
    /// </summary>
    public void LoadFromXml(IXStorage st)
    {
        string mode = st.GetElementValue("Mode", string.Empty);
        this.toneMappingMode = PropertyConverter.GetEnumFromString(mode, ToneMappingMode.None);
        this.EnhanceClipLimit = st.GetElementValue("EnhanceClipLimit", DefaultClipLimit);
        this.EnhanceRegionSizePercentage = st.GetElementValue("EnhanceRegionSizePercentage", DefaultRegionSizePercentage);
    }
    /// <summary>
    /// The numbers and the mode are written as culture-invariant strings, so the text does not
    /// depend on the current culture.
    /// </summary>
    public void SaveToXml(IXStorage st)
    {
        st.AddElementValue("Mode", PropertyConverter.GetInvariantStringFromEnum(this.toneMappingMode));
        st.AddElementValue("EnhanceClipLimit", PropertyConverter.GetInvariantStringFromDouble(EnhanceClipLimit));
        st.AddElementValue("EnhanceRegionSizePercentage", PropertyConverter.GetInvariantStringFromDouble(EnhanceRegionSizePercentage));
    }
}
