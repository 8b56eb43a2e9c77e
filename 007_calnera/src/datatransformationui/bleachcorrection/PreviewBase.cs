/*
 * Base class for the bleach correction previews. It subscribes a preview to model changes, tracks
 * whether the preview is active, and provides helpers that draw an image into a PictureBox and
 * clear the preview. Initialize must be called before anything else, and Finish undoes its
 * subscription. SetActivate(true) runs OnActivated and then UpdatePreview, while subclasses check
 * m_isActive to skip work when inactive.
 */
using calnera.ImageAbstraction;

using System.ComponentModel;

namespace calnera.datatransformationui.bleachcorrection
{
    internal abstract class PreviewBase
    {
        /// <summary>
        /// Shared by all previews when scaling the image to the box.
        /// </summary>
        private static Interpolation m_interpolation = Interpolation.Bilinear;

        //*************************************************************************************
        // public
        //-------------------------------------------------------------------------------------
        public PreviewBase() : this (false) { }

        protected PreviewBase(bool useEdit)
        {
            m_useEdit = useEdit;
        }

        public void Initialize(BleachCorrectionModel model, IPreviewFeedback previewFeedback)
        {
            m_model = model;
            m_previewFeedback = previewFeedback;

            m_model.PropertyChanged += OnModelPropertyChanged;
        }
        //-------------------------------------------------------------------------------------
        public void Finish()
        {
            m_model.PropertyChanged -= OnModelPropertyChanged;
        }

        //-------------------------------------------------------------------------------------
        public void SetActivate(bool isActive)
        {
            // Only a change from inactive to active triggers a refresh; deactivation just clears
            // the flag and leaves the shown image in place.
            if (m_isActive != isActive)
            {
                m_isActive = isActive;
                if (m_isActive)
                {
                    OnActivated();
                    UpdatePreview();
                }
            }
        }
        //-------------------------------------------------------------------------------------
        protected virtual void OnActivated()
        {
        }
        //-------------------------------------------------------------------------------------
        public static void UpdateImage(PictureBox pictureBox, IImage5D image, int frame, int plane, int channel)
        {
            Rectangle clientSize = pictureBox.ClientRectangle;
            clientSize.Location = Point.Empty;

            // Bitmap will be cleared with null if image is not present
            Bitmap? bitmap = null;

            // Scales the image to fit the box while keeping its aspect ratio. For a 400x300 box
            // and a 200x100 image, factorX 2 is less than factorY 3, so the height becomes
            // round(100*2) = 200 and the bitmap is 400x200.
            Rectangle imageRect = image.Bounds.Bounds2D;
            if(imageRect.Width != 0 || imageRect.Height != 0)
            {
                double factorX = (double)clientSize.Width / imageRect.Width;
                double factorY = (double)clientSize.Height / imageRect.Height;
                if(factorX > factorY)
                {
                    clientSize.Width = (int)Math.Round(imageRect.Width * factorY);
                }
                else
                {
                    clientSize.Height = (int)Math.Round(imageRect.Height * factorX);
                }

                bitmap = new Bitmap(clientSize.Width, clientSize.Height);
                // The same rectangle serves as both source and destination of the read, and only
                // the given channel is rendered.
                image.GetRGB().ReadBitmap(clientSize, clientSize, bitmap, frame, plane, m_interpolation, new int[] { channel });
            }

            // The previous bitmap is disposed only after the box points at the new one; an empty
            // image leaves the box showing null.
            var oldImage = pictureBox.Image;
            pictureBox.Image = bitmap;
            if (oldImage != null)
            {
                // Image is not used anymore
                oldImage.Dispose();
            }
        }

        //-------------------------------------------------------------------------------------
        protected void ClearPreview()
        {
            var oldImage = m_previewFeedback.PreviewImage.Image;
            m_previewFeedback.PreviewImage.Image = null;
            if (oldImage != null)
            {
                // Image is not used anymore
                oldImage.Dispose();
            }

            // Also clears the label and the shown values, so no stale numbers remain beside an
            // empty image.
            m_previewFeedback.ProgressLabel.Text = string.Empty;
            m_previewFeedback.ClearValues();
        }

        //*************************************************************************************
        //=== private =========================================================================
        protected bool m_isActive;
        protected BleachCorrectionModel m_model;
        protected IPreviewFeedback m_previewFeedback;
        private bool m_useEdit;

        //-------------------------------------------------------------------------------------
        protected abstract void OnModelPropertyChanged(object? sender, PropertyChangedEventArgs e);
        //-------------------------------------------------------------------------------------
        protected abstract void UpdatePreview();
    }
}
