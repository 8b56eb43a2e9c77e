/*
 * Holds the name, help text and category type of one operating-system counter category as an
 * immutable value with ordinal, field-by-field equality. The factory keeps one per category kind
 * in AvailableCategories, and registration reads all three fields from it to delete and recreate
 * the category.
 */
using System;
using System.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    internal class CategoryInformation
    {
        public CategoryInformation(string categoryName, string categoryHelp, PerformanceCounterCategoryType categoryType)
        {
            CategoryName = categoryName ?? throw new ArgumentNullException(nameof(categoryName));
            CategoryHelp = categoryHelp ?? throw new ArgumentNullException(nameof(categoryHelp));
            CategoryType = categoryType;
        }

        public string CategoryName { get; }

        public string CategoryHelp { get; }

        public PerformanceCounterCategoryType CategoryType { get; }

        public override bool Equals(object? obj)
        {
            var categoryInfo = obj as CategoryInformation;

            return (categoryInfo != null)
                && CategoryName.Equals(categoryInfo.CategoryName, StringComparison.Ordinal)
                && CategoryHelp.Equals(categoryInfo.CategoryHelp, StringComparison.Ordinal)
                && CategoryType.Equals(categoryInfo.CategoryType);
        }

        public override int GetHashCode()
        {
            // Combines all three fields with a multiply-by-397 and XOR step, so instances that
            // Equals treats as equal also hash alike.
            var hash = CategoryName is not null ? CategoryName.GetHashCode() : 0;
            hash = (hash * 397) ^ (CategoryHelp is not null ? CategoryHelp.GetHashCode() : 0);
            hash = (hash * 397) ^ (int)CategoryType;
            return hash;
        }
    }
}
