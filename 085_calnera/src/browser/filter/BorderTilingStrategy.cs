using System;
using System.Collections.Generic;
using System.Linq;
// using calnera.ImageAbstraction.Region; // a namespace this code base lacks; nothing of it is used
using calnera.ImageAbstraction;
using System.Drawing;
using System.Runtime.InteropServices;

namespace calnera.browser.filter
{
    public partial class BorderTilingStrategy : calnera.browser.filter.SimpleTilingStrategy, IDisposable
    {
        /// <summary>
        /// Border widths in pixels per side, added around a tile before filtering.
        /// </summary>
        public struct Border
        {
            public Border(uint left, uint top, uint right, uint bottom)
            {
                this.left = left;
                this.right = right;
                this.top = top;
                this.bottom = bottom;
            }
            public Border(uint allSides)
            {
                left = allSides;
                right = allSides;
                top = allSides;
                bottom = allSides;
            }
            /// <summary>
            /// Total extra width, for example left 3 and right 3 give 6.
            /// </summary>
            public uint horizontal()
            {
                return right + left;
            }
            public uint vertical()
            {
                return bottom + top;
            }

            public uint left, right, top, bottom;
        }

        protected Border m_border;

        /// <summary>
        /// Unmanaged block released with FreeHGlobal in Dispose.
        /// </summary>
        protected unsafe void* m_storages;

		/// <summary>
		/// gets the size of the border
		/// </summary>
		/// <returns></returns>
		public Border getBorderSize()
        {
            return m_border;
        }

        /// <summary>
        /// sets a border of radius pixel around every tile
        /// </summary>
        /// <param name="radius"></param>
        public void setBorder(uint radius)
        {
            Border b;
            b.left = radius;
            b.right = radius;
            b.top = radius;
            b.bottom = radius;

            m_border = b;
        }

        /// <summary>
        /// sets a border with the size left, right, top and bottom around every tile
        /// </summary>
        /// <param name="border"></param>
        public void setBorder(Border border)
        {
            m_border = border;
        }

        protected override void processRegion(TiledFilter filter, List<FilterRegion> sources, List<FilterRegion> outputs, Rectangle subRegion, calnera.ImageAbstraction.IProgressMonitor monitor)
        {
            DataBufferArray sourceBuffers = new DataBufferArray(sources.Count);
            DataBufferArray outputBuffers = new DataBufferArray(outputs.Count);

            int numChannels;
            if (sources.Count > 0)
                numChannels = sources[0].Channels.Count;
            else
                numChannels = outputs[0].Channels.Count;

            // Grows the tile by the border, for example a 100x100 tile at (0,0) with border 4
            // becomes 108x108 at (-4,-4).
            Rectangle borderedSubRegion = subRegion;
            // The uint widths are cast to int, so very large borders do not fit.
            borderedSubRegion.X -= (int)m_border.left;
            borderedSubRegion.Y -= (int)m_border.top;
            borderedSubRegion.Width += (int)m_border.horizontal();
            borderedSubRegion.Height += (int)m_border.vertical();

            // Iterate through channels
            float progressStep = 1.0f / (float)numChannels;
            for (int channelIndex = 0; channelIndex < numChannels; channelIndex++)
            {
                if (monitor.IsCanceled)
                    break;

                calnera.ImageAbstraction.SubProgressMonitor subMonitor = new calnera.ImageAbstraction.SubProgressMonitor(monitor, progressStep);
				subMonitor.BeginTask("process channel " + channelIndex, 100);

				try
				{
					// Sources are read with the border so the filter sees neighbouring pixels at
					// the tile edges.
					readDataBuffer(sources, sourceBuffers, borderedSubRegion, channelIndex);
					addBorder(sourceBuffers, borderedSubRegion, channelIndex);
					// Outputs are allocated at bordered size to match the bordered sources.
					createOutputBuffer(outputs, outputBuffers, borderedSubRegion, channelIndex);

					filter.filterTile((uint)channelIndex, sourceBuffers, outputBuffers, subMonitor);

					// The border is stripped before writing, so only subRegion pixels reach the
					// output.
					removeBorder(outputBuffers);

					if (!monitor.IsCanceled)
						writeOutputBuffer(outputs, outputBuffers, subRegion, channelIndex);

					subMonitor.Done();
				}
				finally
				{
					// The finally block releases the buffers even if filterTile throws.
					disposeBuffer(sourceBuffers);
					disposeBuffer(outputBuffers);
				}
            }

            // The modified region is the tile without the border, since the border pixels are not
            // written.
            foreach (FilterRegion outputSource in outputs)
            {
                // region on source image that was changed (in output image coordinates)
                Rectangle region = subRegion;
                Point point = outputSource.Location;
                region.Offset( point );
                outputSource.Source.RegionModified(region, outputSource.Frame, outputSource.Plane);
            }
        }

        #region IDisposable Members

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        ~BorderTilingStrategy()
        {
            Dispose(false);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        virtual protected void Dispose(bool disposing)
        {
            unsafe
            {
                if (disposing)
                {
                    // Dipose only unmanaged resources
                    if (m_storages != null)
                        Marshal.FreeHGlobal((IntPtr)m_storages);
                    // Setting the pointer to null makes a second Dispose call do nothing.
                    m_storages = null;
                }
                else
                {
                    // dispose
                    if (m_storages != null)
                        Marshal.FreeHGlobal((IntPtr)m_storages);
                    m_storages = null;
                }
            }
        }

        #endregion
    }

}
