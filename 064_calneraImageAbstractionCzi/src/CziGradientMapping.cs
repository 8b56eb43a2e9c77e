/*
 * Loads the list of gradient mappings from a JSON resource embedded in the assembly. Each mapping
 * pairs a name and group with a Guid. LoadAll reads and deserializes the whole resource again on
 * every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;

namespace calnera.ImageAbstraction.Czi
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public record CziGradientMapping(string Name, Guid Guid, string Group)
    {
        public static List<CziGradientMapping> LoadAll()
        {
            using var stream = typeof(CziGradientMapping).Assembly.GetManifestResourceStream("calnera.ImageAbstraction.Czi.CziGradientMappings.json");
            using var reader = new StreamReader(stream!);
            return JsonConvert.DeserializeObject<List<CziGradientMapping>>(reader.ReadToEnd())!;
        }
    }
}
