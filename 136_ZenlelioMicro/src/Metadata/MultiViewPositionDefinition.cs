/*
 * Holds an ordered list of per-view position definitions, one per view Index, used by the
 * multi-view Z position definition. Views are found by Index with a linear scan, and Open appends
 * a new view on a miss. The list round-trips through XML as View elements.
 */
using System.Collections.ObjectModel;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    public class MultiViewPositionDefinition : Collection<ViewPositionDefinition>, IXPersistable
    {
        public ViewPositionDefinition Open(int indexV)
        {
            var view = Find(indexV);
            if (view != null)
            {
                return view;
            }

            var newView = new ViewPositionDefinition(indexV);
            Add(newView);
            return newView;
        }

        /// <summary>
        /// Matches the view's Index value, not its position in the list; returns null when no view
        /// matches.
        /// </summary>
        public ViewPositionDefinition Find(int indexV)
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
        /// Each view is cloned into a new list in the same order.
        /// </summary>
        public MultiViewPositionDefinition Clone()
        {
            var views = new MultiViewPositionDefinition();
            foreach (var view in this)
            {
                views.Add(view.Clone());
            }
            return views;
        }

        /// <summary>
        /// Clears first; each View element then becomes one definition in document order.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            Clear();
            foreach (var xv in st.GetElements("View"))
            {
                var v = new ViewPositionDefinition();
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
