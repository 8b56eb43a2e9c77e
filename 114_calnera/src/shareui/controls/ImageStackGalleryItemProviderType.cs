/*
 * Lists the gallery item provider kinds: None, Planes, Ticks, or both ticks and planes.
 */
namespace calnera.shareui.controls
{
    public enum ImageStackGalleryItemProviderType
    {
        None = 0,
        Planes,
        Ticks,
        TicksAndPlanes,
    }
}
