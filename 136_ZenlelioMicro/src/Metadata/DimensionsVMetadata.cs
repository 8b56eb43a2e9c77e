/*
 * Describes the V dimension with four pieces: an optional start position kept in the base store,
 * an axis of rotation and a centre position held as three-element double arrays, and a lazily
 * created collection of views. GetAbsoluteAngleForVIndex adds the start position to a view's
 * offset to give an absolute angle. The tuple properties copy values into and out of the arrays,
 * so callers never hold the internal arrays. Clone copies the two arrays itself, while
 * AddClonedItems copies only the views.
 */
namespace Zenlelio.Micro.Metadata
{
    using System;

    using Zenlelio.Micro.Utilities;

    public class DimensionsVMetadata : MetadataStore
    {
        private double[]? axisOfRotation;
        private double[]? centerPosition;
        private DimensionVViewCollection? viewCollection;

        /// <summary>
        /// A stored NaN counts as absent, matching the NaN the getter returns when nothing is
        /// stored.
        /// </summary>
        public bool HasStartPosition => HasValue("StartPosition") && !double.IsNaN(StartPosition);

        public double StartPosition
        {
            get
            {
                return GetValue("StartPosition", double.NaN);
            }

            set
            {
                SetValue("StartPosition", value);
            }
        }

        public bool HasAxisOfRotation => axisOfRotation != null;

        /// <summary>
        /// Needs a positive X and an exact zero in Y and Z; (2, 0, 0) passes but (1, 0.1, 0) does
        /// not.
        /// </summary>
        public bool IsAxisOfRotationAboutPositiveX
        {
            get
            {
                Tuple<double, double, double>? axis = AxisOfRotation;

                return axis != null && axis.Item1 > 0 && axis.Item2 == 0 && axis.Item3 == 0;
            }
        }

        public bool IsAxisOfRotationAboutPositiveY
        {
            get
            {
                Tuple<double, double, double>? axis = AxisOfRotation;

                return axis != null && axis.Item1 == 0 && axis.Item2 > 0 && axis.Item3 == 0;
            }
        }

        /// <summary>
        /// Each read builds a new tuple from the array and each write replaces the array, so the
        /// array is never shared with callers.
        /// </summary>
        public Tuple<double, double, double>? AxisOfRotation
        {
            get
            {
                if (axisOfRotation == null)
                {
                    return null;
                }

                return new Tuple<double, double, double>(axisOfRotation[0], axisOfRotation[1], axisOfRotation[2]);
            }

            set
            {
                if (value != null)
                {
                    axisOfRotation = [value.Item1, value.Item2, value.Item3];
                }
                else
                {
                    axisOfRotation = null;
                }
            }
        }

        public bool HasCenterPosition => centerPosition != null;

        public Tuple<double, double, double>? CenterPosition
        {
            get
            {
                if (centerPosition == null)
                {
                    return null;
                }

                return new Tuple<double, double, double>(centerPosition[0], centerPosition[1], centerPosition[2]);
            }

            set
            {
                if (value != null)
                {
                    centerPosition = [value.Item1, value.Item2, value.Item3];
                }
                else
                {
                    centerPosition = null;
                }
            }
        }

        public bool HasViews => viewCollection?.Count > 0;

        public DimensionVViewCollection Views
        {
            get
            {
                if (viewCollection == null)
                {
                    viewCollection = new DimensionVViewCollection();
                }

                return viewCollection;
            }
        }

        /// <summary>
        /// Fails with NaN when there are no views, the index has no view, or the view has no
        /// offset. Otherwise an offset of 30 with a start position of 15 gives 45, and without a
        /// start position it gives 30.
        /// </summary>
        public bool GetAbsoluteAngleForVIndex(int indexV, out double angle)
        {
            if (HasViews)
            {
                DimensionVViewMetadata? view = Views.Find(indexV);
                if (view != null && view.HasOffset)
                {
                    angle = view.Offset;

                    // Adjust with StartPosition
                    if (HasStartPosition)
                    {
                        angle += StartPosition;
                    }

                    return true;
                }
            }

            angle = double.NaN;

            return false;
        }

        public DimensionsVMetadata Clone()
        {
            DimensionsVMetadata target = new DimensionsVMetadata();
            AddClonedItems(target);

            // The arrays are duplicated here because AddClonedItems copies only the view
            // collection.
            target.axisOfRotation = axisOfRotation != null ? (double[])axisOfRotation.Clone() : null;
            target.centerPosition = centerPosition != null ? (double[])centerPosition.Clone() : null;

            return target;
        }
        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool isElementLoaded = true;

            switch (st1.Name)
            {
                case "AxisOfRotation":
                    // A parse result of null or fewer than three values leaves the current axis
                    // unchanged; "1 0 0 5" keeps 1, 0, 0.
                    var axis = PropertyConverter.GetDoubleArrayFromInvariantString(st1.Value.Trim());
                    if (axis?.Length >= 3)
                    {
                        // Resize to 3 to ignore any extra values in case of any bad metadata.
                        Array.Resize(ref axis, 3);
                        axisOfRotation = axis;
                    }

                    break;
                case "CenterPosition":
                    // The local variable hides the field, which is why the assignment below goes
                    // through this.
                    var centerPosition = PropertyConverter.GetDoubleArrayFromInvariantString(st1.Value.Trim());
                    if (centerPosition?.Length >= 3)
                    {
                        // Resize to 3 to ignore any extra values in case of any bad metadata.
                        Array.Resize(ref centerPosition, 3);
                        this.centerPosition = centerPosition;
                    }

                    break;

                case "Views":
                    st1.LoadElementData(Views);
                    break;

                default:
                    isElementLoaded = false;
                    break;
            }

            return isElementLoaded;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            // An empty view collection is not carried over, so the clone's Views stays uncreated
            // until first access.
            if (store is DimensionsVMetadata target && HasViews)
            {
                target.viewCollection = Views.Clone();
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // A null array removes the element rather than writing an empty value.
            if (axisOfRotation != null)
            {
                st.SetConvertedElementValue("AxisOfRotation", axisOfRotation);
            }
            else
            {
                st.RemoveElement("AxisOfRotation");
            }

            if (centerPosition != null)
            {
                st.SetConvertedElementValue("CenterPosition", centerPosition);
            }
            else
            {
                st.RemoveElement("CenterPosition");
            }

            st.SaveElementDataOrRemoveElement("Views", viewCollection, HasViews);
        }

        protected override void ClearCore()
        {
            base.ClearCore();

            viewCollection = null;
            axisOfRotation = null;
            centerPosition = null;
        }

        protected override string[] GetSchemaPath() => ["Dimensions", "V"];
    }
}
