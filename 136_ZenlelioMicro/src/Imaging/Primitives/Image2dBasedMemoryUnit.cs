using System;
using Zenlelio.Micro.Imaging.Utilities;

namespace Zenlelio.Micro.Imaging.Primitives
{
    /// <summary>
    /// Presents an Image2d as a fixed-size memory unit. All size queries come from the wrapped
    /// image's BufferSize.
    /// </summary>
    public class Image2dBasedMemoryUnit : IMemoryUnit, ICloneable, IDisposable
    {
        private Image2d image2d;

        /// <summary>
        /// Constructor will take the width/ height of the image2dNative
        /// </summary>
        /// <param name="image2d">image2d object used as IMemoryUnit</param>
        public Image2dBasedMemoryUnit(Image2d image2d)
        {
            this.image2d = image2d;
        }
        /// <summary>
        /// provides typed access to the image2d that is wrapped by this unit
        /// </summary>
        public Image2d Image2d
        {
            get
            {
                return this.image2d;
            }
        }
        #region IMemoryUnit Members

        public long CurrentSize
        {
            get
            {
                return (long)this.image2d.BufferSize;
            }
        }

        public long CurrentPhysicalSize
        {
            get
            {
                return (long)this.image2d.BufferSize;
            }
        }

        public bool CanGrow
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always throws, so instances come only from the constructor.
        /// </summary>
        public void Create(string name, long initialSize, int growthSize,
            string fileName, MemoryCreationModes modes)
        {
            throw new NotImplementedException("Cannot create instance via standard Create method." +
                        " Use the constructor overload or AttachTo method");
        }

        /// <summary>
        /// Walks [offset, offset + count) in steps of chunkSize and clips each chunk to the buffer
        /// end. Example: BufferSize 100, offset 0, count 250 and chunkSize 64 call op with 64 bytes
        /// at 0 and 36 bytes at 64, then skip offsets 128 and 192. Returns true only if op ran at
        /// least once.
        /// </summary>
        public unsafe bool DoMemoryOperation(MemoryOperation op, object parameter, long offset,
                                    long count, int chunkSize, MemoryAccessFlags accessFlags)
        {
            bool changed = false;
            try
            {
                // EndAccess in the finally block pairs with this call even when op throws.
                this.image2d.BeginAccess();
                IntPtr baseDataBuffer = this.image2d.GetDataBuffer();
                while (count > 0)
                {
                    int curChunk = (int)Math.Min((long)chunkSize, count);
                    curChunk = (int)Math.Min(curChunk, this.image2d.BufferSize - offset);
                    if (curChunk > 0)
                    {
                        // On a 32-bit process the offset must fit the Int32 range.
                        if (!Environment.Is64BitProcess && offset > Int32.MaxValue)
                        {
                            throw new ArgumentException("offset is expected to be in the" +
                                        "Int32 range");
                        }
                        op(parameter, (IntPtr)((byte*)baseDataBuffer + offset), curChunk);
                        changed = true;
                    }
                    // Advances by the full chunkSize even after a clipped chunk.
                    offset += chunkSize;
                    count -= chunkSize;
                }
            }
            finally
            {
                this.image2d.EndAccess();
            }
            return changed;
        }

        #endregion

        /// <summary>
        /// Flush the memory unit's contents
        /// </summary>
        public void Flush()
        {
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose the memory unit
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion

        #region ICloneable Members

        ///<summary>
        /// Clone the current 2d image into a new 2d image2dNative , including buffer 
        /// memory
        ///</summary>
        ///<returns>cloned Image2dBasedMemoryUnit </returns>
        public virtual Object Clone()
        {
            Image2d clonedImage2d = this.Image2d.Clone();
            Image2dBasedMemoryUnit ret = new Image2dBasedMemoryUnit(clonedImage2d);
            return ret;
        }
        #endregion

        /// <summary>
        /// Releases nothing, so the wrapped Image2d outlives Dispose.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
