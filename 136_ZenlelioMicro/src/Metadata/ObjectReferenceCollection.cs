/*
 * Keeps an ordered list of ObjectReference items and writes or reads them as repeated XML child
 * elements, each named with a name fixed per collection. Saving and loading must use the same
 * element name, because LoadFromXml reads only elements with that name and ignores all others.
 */
namespace Zenlelio.Micro.Metadata
{
    using SharedPatterns;
    using System;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents a collection of local object references.
    /// </summary>
    public class ObjectReferenceCollection : Collection<ObjectReference>, IXPersistable
    {
        /// <summary>
        /// This default is kept when the constructor receives null or an empty string.
        /// </summary>
        private string referenceName = "Ref";

        public ObjectReferenceCollection(string referenceName)
        {
            if (!string.IsNullOrEmpty(referenceName))
            {
                this.referenceName = referenceName;
            }
        }


        // Clone =================================================================================
        #region --- Clone ----

        public ObjectReferenceCollection Clone()
        {
            var clone = new ObjectReferenceCollection(referenceName);
            foreach (var item in this)
            {
                // Each item is copied through its own Clone, and the new collection keeps the same
                // element name.
                clone.Add(item.Clone());
            }
            return clone;
        }

        #endregion

        // Persistence ===========================================================================
        #region --- Persistence ----

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();

            foreach (var referenceItem in this)
            {
                // Each item becomes one element named referenceName, in list order.
                st.SaveAddElementData(referenceName, referenceItem);
            }
        }


        public void LoadFromXml(IXStorage st)
        {
            // Clearing first makes a load replace the current contents instead of appending to
            // them.
            this.Clear();

            foreach (IXStorage referenceXml in st.GetElements(referenceName))
            {
                var referenceItem = new ObjectReference();
                // The item is added before its data is loaded, so if LoadElementData throws, the
                // partly loaded item stays in the collection.
                this.Add(referenceItem);
                referenceXml.LoadElementData(referenceItem);
            }
        }

        #endregion


        // Object Model ==========================================================================
        #region --- Object Model ----

        public ObjectReference FindById(string id)
        {
            foreach (ObjectReference item in this)
            {
                if (item.Id == id)
                {
                    // Returns the first item whose Id equals id by ordinal comparison; a null id
                    // matches an item whose Id is null.
                    return item;
                }
            }
            return null;
        }


        #endregion
    }
}
