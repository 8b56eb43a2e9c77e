using System;
using System.Collections.Generic;
using System.Drawing;
using calnera.ImageAbstraction;
using imagecore;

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
            NativeMethods.Check(NativeMethods.Scope_IsMultiResolution(scope.Handle, out bool isMultiResolution));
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
            NativeMethods.Check(NativeMethods.MultiResolution_GetTileCount(m_scope.Handle, z, t, out int countX, out int countY));
            return new Size(countX, countY);
        }

        /// <summary>The size of the tile; the last tiles of a row or column may be smaller.</summary>
        public Size GetTileSize(int z, int t, int tileX, int tileY)
        {
            NativeMethods.Check(NativeMethods.MultiResolution_GetTileSize(m_scope.Handle, z, t, tileX, tileY, out int sizeX, out int sizeY));
            return new Size(sizeX, sizeY);
        }

        /// <summary>Holds back the building of the lower resolutions while tiles are written.</summary>
        public void BeginWrite()
        {
            NativeMethods.Check(NativeMethods.MultiResolution_Suspend(m_scope.Handle));
        }

        /// <summary>Builds the lower resolutions from the tiles written since <see cref="BeginWrite"/>.</summary>
        public void EndWrite()
        {
            NativeMethods.Check(NativeMethods.MultiResolution_Resume(m_scope.Handle));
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
            NativeMethods.Check(NativeMethods.MultiResolution_WriteTile(m_scope.Handle, z, t, tileX, tileY, data));
        }
    }
}
