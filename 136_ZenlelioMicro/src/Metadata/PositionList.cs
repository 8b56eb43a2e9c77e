/*
 * Stores positions as an explicit array of doubles, where a null array means no values. Reads
 * outside the array return NaN instead of throwing. The array round-trips through XML as one
 * Offsets element.
 */
using System.Collections.Generic;

using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    public class PositionList : IXPersistable
    {
        private double[]? offsets;

        public int NumberOfValues
        {
            get
            {
                if (offsets == null)
                {
                    return 0;
                }
                return offsets.Length;
            }
        }

        public PositionList Clone()
        {
            var pl = new PositionList();
            // The array is copied so the clone can change independently.
            pl.offsets = offsets != null ? (double[])offsets.Clone() : null;
            return pl;
        }

        public double GetValue(int index)
        {
            // A negative index, a missing array or an index past the end all give NaN.
            if (index < 0 || offsets == null || offsets.Length <= index)
            {
                return double.NaN;
            }
            else
            {
                return offsets[index];
            }
        }

        /// <summary>
        /// Null or empty input stores null, so NumberOfValues is 0 and PositionDefinition's HasList
        /// is false.
        /// </summary>
        public void SetValues(IList<double> list)
        {
            if (list == null || list.Count == 0)
            {
                offsets = null;
                return;
            }

            // Values are copied into a new array, so later changes to the caller's list do not
            // affect it.
            offsets = new double[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                offsets[i] = list[i];
            }
        }

        public void LoadFromXml(IXStorage st)
        {
            offsets = st.GetConvertedDoubleArrayElementValue("Offsets");
        }

        public void SaveToXml(IXStorage st)
        {
            if (offsets != null)
            {
                st.SetConvertedElementValue("Offsets", offsets);
            }
            else
            {
                // A null array removes a previously written Offsets element.
                st.RemoveElement("Offsets");
            }
        }
    }
}
