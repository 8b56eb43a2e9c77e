/*
 * Stores a tag parameter that round-trips through JSON with Newtonsoft.Json. Parsing returns null
 * on failure.
 */
using Newtonsoft.Json;

namespace calnera.objectstore.features;

public class TagFeatureParameter
{
    public string Tag { get; set; }

    public string ToJSON()
    {
        return JsonConvert.SerializeObject(this);
    }

    public static TagFeatureParameter FromJSON(string json)
    {
        TagFeatureParameter result;
        try
        {
            // Any exception is swallowed, so malformed JSON gives null, just as the JSON literal
            // null does.
            result =
                JsonConvert.DeserializeObject<TagFeatureParameter>(json);
        }
        catch (Exception)
        {
            result = null;
        }

        return result;
    }
}
