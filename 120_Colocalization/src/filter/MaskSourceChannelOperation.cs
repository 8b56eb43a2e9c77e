/*
 * Applies a ColocSelection to two channels pixel by pixel, deciding membership from the 8-bit
 * scaled intensities while writing into target arrays of the output pixel type. Run zeroes the
 * pixels on one side of the selection in both targets. RunBinary writes a one-channel mask of zero
 * and a full value into targetCh1 only. Callers fill the public fields first; the targets must be
 * arrays of the matching element type with at least pixelCount entries.
 */
using System;
using System.Linq;

using Colocalization.data;
using calnera.ImageAbstraction;

namespace Colocalization.filter
{
    internal class MaskSourceChannelOperation
    {
        public Array targetCh1;

        public byte[] scaledCh1;

        public Array targetCh2;

        public byte[] scaledCh2;

        public int pixelCount;

        public bool invert;

        public void Run(PixelType pixelType, ref ColocSelection selection)
        {
            switch (pixelType)
            {
                // For 8-bit data the scaled arrays themselves become the targets, so masking
                // happens in place; this also covers callers whose raw buffers were never filled.
                case PixelType.GRAY8:
                    targetCh1 = scaledCh1;
                    targetCh2 = scaledCh2;
                    RunCore<byte>(ref selection, 0);
                    break;

                case PixelType.GRAY16:
                    RunCore<UInt16>(ref selection, 0);
                    break;

                case PixelType.GRAY32_DBL:
                    RunCore<UInt32>(ref selection, 0);
                    break;

                case PixelType.GRAY_FLOAT:
                    RunCore<Single>(ref selection, 0);
                    break;

                default:
                    break;
            }
        }

        public void RunBinary(PixelType pixelType, ref ColocSelection selection)
        {
            switch (pixelType)
            {
                case PixelType.GRAY8:
                    targetCh1 = scaledCh1;
                    targetCh2 = scaledCh2;
                    RunBinaryCore<byte>(ref selection, 0, 255);
                    break;

                case PixelType.GRAY16:
                    RunBinaryCore<UInt16>(ref selection, 0, UInt16.MaxValue);
                    break;

                case PixelType.GRAY32_DBL:
                    RunBinaryCore<UInt32>(ref selection, 0, UInt32.MaxValue);
                    break;

                case PixelType.GRAY_FLOAT:
                    // Float masks use 1 as the full value rather than a type maximum.
                    RunBinaryCore<Single>(ref selection, 0, 1);
                    break;

                default:
                    break;
            }
        }

        private void RunCore<T>(ref ColocSelection selection, T zeroValue)
        {
            var bit1Array = this.targetCh1 as T[];
            var bit2Array = this.targetCh2 as T[];

            for (int i = 0; i < this.pixelCount; ++i)
            {
                // With invert false, pixels outside the selection are zeroed; with invert true,
                // pixels inside it are zeroed. Both channel values are read before index i is
                // written, so in-place masking still tests unmodified data.
                if (selection.Contains(scaledCh1[i], scaledCh2[i]) == invert)
                {
                    bit1Array[i] = zeroValue;
                    bit2Array[i] = zeroValue;
                }
            }
        }

        private void RunBinaryCore<T>(ref ColocSelection selection, T zeroValue, T maxValue)
        {
            T insideValue  = invert ? zeroValue : maxValue;
            T outsideValue = invert ? maxValue  : zeroValue;

            var bit1Array = this.targetCh1 as T[];
            for (int i = 0; i < this.pixelCount; ++i)
            {
                bit1Array[i] = selection.Contains(scaledCh1[i], scaledCh2[i]) ? insideValue : outsideValue;
            }
        }
    }
}
