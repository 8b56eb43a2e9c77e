using System;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Instrument Tube Lens metadata.
/// </summary>
public class InstrumentTubeLensMetadata : InstrumentMetadataStore
{
    /// <summary>
    /// Kept as a field, not a stored value; clone, load and save each copy it explicitly.
    /// </summary>
    private string? name = null;

    /// <summary>
    /// Gets/sets the name of the tube lens (e.g. "None").
    /// </summary>
    public string? Name { get => name; set => name = value; }

    /// <summary>
    /// Gets/sets the type of Tube Lens module (<see cref="TubeLensTypeHelper.AvailableTubeLensTypes"/>).
    /// </summary>
    public string Type { get => GetValue(nameof(Type), string.Empty); set => SetValue(nameof(Type), value); }

    /// <summary>
    /// Gets/sets the Tube lens' Magnification.
    /// </summary>
    public double Magnification { get => GetValue(nameof(Magnification), double.NaN); set => SetValue(nameof(Magnification), value); }

    /// <summary>
    /// Returns a clone of this instance.
    /// </summary>
    /// <returns>Deep copy of this instance.</returns>
    public new InstrumentTubeLensMetadata Clone()
    {
        var clone = new InstrumentTubeLensMetadata();
        AddClonedItems(clone);
        return clone;
    }

    /// <summary>
    /// Performs a deep copy.
    /// </summary>
    /// <param name="store">The destination store.</param>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is InstrumentTubeLensMetadata clone)
        {
            // Omitting this would leave the clone's name null.
            clone.name = name;
        }
    }

    /// <summary>
    /// Loads InstrumentTubeLens Element.
    /// </summary>
    /// <param name="st">The XML storage.</param>
    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // Missing attribute becomes an empty string, so a reloaded unnamed lens has "" rather than
        // null.
        name = st.GetAttributeValue("Name", string.Empty);
    }

    /// <summary>
    /// Saves InstrumentTubeLens Element.
    /// </summary>
    /// <param name="st">The XML storage.</param>
    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // An empty name writes nothing, matching the empty default on load.
        if (!string.IsNullOrEmpty(name))
        {
            st.SetAttributeValue("Name", name);
        }
    }

    /// <summary>
    /// Gets the schema path.
    /// </summary>
    /// <returns>Schema path.</returns>
    protected override string[] GetSchemaPath() => ["InstrumentTubeLens"];
}
