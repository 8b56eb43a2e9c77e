namespace calnera.browser.filter
{
    /// <summary>Told by a filter's tiles which part of the output they changed.</summary>
    public interface INotifyRegionModified
    {
        void RegionModified(int x, int y, int width, int height);
    }
}
