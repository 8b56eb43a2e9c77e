/*
 * Holds an ordered collection of V-dimension view metadata entries, each found by its Index value
 * through a linear scan. Open appends a new view on a miss, so list order follows creation order.
 * The collection round-trips through XML as one View element per entry.
 */
using System.Collections.ObjectModel;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    public class DimensionVViewCollection : Collection<DimensionVViewMetadata>, IXPersistable
    {
        public DimensionVViewMetadata Open(int indexV)
        {
            var view = Find(indexV);
            if (view != null)
            {
                return view;
            }

            var newView = new DimensionVViewMetadata(indexV);
            Add(newView);
            return newView;
        }

        /// <summary>
        /// Matches the view's Index value, not its list position; returns null when no view
        /// matches.
        /// </summary>
        public DimensionVViewMetadata Find(int indexV)
        {
            foreach (var view in this)
            {
                if (view.Index == indexV)
                {
                    return view;
                }
            }

            return null;
        }

        /// <summary>
        /// Views are cloned one by one into a new collection, keeping their order.
        /// </summary>
        public DimensionVViewCollection Clone()
        {
            var views = new DimensionVViewCollection();
            foreach (var view in this)
            {
                views.Add(view.Clone());
            }
            return views;
        }

        /// <summary>
        /// Clears first, then rebuilds from the View elements in document order.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            Clear();
            foreach (var xv in st.GetElements("View"))
            {
                var v = new DimensionVViewMetadata();
                v.LoadFromXml(xv);
                Add(v);
            }
        }

        public void SaveToXml(IXStorage st)
        {
            st.RemoveNodes();
            foreach (var v in this)
            {
                st.SaveAddElementData("View", v);
            }
        }
    }
}
