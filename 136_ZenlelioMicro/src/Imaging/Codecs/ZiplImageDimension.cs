/*
 * Internal enum giving five dimension labels fixed integer codes.
 */
namespace Zenlelio.Micro.Imaging.Codecs
{
    internal enum ZiplImageDimension
    {
        /// <summary>
        /// Codes start at 2, so 0 and 1 match no member.
        /// </summary>
        Z = 2,
        C = 3,
        T = 4,
        S = 5,
        P = 6,
    }
}
