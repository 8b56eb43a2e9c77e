using System.Collections.Generic;
using System.Diagnostics;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// Provides functions to create and delete performance counter categories.
    /// </summary>
    internal interface ICategoryManager
    {
        #region Public methods

        /// <summary>
        /// Creates a new performance counter category.
        /// </summary>
        /// <param name="categoryName">The name of the performance counter category.</param>
        /// <param name="categoryHelp">The description of the performance counter category.</param>
        /// <param name="categoryType">The type of the performance counter category.</param>
        /// <param name="counterData">The type of the performance counters.</param>
        void Create(string categoryName, string categoryHelp, PerformanceCounterCategoryType categoryType, CounterCreationDataCollection counterData);

        /// <summary>
        /// Checks if the performance counter category already exists.
        /// </summary>
        /// <param name="categoryName">The category name to check the existance.</param>
        /// <returns>The <b>true</b> if the category exists, false otherwise.</returns>
        bool Exists(string categoryName);

        /// <summary>
        /// Deletes the performance counter category if it exists.
        /// </summary>
        /// <param name="categoryName">The name of the performance counter category.</param>
        void Delete(string categoryName);

        /// <summary>
        /// Query all registered perforamnce counters in a category.
        /// </summary>
        /// <param name="categoryName">The name of the performance counter category.</param>
        IReadOnlyList<UnknownPerformanceCounterInfo> QueryRegisteredPerformanceCounters(string categoryName);
        #endregion
    }
}
