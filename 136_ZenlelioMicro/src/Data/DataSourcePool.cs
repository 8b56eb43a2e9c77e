using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Data
{
    /// <summary>
    /// One named data source: an id that metadata texts use and the data path it stands for.
    /// </summary>
    public class DataSourceDefinition
    {
        public DataSourceDefinition(string id, string? valuePath)
        {
            Id = id;
            ValuePath = valuePath;
        }

        public string Id { get; }

        /// <summary>The path the id is read from (see <see cref="ImageMetadataAccessor"/>); null when the id is read as a path itself.</summary>
        public string? ValuePath { get; set; }
    }

    /// <summary>
    /// The data sources known to the program, by id. The accessor turns ids into paths and paths
    /// back into ids through <see cref="Default"/>.
    /// </summary>
    public class DataSourcePool
    {
        public static DataSourcePool Default { get; } = new DataSourcePool();

        public DataSourceDefinitionCollection Definitions { get; } = new DataSourceDefinitionCollection();

        /// <summary>The first definition whose value path is the path (compared ordinally); null when none is.</summary>
        public DataSourceDefinition? GetItemFromPath(string path)
        {
            return Definitions.FirstOrDefault(d => string.Equals(d.ValuePath, path, StringComparison.Ordinal));
        }
    }

    /// <summary>Data source definitions keyed by their id.</summary>
    public class DataSourceDefinitionCollection : KeyedCollection<string, DataSourceDefinition>
    {
        protected override string GetKeyForItem(DataSourceDefinition item) => item.Id;
    }
}
