/*
 * Hands settings structs to native calls as raw pointers by pinning them for the duration of a
 * callback.
 */
using calnera.processing.settings;
using System;

namespace calnera.processing.itk
{
    class UnmanagedSettings<T> : IUnmanagedSettings where T : unmanaged
    {
        public T Value;

        public unsafe int Run(Func<nint, int> func)
        {
            // The pointer is valid only inside func; Value must be pinned because the class
            // instance lives on the managed heap.
            fixed(T *vp = &Value)
                return func((nint)vp);
        }
    }
    
    class UnmanagedSeededThresholdSegmentationSettings : IUnmanagedSettings
    {
        ItkFilterSettings.Point[] m_points;
        public ItkFilterSettings.SeededThresholdSegmentationSettings Value;

        public UnmanagedSeededThresholdSegmentationSettings(
            ItkFilterSettings.Point[] points)
        {
            m_points = points;
        }
        
        public unsafe int Run(Func<nint, int> func)
        {
            // Pins the seed array and the struct together, then points seeds at the array; an
            // empty array gives a null pointer with a count of 0.
            fixed (ItkFilterSettings.Point *pp = m_points)
            fixed (ItkFilterSettings.SeededThresholdSegmentationSettings* vp = &Value)
            {
                vp->seeds = pp;
                vp->seedCount = m_points.Length;
                return func((nint)vp);
            }
        }
    }
}
