namespace calnera.browser.filter
{
    /// <summary>A filter that a tiling strategy may run tile by tile.</summary>
    public interface TiledFilter
    {
    }

    /// <summary>Told by a filter's tiles which part of the output they changed.</summary>
    public interface INotifyRegionModified
    {
        void RegionModified(int x, int y, int width, int height);
    }
}
