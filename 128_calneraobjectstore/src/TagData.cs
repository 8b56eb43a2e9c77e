using Newtonsoft.Json.Linq;

namespace calnera.objectstore;

public class TagData : JObjectBasedData
{
    public TagData(JObject? data = null) : base(data)
    { }

    /// <summary>
    /// A null string gives empty data instead of a parse error; invalid JSON throws from
    /// JObject.Parse.
    /// </summary>
    public TagData(string json)
        : this(json == null ? null : JObject.Parse(json))
    { }

    #region Data properties

    /// <summary>
    /// The IDs of all features to be bound to this persistent feature;
    /// This list only serves as information source to be able to open the persistent feature and its bindings correctly
    /// in case a solution is capable of updating the tag which a specific persistent feature is bound to.
    /// </summary>
    public long[] PersistentFeatureIds
    {
        // Returns an empty array when the key is missing.
        get => GetValue("PersistentFeatureIds", Array.Empty<long>());
        set => SetJTokenValue("PersistentFeatureIds", value);
    }

    #endregion
}
