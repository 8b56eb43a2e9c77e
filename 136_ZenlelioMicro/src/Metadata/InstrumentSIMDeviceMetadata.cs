using System;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Stores Structured Illumination Device metadata.
/// </summary>
public class InstrumentSIMDeviceMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// The name is a plain field rather than a stored value, so it must be copied and saved by hand
    /// in the overrides below.
    /// </summary>
    private string? name = null;

    /// <summary>
    /// Gets/sets the name of the SIM Device (Vendor name).
    /// </summary>
    public string? Name { get => name; set => name = value; }

    /// <summary>
    /// Gets/set the HardwareVersion of the SIM Device.
    /// </summary>
    public string? HardwareVersion { get => GetValue(nameof(HardwareVersion), string.Empty); set => SetValue(nameof(HardwareVersion), value); }

    /// <summary>
    /// Hardware Version constants constrainsts
    /// </summary>
    public class SIMHardwareVersions
    {
        /// <summary>
        /// First generation hardware
        /// </summary>
        public static readonly string ApoTome1 = "AT1";
        /// <summary>
        /// These values are written into HardwareVersion as plain strings; renaming one breaks
        /// reading previously saved files.
        /// </summary>
        public static readonly string ApoTome2 = "AT2";
        public static readonly string VivaTome1 = "VivaTome1";
        public static readonly string VivaTome2 = "VivaTome2";
        public static readonly string Other = "Other";
    }

    /// <summary>
    /// Returns a clone of this instance.
    /// </summary>
    /// <returns>Deep copy of this instance.</returns>
    public new InstrumentSIMDeviceMetadata Clone()
    {
        var clone = new InstrumentSIMDeviceMetadata();
        AddClonedItems(clone);
        return clone;
    }

    /// <summary>
    /// Performs a deep copy.
    /// </summary>
    /// <param name="store">The destination store.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        // Base items first, then the field the base store knows nothing about.
        base.AddClonedItems(store);
        if (store is InstrumentSIMDeviceMetadata clone)
        {
            // Without this line a clone would lose the device name.
            clone.name = name;
        }
    }

    /// <summary>
    /// Loads InstrumentSIMDevice Element.
    /// </summary>
    /// <param name="st">The XML storage.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // A missing attribute loads as an empty string, never null, so a loaded device differs
        // from a fresh one whose name is null.
        name = st.GetAttributeValue("Name", string.Empty);
    }

    /// <summary>
    /// Saves InstrumentSIMDevice Element.
    /// </summary>
    /// <param name="st">The XML storage.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // Null and empty names both write no attribute, so either loads back as an empty string.
        if (!string.IsNullOrEmpty(name))
        {
            st.SetAttributeValue("Name", name);
        }
    }

    /// <summary>
    /// Gets the schema path.
    /// </summary>
    /// <returns>Schema path.</returns>
    protected override string[] GetSchemaPath() => ["InstrumentSIMDevice"];
}
