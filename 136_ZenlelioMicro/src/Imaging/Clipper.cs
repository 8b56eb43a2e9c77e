/*
 * Clamps integer and float values to the 8-bit and 16-bit unsigned ranges. The float overloads
 * round to nearest by adding 0.5 before truncating, so 254.4 gives 254, 254.6 gives 255 and -0.4
 * gives 0.
 */
using System;

namespace Zenlelio.Micro.Imaging
{
    public class Clipper
    {
        public static Byte ClipByte(int input)
        {
            return (Byte) ((input < 255) ? ((input > 0) ? input : 0) : 255);
        }

        public static Byte ClipByte(float input)
        {
            return (Byte) ((input < 254.5f) ? ((input > -0.5f) ? (input + 0.5f) : 0) : 255);
        }

        public static UInt16 ClipWord(int input)
        {
            return (UInt16) ((input < 65535) ? ((input > 0) ? input : 0) : 65535);
        }

        public static UInt16 ClipWord(float input)
        {
            return (UInt16) ((input < 65534.5f) ? ((input > -0.5f) ? (input + 0.5f) : 0) : 65535.0f);
        }
    }
}
