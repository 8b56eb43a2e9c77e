using Zenlelio.Micro.Reflection;
using System.Windows;
using Zenlelio.Micro.Imaging.Interfaces;
using System.Buffers;
using System.Windows.Controls;
using System.Drawing.Imaging;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Defines a UME pixel type.
    /// </summary>
    /// <seealso cref="PixelTypes"/>
    [ScriptingAPI]
    [LocalizedEnum(typeof(UmeTextResourceManager))]
    public enum PixelType
    {
        /// <summary>
        /// 8 bit unsigned monochrome
        /// </summary>
        /// <summary>No valid pixel type.</summary>
        Invalid = -1,
        Gray8 = 0,

        /// <summary>
        /// 16 bit unsigned monochrome
        /// </summary>
        Gray16 = 1,

        /// <summary>
        /// 32 bit float monochrome
        /// </summary>
        Gray32Float = 2,

        /// <summary>
        /// 3 * 8 bit unsigned BGR
        /// </summary>
        Bgr24 = 3,

        /// <summary>
        /// 3 * 16 bit unsigned BGR
        /// </summary>
        Bgr48 = 4,
        /// <summary>Reserved value.</summary>
        Reserved0 = 5,
        /// <summary>Reserved value.</summary>
        Reserved1 = 6,
        /// <summary>Reserved value.</summary>
        Reserved2 = 7,

        /// <summary>
        /// 3 * 32 bit float BGR
        /// </summary>
        Bgr96Float = 8,

        /// <summary>
        /// 4 * 8 bit unsigned BGRA
        /// </summary>
        Bgra32 = 9,

        /// <summary>
        /// Gray64 complex float.
        /// </summary>
        Gray64ComplexFloat =   10,

        /// <summary>
        /// BGR192 complex float.
        /// </summary>
        Bgr192ComplexFloat = 11,
    }
}
