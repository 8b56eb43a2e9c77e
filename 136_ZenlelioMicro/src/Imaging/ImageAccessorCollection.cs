/*
 * Keeps a set of image accessors, can select those whose bounds intersect a region, and disposes
 * each held accessor when disposed itself.
 */
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Imaging;

public class ImageAccessorCollection : Collection<ImageAccessor>, IDisposable
{
    public ImageAccessorCollection GetSubset(SubsetBounds bounds)
    {
        var subset = new ImageAccessorCollection();
        foreach (var ia in this)
        {
            if (ia.Bounds.IntersectsWith(bounds))
            {
                subset.Add(ia);
            }
        }

        return subset;
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Shadows the base enumerator so foreach gets List's struct enumerator; the cast is valid
    /// because the parameterless Collection constructor stores a List.
    /// </summary>
    public new List<ImageAccessor>.Enumerator GetEnumerator()
    {
        var items = (List<ImageAccessor>)Items;
        return items.GetEnumerator();
    }

    protected virtual void Dispose(bool disposing)
    {
        foreach (var ia in this)
        {
            ia.Dispose();
        }
    }
}
