/*
 * Places bitmap overlays on the viewer's UI. Each bitmap is wrapped in a UIImage, added to the
 * viewer model's UI, and tracked in a dictionary keyed by the bitmap, so later calls can move,
 * hide or remove it.
 */
using calnera.eve;
using System.Collections.Generic;
using System.Drawing;

namespace calnera.eveviewer
{
    class FeedbackLayer
    {
        private EveViewerModel m_viewerModel;
        private Dictionary<Bitmap, UIImage> m_feedbackContent = new Dictionary<Bitmap, UIImage>();

        public FeedbackLayer(EveViewerModel viewModel)
        {
            m_viewerModel = viewModel;

        }

        public void Add(Bitmap image)
        {
            var uiImage = UIImage.FromBitmap(image);
            uiImage.Visible = true;
            uiImage.AccentEdges = true;

            // The bitmap instance itself is the key, so later calls must pass the same object.
            m_feedbackContent[image] = uiImage;
            m_viewerModel.UI.addUIElement(uiImage);
        }

        public void SetPosition(Bitmap image, PointF pos)
        {
            // Bitmaps that were never added are ignored here, as they are in Remove and
            // SetVisibility.
            if (!m_feedbackContent.TryGetValue(image, out UIImage currentImage)) { return; }

            currentImage.CenterPosition = pos;
        }

        public void Remove(Bitmap image)
        {

            if (!m_feedbackContent.TryGetValue(image, out UIImage currentImage)) { return; }

            m_viewerModel.UI.removeUIElement(currentImage);
            m_feedbackContent.Remove(image);

        }

        public void SetVisibility(Bitmap image, bool visible)
        {
            if (!m_feedbackContent.TryGetValue(image, out UIImage currentImage)) { return; }

            currentImage.Visible = visible;
        }
    }
}
