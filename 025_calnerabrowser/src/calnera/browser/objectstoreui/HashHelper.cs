using System.Collections;

namespace calnera.browser.util
{
    /// <summary>
    /// Hash codes of value-like classes built from the hashes of their fields.
    /// </summary>
    public static class HashHelper
    {
        /// <summary>Mixes the hashes in order (so swapped fields hash differently).</summary>
        public static int CombineHashes(params int[] hashes)
        {
            unchecked
            {
                int hash = 17;
                foreach (int h in hashes)
                    hash = hash * 31 + h;
                return hash;
            }
        }

        /// <summary>
        /// Hash of a sequence by its elements, so two arrays with equal contents hash alike; 0 for
        /// null.
        /// </summary>
        public static int GetHashCode(IEnumerable items)
        {
            if (items == null)
                return 0;
            unchecked
            {
                int hash = 17;
                foreach (object item in items)
                    hash = hash * 31 + (item == null ? 0 : item.GetHashCode());
                return hash;
            }
        }
    }
}
