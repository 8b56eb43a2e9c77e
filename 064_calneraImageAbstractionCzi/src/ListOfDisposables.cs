/*
 * Holds disposable items and disposes them from last added to first, removing each after its
 * disposal.
 */
using System;
using System.Collections.Generic;

namespace calnera.ImageAbstraction.Czi;

/// <inheritdoc />
internal class ListOfDisposables<T> : List<T>, IDisposable
    where T : IDisposable
{
    /// <inheritdoc />
    public void Dispose()
    {
        for (var i = Count - 1; i >= 0; i--)
        {
            base[i].Dispose();
            RemoveAt(i);
        }
    }
}
