using System.Collections.Generic;

namespace Zenlelio.Micro.Instrumentation.PerformanceCounters
{
    /// <summary>
    /// This is a general exploration interface of attributes through C# reflection.
    ///
    /// The type parameter is an <see cref="System.Attribute"/> type.
    /// </summary>
    /// <typeparam name="T">Any attribute type.</typeparam>
    public interface IAttributeDetector<out T> where T : System.Attribute
    {
        /// <summary>
        /// The method "Detect()" detects types with attributes across assemblies.
        /// </summary>
        /// <returns>A list of detected attributes.</returns>
        IReadOnlyList<T> Detect();
    }
}
