using System.Collections.Generic;
using com.quararex.common.utils;
using static com.quararex.relationships.RelationshipTypes;
using Newtonsoft.Json.Linq;

namespace com.quararex.metadata.collections
{
    /// <summary>
    /// A collection of named configuration tables.
    /// </summary>
    public class ConfigurationTableDefinitionCollection : Dictionary<string, ConfigurationTableDefinition>
    {
    }
}
