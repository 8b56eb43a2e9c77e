/*
 * Describes a sequence of positions in one of three forms: a start-and-increment interval, an
 * explicit list of doubles, or a binary attachment. The three fields are created lazily by their
 * property getters, so merely reading Interval makes HasInterval true. GetValue reads from the
 * binary list first, then the list, then the interval, while IsAscending and SaveToXml check the
 * interval first. SetListTryToCompact chooses between the interval and list forms. LoadFromXml and
 * SaveToXml call virtual Core hooks before handling the three forms, which lets subclasses add
 * their own elements.
 */
using System;
using System.Collections.Generic;

using Zenlelio.Micro;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    ///
    /// For every scene there may one of the three (exclusive) representations:
    /// - Interval (may contain homogeneous positions)
    /// - Single list (general case)
    /// - Binary list
    ///
    /// Usually only one of any kind is present, but two or more kinds can
    /// exist at the same time.
    ///
    /// </summary>
    public class PositionDefinition : IXPersistable
    {
        private PositionInterval? interval;
        private PositionList? list;
        private PositionBinaryList? binaryList;

        /// <summary>
        /// True as soon as the Interval getter has run once, even if no values were set.
        /// </summary>
        public bool HasInterval => interval != null;
        public PositionInterval Interval
        {
            get
            {
                if (interval == null)
                {
                    interval = new PositionInterval();
                }
                return interval;
            }
        }

        /// <summary>
        /// A list that was created but is empty does not count.
        /// </summary>
        public bool HasList => list != null && list.NumberOfValues > 0;

        public PositionList List
        {
            get
            {
                if (list == null)
                {
                    list = new PositionList();
                }

                return list;
            }
        }

        /// <summary>
        /// True only once data is attached, for example by SynchronizeFrom or SetValues.
        /// </summary>
        public bool HasBinaryList => binaryList != null && binaryList.Data != null;

        public PositionBinaryList BinaryList
        {
            get
            {
                if (binaryList == null)
                {
                    binaryList = new PositionBinaryList();
                }

                return binaryList;
            }
        }

        public bool HasValidData => HasBinaryList || // best coverage
            HasList || // 2nd best
            HasInterval;

        /// <summary>
        /// Returns null when no form has at least two values. A zero increment counts as ascending.
        /// </summary>
        public bool? IsAscending
        {
            get
            {
                if (HasInterval)
                {
                    return Interval.Increment >= 0;
                }
                else if (HasList && List.NumberOfValues >= 2)
                {
                    return List.GetValue(0) <= List.GetValue(1);
                }
                else if (HasBinaryList && BinaryList.Data.Length >= 2 * 8 + 4)
                {
                    // Twenty bytes is the minimum length checked here for two values. GetValue
                    // reads them from the binary list, because the binary list has first priority
                    // there.
                    double o1 = GetValue(0);
                    double o2 = GetValue(1);
                    return o1 <= o2;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns NaN when no form is present. Interval example: Start 10, Increment 2.5 and index
        /// 3 give 17.5.
        /// </summary>
        public double GetValue(int index)
        {
            double value = double.NaN;
            if (HasBinaryList)
            {
                value = BinaryList.GetValue(index);
            }
            else if (HasList)
            {
                value = List.GetValue(index);
            }
            else if (HasInterval)
            {
                value = Interval.Start + index * Interval.Increment;
            }

            return value;
        }

        /// <summary>
        /// A single value is stored as a list; values with a monotonic trend that the linear-fit
        /// coefficients reproduce exactly become an interval, and all others are stored as a list. Empty or null
        /// input throws.
        /// </summary>
        public void SetListTryToCompact(IList<double> listPositions)
        {
            if (listPositions == null || listPositions.Count == 0)
                throw new ArgumentException("listPositions must be non-null and non-empty.");
            if (listPositions.Count == 1)
            {
                List.SetValues(listPositions);
                return;
            }
            // The bitwise test keeps only the monotonic-trend flag from the analysis.
            var trend = (listPositions.Analyze(1e-15, false) & ListCategory.HasMonotonicTrend) != 0;
            if (!trend)
            {
                List.SetValues(listPositions);
                return;
            }
            // compact
            double[] coeff = listPositions.LinearTrendCoefficients();
            // Exact equality is required. With coeff {2, 2}, input [2, 4, 6] matches at every i
            // and becomes Start 2, Increment 2, while [2, 4, 7] fails at i = 2 and stays a list.
            for (int i = 0; i < listPositions.Count; i++)
            {
                if (coeff[1] + i * coeff[0] != listPositions[i])
                {
                    List.SetValues(listPositions);
                    return;
                }
            }
            // Only the interval is set here; any list or binary list already present is left as it
            // was.
            Interval.Increment = coeff[0];
            Interval.Start = coeff[1];
        }

        /// <summary>
        /// Gets whether the position sequence is monotonic, that is, whether positions
        /// increase or decrease subsequently.
        /// </summary>
        public bool CheckMonotonicity()
        {
            // The value count is the list length, else (binary length - 4) / 8 with integer
            // division. For example, a 32-byte buffer holding three values gives 3.
            long n = HasList ? List.NumberOfValues :
                HasBinaryList ? (BinaryList.Data.Length - 4) / sizeof(double) :
                0L;

            // An interval on its own is monotonic by construction.
            if (HasInterval && n == 0)
                return true;

            // Values are read through GetValue, so a present binary list supplies them even when n
            // came from the list.
            var list = new List<double>();
            for (int i = 0; i < n; i++)
            {
                list.Add(GetValue(i));
            }

            var cat = list.Analyze(1e-15, true);

            return (cat & ListCategory.HasMonotonicTrend) != 0;
        }

        public PositionDefinition Clone()
        {
            var pd = new PositionDefinition();
            ClonePositionDefinitionItems(pd);
            return pd;
        }

        /// <summary>
        /// The hook runs first. Then only the first element found among Interval, List and
        /// BinaryList is loaded, after the three forms are reset. If none of these elements is
        /// present, the current forms are kept.
        /// </summary>
        public void LoadFromXml(IXStorage st)
        {
            LoadFromXmlCore(st);
            if (st.HasElement("Interval"))
            {
                // This call binds to this class's Clear, so only the three forms are reset and any
                // state loaded by the hook stays.
                Clear();
                interval = new PositionInterval();
                st.LoadElementData("Interval", interval);
            }
            else if (st.HasElement("List"))
            {
                Clear();
                list = new PositionList();
                st.LoadElementData("List", list);
            }
            else if (st.HasElement("BinaryList"))
            {
                Clear();
                binaryList = new PositionBinaryList();
                st.LoadElementData("BinaryList", binaryList);
            }
        }

        /// <summary>
        /// After the hook, at most one form is written, chosen in the order interval, list, binary
        /// list, and the other two elements are removed.
        /// </summary>
        public void SaveToXml(IXStorage st)
        {
            SaveToXmlCore(st);

            bool itv = HasInterval;
            bool ls = !itv && HasList;
            bool bl = !(itv || ls) && HasBinaryList;

            st.SaveElementDataOrRemoveElement("Interval", interval, itv);
            st.SaveElementDataOrRemoveElement("List", list, ls);
            st.SaveElementDataOrRemoveElement("BinaryList", binaryList, bl);
        }

        /// <summary>
        /// Only a binary list that already exists, such as one loaded from XML, is linked to the
        /// attachment called name. The found data replaces the current data.
        /// </summary>
        public void SynchronizeFrom(BinaryDataCollection attachments, string name)
        {
            if (binaryList != null)
            {
                binaryList.Data = attachments.Find(name);
            }
        }

        /// <summary>
        /// Drops all three forms, so HasValidData is false afterwards.
        /// </summary>
        public void Clear()
        {
            interval = null;
            list = null;
            binaryList = null;
        }

        public ListCategory Analyze()
        {
            long n = HasList ? List.NumberOfValues :
                HasBinaryList ? (BinaryList!.Data.Length - 4) / sizeof(double) :
                0L;

            // Interval examples: an increment of 0.5 gives monotonic increasing, -1 gives
            // monotonic decreasing, and 0 gives constant value, each combined with the trend
            // flags.
            if (HasInterval && n == 0)
            {
                // classify the interval by pretending to have two values
                var cat = ListCategory.HasTrend | ListCategory.HasMonotonicTrend;
                return cat | (interval!.Increment > 0 ? ListCategory.HasMonotonicIncreasingTrend :
                    interval.Increment < 0 ? ListCategory.HasMonotonicDecreasingTrend :
                    ListCategory.HasConstantValue);
            }

            var list = new List<double>();
            for (int i = 0; i < n; i++)
            {
                list.Add(GetValue(i));
            }

            return list.Analyze(1e-15, true);
        }

        protected virtual void LoadFromXmlCore(IXStorage st) { }
        protected virtual void SaveToXmlCore(IXStorage st) { }

        /// <summary>
        /// Shared by Clone here and in subclasses. Each present form is cloned, and absent ones
        /// stay null.
        /// </summary>
        protected void ClonePositionDefinitionItems(PositionDefinition clone)
        {
            if (interval != null)
            {
                clone.interval = interval.Clone();
            }
            if (list != null)
            {
                clone.list = list.Clone();
            }
            if (binaryList != null)
            {
                clone.binaryList = binaryList.Clone();
            }
        }
    }
}
