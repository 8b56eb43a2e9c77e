using System.Drawing;

namespace calnera.browser
{
    /// <summary>
    /// The view model of the gallery viewer: a stack view model that also keeps where the selected
    /// thumbnail's image lies in the visible gallery area.
    /// </summary>
    public class GalleryStackViewModel : StackViewModel
    {
        private Point m_selectedThumbOffset;

        public GalleryStackViewModel(ViewModelEventHandler eventHandler) : base(eventHandler)
        {
        }

        public Point getSelectedThumbOffset()
        {
            return m_selectedThumbOffset;
        }

        public void setSelectedThumbOffset(Point offset)
        {
            m_selectedThumbOffset = offset;
        }
    }
}
