using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Persist
{
    /// <summary>
    /// The naming rule of one category of documents: new names are the prefix followed by a
    /// running index.
    /// </summary>
    public class IndexedName
    {
        public IndexedName(string namingCategory, string prefix)
        {
            NamingCategory = namingCategory;
            Prefix = prefix;
        }

        public string NamingCategory { get; }

        public string Prefix { get; set; }

        /// <summary>The index the next name gets.</summary>
        public int CurrentIndex { get; set; } = 1;

        /// <summary>
        /// The next name of the category: the prefix (the original name when there is none) and
        /// the running index, then the additional token; the index moves on.
        /// </summary>
        public string CreateNewName(string additionalToken, string originalName)
        {
            var prefix = string.IsNullOrEmpty(Prefix) ? originalName : Prefix;
            var name = (prefix ?? string.Empty) + CurrentIndex.ToString(System.Globalization.CultureInfo.InvariantCulture);
            CurrentIndex++;
            return string.IsNullOrEmpty(additionalToken) ? name : name + " " + additionalToken;
        }
    }

    /// <summary>Naming rules keyed by their category.</summary>
    public class IndexedNameCollection : KeyedCollection<string, IndexedName>
    {
        protected override string GetKeyForItem(IndexedName item) => item.NamingCategory;
    }
}
