/*
 * Extends the position definition with a set of per-view definitions for multi-view Z stacks. When
 * at least one view exists, values, direction, analysis and monotonicity come from the views,
 * looked up by view Index; otherwise each call falls back to the single definition of the base
 * class. Apart from the XML hooks, members hide their base versions with new instead of overriding
 * them, so calls made through a PositionDefinition reference reach the base behaviour. The
 * multi-view part is loaded and saved through the Core hooks, which the base XML methods call
 * first.
 */
using System.Globalization;

using Zenlelio.Micro;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    public class PositionDefinitionMultiZ : PositionDefinition
    {
        private MultiViewPositionDefinition? multiView;

        /// <summary>
        /// A view list that was created but is empty does not count.
        /// </summary>
        public bool HasMultiView => multiView != null && multiView.Count > 0;

        public MultiViewPositionDefinition MultiView
        {
            get
            {
                if (multiView == null)
                {
                    multiView = new MultiViewPositionDefinition();
                }

                return multiView;
            }
        }

        public new bool HasValidData => HasMultiView ||
            base.HasValidData;

        public new bool? IsAscending
        {
            get
            {
                // All views must agree: any disagreement, such as true, true, false, gives null,
                // and views that all report null also give null.
                if (HasMultiView)
                {
                    bool? val = multiView[0].IsAscending;
                    for (int i = 1; i < multiView.Count; i++)
                    {
                        if (multiView[i].IsAscending != val)
                        {
                            return null;
                        }
                    }

                    return val;
                }
                else
                {
                    return base.IsAscending;
                }
            }
        }

        /// <summary>
        /// With views, indexV is matched against view Index values and a missing view gives NaN.
        /// Without views, indexV is ignored.
        /// </summary>
        public double GetValue(int indexZ, int indexV)
        {
            if (HasMultiView)
            {
                return GetMultiViewValue(indexZ, indexV);
            }
            else
            {
                return base.GetValue(indexZ);
            }
        }

        /// <summary>
        /// Reads view 0 when views exist.
        /// </summary>
        public new double GetValue(int index)
        {
            return GetValue(index, 0);
        }

        public new PositionDefinitionMultiZ Clone()
        {
            var pd = new PositionDefinitionMultiZ();
            ClonePositionDefinitionItems(pd);
            if (multiView != null)
            {
                pd.multiView = multiView.Clone();
            }
            return pd;
        }

        /// <summary>
        /// Each found per-view attachment, named like name + "_V2", is assigned to the binary list
        /// of the view with that index.
        /// </summary>
        public new void SynchronizeFrom(BinaryDataCollection attachments, string name)
        {
            // The base binary list is synchronized first. A view whose attachment is not found
            // keeps its current data.
            base.SynchronizeFrom(attachments, name);
            if (HasMultiView)
            {
                var basename = name + "_V";
                foreach (var view in multiView)
                {
                    // Invariant culture formats the index as plain digits regardless of the
                    // current culture.
                    var vname = basename + view.Index.ToString(CultureInfo.InvariantCulture);
                    var bd = attachments.Find(vname);
                    if (bd != null)
                    {
                        view.BinaryList.Data = bd;
                    }
                }
            }
        }

        /// <summary>
        /// Also drops the views. The base LoadFromXml calls only the base Clear, so views loaded by
        /// the hook survive there.
        /// </summary>
        public new void Clear()
        {
            base.Clear();
            multiView = null;
        }

        public new ListCategory Analyze()
        {
            if (HasMultiView)
            {
                // Results are combined with bitwise AND, so a flag remains only if every view
                // reports it. Because i is passed as a view Index, views are matched only where
                // their Index values equal positions 0 to Count - 1; for any other i, the base
                // forms are analyzed instead.
                var cat = Analyze(0);
                for (int i = 1, n = multiView.Count; i < n; i++)
                {
                    cat &= Analyze(i);
                }
                return cat;
            }
            else
            {
                return base.Analyze();
            }
        }

        /// <summary>
        /// Falls back to the base forms when there are no views or none has this Index.
        /// </summary>
        public ListCategory Analyze(int indexV)
        {
            if (multiView != null)
            {
                var view = multiView.Find(indexV);
                if (view != null)
                {
                    return view.Analyze();
                }
            }
            return base.Analyze();
        }

        public new bool CheckMonotonicity()
        {
            // Returns false as soon as one view is not monotonic. The same Index-for-position
            // lookup as in Analyze applies here.
            if (HasMultiView)
            {
                for (int i = 0, n = multiView.Count; i < n; i++)
                {
                    if (!CheckMonotonicity(i))
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                return base.CheckMonotonicity();
            }
        }

        public bool CheckMonotonicity(int indexV)
        {
            if (multiView != null)
            {
                var view = multiView.Find(indexV);
                if (view != null)
                {
                    return view.CheckMonotonicity();
                }
            }
            return base.CheckMonotonicity();
        }


        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Without a MultiView element, the current views are left unchanged.
            if (st.HasElement("MultiView"))
            {
                multiView = new MultiViewPositionDefinition();
                st.LoadElementData("MultiView", multiView);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // Without views, this hook writes and removes nothing.
            if (HasMultiView)
            {
                st.SaveElementData("MultiView", multiView);

                // The single-form elements are removed here. The base SaveToXml then handles those
                // three elements again after this hook returns.
                st.RemoveElement("Interval");
                st.RemoveElement("List");
                st.RemoveElement("BinaryList");
            }
        }

        /// <summary>
        /// Returns NaN when there are no views or none has this Index.
        /// </summary>
        private double GetMultiViewValue(int indexZ, int indexV)
        {
            double value = double.NaN;

            if (multiView != null)
            {
                var view = multiView.Find(indexV);
                if (view != null)
                {
                    value = view.GetValue(indexZ);
                }
            }

            return value;
        }
    }
}
