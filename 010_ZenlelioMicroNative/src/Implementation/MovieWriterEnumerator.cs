/*
 * Creates native movie writers by class id and lists the available writer classes by querying the
 * native side index by index.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Native.Implementation.Interop;
using Zenlelio.Micro.Native.Interfaces;

namespace Zenlelio.Micro.Native.Implementation
{
    /// <inheritdoc />
    internal class MovieWriterEnumerator : IMovieWriterEnumerator
    {
        /// <inheritdoc />
        public IMovieWriter? CreateInstance(in Guid clsid)
        {
            var p = NativeInterop.Instance.CreateMovieWriterObject(clsid);
            // Null is returned when native creation yields no pointer; otherwise the new safe
            // handle becomes owned by the MovieWriter.
            if (p.HasValue)
            {
                return new MovieWriter(new SafeHandleMovieWriter(p.Value));
            }
            return null;
        }

        /// <inheritdoc />
        public List<MovieWriterClassInfo> GetMovieWriterClasses()
        {
            var rv = new List<MovieWriterClassInfo>(5);

            // The index rises from 0 until TryGetMovieWriterInfo returns false; the capacity of 5
            // is only an initial size.
            for (int i = 0; NativeInterop.Instance.TryGetMovieWriterInfo(i, out var inf); ++i)
            {
                rv.Add(inf);
            }

            return rv;
        }
    }
}
