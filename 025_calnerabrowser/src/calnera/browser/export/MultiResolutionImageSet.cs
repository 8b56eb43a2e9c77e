using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using calnera.ImageAbstraction;

namespace calnera.browser.image
{
    /// <summary>
    /// An image set stored as a resolution pyramid: its planes are written tile by tile in the
    /// tile layout of the image core, which builds the lower resolutions from them.
    /// </summary>
    public class MultiResolutionImageSet
    {
        private readonly ScopeBasePtr m_scope;

        private MultiResolutionImageSet(ScopeBasePtr scope)
        {
            m_scope = scope;
        }

        public static bool IsMultiResolution(ScopeBasePtr scope)
        {
            if (scope.IsNull)
                return false;
            Native.Check(Native.Scope_IsMultiResolution(scope.Handle, out bool isMultiResolution));
            return isMultiResolution;
        }

        /// <summary>The image set's pyramid; throws for an image set that is no multi-resolution image set.</summary>
        public static MultiResolutionImageSet FromScope(ScopeBasePtr scope)
        {
            if (!IsMultiResolution(scope))
                throw new ArgumentException("The image set is not a multi-resolution image set.", nameof(scope));
            return new MultiResolutionImageSet(scope);
        }

        /// <summary>The number of tiles of the plane across and down.</summary>
        public Size GetTileCount(int z, int t)
        {
            Native.Check(Native.MultiResolution_GetTileCount(m_scope.Handle, z, t, out int countX, out int countY));
            return new Size(countX, countY);
        }

        /// <summary>The size of the tile; the last tiles of a row or column may be smaller.</summary>
        public Size GetTileSize(int z, int t, int tileX, int tileY)
        {
            Native.Check(Native.MultiResolution_GetTileSize(m_scope.Handle, z, t, tileX, tileY, out int sizeX, out int sizeY));
            return new Size(sizeX, sizeY);
        }

        /// <summary>Holds back the building of the lower resolutions while tiles are written.</summary>
        public void BeginWrite()
        {
            Native.Check(Native.MultiResolution_Suspend(m_scope.Handle));
        }

        /// <summary>Builds the lower resolutions from the tiles written since <see cref="BeginWrite"/>.</summary>
        public void EndWrite()
        {
            Native.Check(Native.MultiResolution_Resume(m_scope.Handle));
        }

        /// <summary>Writes one tile, one buffer per channel of the image set.</summary>
        public void WriteTile(int z, int t, int tileX, int tileY, IList<ImageBuffer> channels)
        {
            if (channels == null)
                throw new ArgumentNullException(nameof(channels));
            IntPtr[] data = new IntPtr[channels.Count];
            for (int c = 0; c < data.Length; c++)
            {
                if (channels[c] == null || !channels[c].IsAllocated)
                    throw new ArgumentException("Channel " + c + " has no buffer.", nameof(channels));
                data[c] = channels[c].DataPtr;
            }
            Native.Check(Native.MultiResolution_WriteTile(m_scope.Handle, z, t, tileX, tileY, data, data.Length));
        }

        /// <summary>The image core's multi-resolution entry points (its own interop class is internal to imagecore).</summary>
        private static class Native
        {
            private const string DLL_NAME = "ImageCoreC";

            [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
            internal static extern int Scope_IsMultiResolution(IntPtr hScope, [MarshalAs(UnmanagedType.Bool)] out bool isMultiResolution);

            [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
            internal static extern int MultiResolution_Suspend(IntPtr hScope);

            [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
            internal static extern int MultiResolution_Resume(IntPtr hScope);

            [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
            internal static extern int MultiResolution_GetTileSize(IntPtr hScope, int z, int t, int tileOffsetX, int tileOffsetY, out int sizeX, out int sizeY);

            [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
            internal static extern int MultiResolution_GetTileCount(IntPtr hScope, int z, int t, out int countX, out int countY);

            [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
            internal static extern int MultiResolution_WriteTile(IntPtr hScope, int z, int t, int tileOffsetX, int tileOffsetY, IntPtr[] channelData, int channelCount);

            [DllImport(DLL_NAME, CharSet = CharSet.Unicode)]
            private static extern void ImageCore_GetLastError(out IntPtr error, out int size);

            /// <summary>Throws for a failed result, with the image core's last error as the message.</summary>
            internal static void Check(int rc)
            {
                if (rc == 0)
                    return;
                ImageCore_GetLastError(out IntPtr error, out int size);
                byte[] bytes = new byte[Math.Max(0, size)];
                if (error != IntPtr.Zero && size > 0)
                    Marshal.Copy(error, bytes, 0, size);
                string message = Encoding.UTF8.GetString(bytes);
                switch (rc)
                {
                    case 2: throw new ArgumentOutOfRangeException(message);
                    case 3: throw new NotSupportedException(message);
                    case 4: throw new ArgumentException(message);
                    case 5: throw new InvalidOperationException(message);
                    default: throw new Exception(message);
                }
            }
        }
    }
}
