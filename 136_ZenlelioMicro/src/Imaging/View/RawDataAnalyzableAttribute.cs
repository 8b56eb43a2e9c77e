using System;

namespace Zenlelio.Micro.Imaging.View
{
    /// <summary>
    /// Used to mark <see cref="ViewerPlugin"/>-derived classes, which provide raw data information.
    /// For example, classes that analyze the image data or render the synthetic image from raw data, etc.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class RawDataAnalyzableAttribute : System.Attribute
    {
    }
}
