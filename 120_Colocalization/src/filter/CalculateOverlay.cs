/*
 * Fills an output image from two 8-bit channel images, pixel by pixel, according to whether each
 * intensity pair (ch1, ch2) falls inside a ColocSelection. The public overloads choose byte or int
 * output and one of two per-pixel rules: Binary writes a fixed inside or outside value, and Lookup
 * takes the inside value from a 2D table. Each overload wraps its rule in a small private object
 * and passes that object's GetValue as a delegate to DoCalculateOverlay, which runs the single
 * loop.
 */
using System;
using System.Linq;

using Colocalization.data;

using calnera.ImageAbstraction;

namespace Colocalization.filter
{
    internal class CalculateOverlay
    {
        public static void Binary(byte[] ch1, byte[] ch2, byte[] output, int pixelCount, ColocSelection selection, byte inside, byte outside)
        {
            var overlay  = new BinaryOverlay<byte>(selection, inside, outside);
            DoCalculateOverlay<byte>(ch1, ch2, output, pixelCount, overlay.GetValue);
        }

        public static void Binary(byte[] ch1, byte[] ch2, int[] output, int pixelCount, ColocSelection selection, int inside, int outside)
        {
            var overlay = new BinaryOverlay<int>(selection, inside, outside);
            DoCalculateOverlay(ch1, ch2, output, pixelCount, overlay.GetValue);
        }

        public static void Lookup(byte[] ch1, byte[] ch2, byte[] output, int pixelCount, ColocSelection selection, byte[,] lookupTable, byte outside)
        {
            var overlay = new LookupOverlay<byte>(selection, lookupTable, outside);
            DoCalculateOverlay(ch1, ch2, output, pixelCount, overlay.GetValue);
        }

        public static void Lookup(byte[] ch1, byte[] ch2, int[] output, int pixelCount, ColocSelection selection, int[,] lookupTable, int outside)
        {
            var overlay = new LookupOverlay<int>(selection, lookupTable, outside);
            DoCalculateOverlay(ch1, ch2, output, pixelCount, overlay.GetValue);
        }

        /// <summary>
        /// Writes output[i] only for i from 0 to pixelCount-1. ch1, ch2 and output must each hold
        /// at least pixelCount entries, and entries beyond that are left untouched.
        /// </summary>
        private static void DoCalculateOverlay<T>(byte[] ch1, byte[] ch2, T[] output, int pixelCount, Func<byte, byte, T> valueGetter)
        {
            for (int i = 0; i < pixelCount; ++i)
            {
                output[i] = valueGetter(ch1[i], ch2[i]);
            }
        }

        private class BinaryOverlay<ValueType>
        {
            public BinaryOverlay(ColocSelection selection, ValueType inside, ValueType outside)
            {
                m_selection = selection;
                m_inside = inside;
                m_outside = outside;
            }

            public ValueType GetValue(byte ch1, byte ch2)
            {
                return m_selection.Contains(ch1, ch2) ? m_inside : m_outside;
            }

            ColocSelection m_selection;
            ValueType m_inside;
            ValueType m_outside;
        }

        private class LookupOverlay<ValueType>
        {
            public LookupOverlay(ColocSelection selection, ValueType[,] lookupTable, ValueType outside)
            {
                m_selection = selection;
                m_lookupTable = lookupTable;
                m_outside = outside;
            }

            /// <summary>
            /// The table is indexed [ch1, ch2] by the raw intensities, so it must cover every pair
            /// the selection can contain. With ch1 = 10 and ch2 = 200 inside the selection, the
            /// result is lookupTable[10, 200].
            /// </summary>
            public ValueType GetValue(byte ch1, byte ch2)
            {
                return m_selection.Contains(ch1, ch2) ? m_lookupTable[ch1, ch2] : m_outside;
            }

            ColocSelection m_selection;
            ValueType[,] m_lookupTable;
            ValueType m_outside;
        }
    }
}
