/*
 * Stores the X axis orientation on top of MetadataStore and treats only 1 and -1 as valid. Loading
 * reads the orientation element as a whole, with 0 when it is absent. Saving writes the element
 * only when the value is valid and removes it otherwise, so an invalid or cleared orientation
 * never reaches storage.
 */
namespace Zenlelio.Micro.Metadata
{
    public class DimensionsXMetadata : MetadataStore
    {
        private const string AxisOrientationXmlElementName = "AxisOrientation";

        private int axisOrientation;

        public int AxisOrientation
        {
            get
            {
                return axisOrientation;
            }

            set
            {
                axisOrientation = value;
            }
        }

        /// <summary>
        /// 0, the value after loading a missing element or clearing, is invalid, as is any value
        /// other than plus or minus one.
        /// </summary>
        public bool HasValidAxisOrientation => axisOrientation == 1 || axisOrientation == -1;

        public DimensionsXMetadata Clone()
        {
            DimensionsXMetadata target = new DimensionsXMetadata();
            AddClonedItems(target);

            return target;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            if (store is DimensionsXMetadata target)
            {
                target.axisOrientation = axisOrientation;
            }
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);

            // Read once for the whole store rather than per element, with 0 as the default when
            // the element is absent.
            axisOrientation = st.GetElementValue(AxisOrientationXmlElementName, 0);
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            // With no valid orientation only the base-class values are written, without a kept
            // orientation element.
            if (!HasValidAxisOrientation)
            {
                base.SaveToXmlCore(st);
                st.RemoveElement(AxisOrientationXmlElementName);
                return;
            }

            base.SaveToXmlCore(st);

            if (HasValidAxisOrientation)
            {
                // By this point the orientation is known to be valid, so the element is always
                // written here.
                st.SetElementValue(AxisOrientationXmlElementName, AxisOrientation);
            }
        }

        protected override string[] GetSchemaPath() => ["Dimensions", "X"];

        protected override void ClearCore()
        {
            base.ClearCore();

            axisOrientation = 0;
        }
    }
}
