/*
 * Uses every base default unchanged: system colors, two-pixel spacing.
 */
namespace calnera.browser.gallery
{
    public class SimpleGalleryItemStyler : AbstractGalleryItemStyler
    {
    }

}
