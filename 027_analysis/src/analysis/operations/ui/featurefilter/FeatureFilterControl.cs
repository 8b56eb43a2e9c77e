/*
 * Builds the selectable entries for feature-based filtering: ComparisonItem pairs each comparison
 * mode with its display text, and FeatureFilterItem pairs a display name with one numeric feature
 * value (descriptor plus value index), or with null for the leading "[None]" entry. Every GetAll
 * overload passes a predicate to the last one. That overload reads descriptors for a scope from
 * FeatureRegistry, sorts them by name and emits one item per numeric value. GetSelectionIndex and
 * ComparisonItem.IndexOf map a stored operand or mode back to a list position, falling back to 0
 * when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore.features;
using calnera.analysisoperations.filter;
using calnera.analysis.ui;
using calnera.ImageAbstraction;
using calnera.browser.image;

namespace analysis.operations.ui.featurefilter
{
    /// <summary>
    /// Pairs a ComparisonMode with its display text through ToString, so the items can be bound
    /// directly to a selection list.
    /// </summary>
    class ComparisonItem
    {
        public ComparisonItem(ComparisonMode mode)
        {
            Mode = mode;
        }

        public ComparisonMode Mode { get; private set; }

        public override string ToString()
        {
            return ComparisonModeConverter.ConvertToString(Mode);
        }

        /// <summary>
        /// The five relational modes always come first, and InRange and NotInRange are appended
        /// only when withRange is true, so the first five indices are the same in both lists.
        /// </summary>
        public static ComparisonItem[] GetItems(bool withRange)
        {
            var items = new List<ComparisonItem>
            {
                new ComparisonItem(ComparisonMode.GreatherThan),
                new ComparisonItem(ComparisonMode.GreaterEqualThan),
                new ComparisonItem(ComparisonMode.EqualTo),
                new ComparisonItem(ComparisonMode.LessEqualThan),
                new ComparisonItem(ComparisonMode.LessThan)
            };
            if (withRange)
            {
                items.Add(new ComparisonItem(ComparisonMode.InRange));
                items.Add(new ComparisonItem(ComparisonMode.NotInRange));
            }
            return items.ToArray();
        }

        /// <summary>
        /// Linear search by mode that returns 0 (GreatherThan) when the mode is absent, e.g.
        /// looking up InRange in a list built with withRange false.
        /// </summary>
        public static int IndexOf(ComparisonItem[] items, ComparisonMode value)
        {
            for (var i = 0; i < items.Length; i++)
            {
                if (items[i].Mode == value)
                {
                    return i;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// A null Feature marks the "[None]" entry; ToString returns the name given at construction.
    /// </summary>
    class FeatureFilterItem
    {
        #region Private fields

        private string m_name;

        #endregion

        #region Constructors

        public FeatureFilterItem(string name, FeatureFilterOperand feature)
        {
            m_name = name;
            Feature = feature;
        }

        #endregion

        public FeatureFilterOperand Feature { get; private set; }

        public override string ToString()
        {
            return m_name;
        }

        public static FeatureFilterItem[] GetAll(IImage5D scope)
        {
            // Converts the image to its scope description and accepts every descriptor.
            return GetAll(scope.ToScopeDescription(), feat => true);
        }

        public static FeatureFilterItem[] GetAll(ScopeDescription scope)
        {
            return GetAll(scope, feat => true);
        }

        public static FeatureFilterItem[] GetAll(ScopeDescription scope, params int[] objectTypeIds)
        {
            // A descriptor is kept if it supports at least one of the given ids, each cast to byte
            // before the check; with no ids Any is false, so only the None item results.
            return GetAll(scope, featureDescriptor => objectTypeIds.Any(type => featureDescriptor.IsObjectSupported((byte)type)));
        }

        public static FeatureFilterItem[] GetAll(ScopeDescription scope, Func<IFeatureDescriptor<IFeature>, bool> filter)
        {
            // Index 0 always holds the None item, which GetSelectionIndex returns as its fallback.
            var filterList = new List<FeatureFilterItem>();

            // None item
            filterList.Add(new FeatureFilterItem("[None]", null));

            // Load features and filter them with predicate.
            var featureDescriptors = new List<IFeatureDescriptor<IFeature>>();
            FeatureRegistry.Instance.GetFeatureDescriptors(scope, featureDescriptors);
            // Sorting uses the Compare method below, so the list is in order of feature name.
            featureDescriptors.Sort(Compare);
            foreach (var featureDescriptor in featureDescriptors)
            {
                if (filter(featureDescriptor))
                {
                    // Each numeric value of a kept descriptor becomes its own item; non-numeric
                    // values are skipped, so a descriptor can contribute no items at all.
                    for (var i = 0; i < featureDescriptor.ValueCount; i++)
                    {
                        if (featureDescriptor.GetValueType(i).IsNumeric())
                        {
                            var filterItem = new FeatureFilterOperand(featureDescriptor, i);
                            var item = new FeatureFilterItem(filterItem.ToString(), filterItem);
                            filterList.Add(item);
                        }
                    }
                }
            }

            return filterList.ToArray();
        }

        // Calculates if a new feature calculation is necessary
        public static bool FeatureUpdateRequired(ScopeDescription scope1, ScopeDescription scope2)
        {
            if (scope1 is null && scope2 is null)
            {
                return false;
            }

            if (scope1 is null || scope2 is null)
            {
                return true;
            }
            // Beyond the null cases, only the Channels of the two scopes are compared; other scope
            // differences do not report an update.
            return (scope1.Channels != scope2.Channels);
        }

        /// <summary>
        /// Returns -1 for a null or empty list, 0 for a null feature or one not found, otherwise
        /// the first position whose Feature equals it through feature.Equals.
        /// </summary>
        public static int GetSelectionIndex(FeatureFilterItem[] items, FeatureFilterOperand feature)
        {
            // returns -1 if items empty.
            if (items == null || items.Length == 0)
            {
                return -1;
            }

            if (feature is null)
            {
                return 0;
            }

            // Whenever a feature has been filtered out, we will select the none item.
            for (var i = 0; i < items.Length; i++)
            {
                if (feature.Equals(items[i].Feature))
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Comparer for the sort above, ordering descriptors by Name with string.Compare.
        /// </summary>
        private static int Compare(IFeatureDescriptor<IFeature> a, IFeatureDescriptor<IFeature> b)
        {
            return string.Compare(a.Name, b.Name);
        }
    }
}
