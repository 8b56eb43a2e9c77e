/*
 * Declares what a bleach correction preview host exposes: a picture box and a progress label. It
 * can also set three values (start mean, original mean and ratio) or clear them.
 */
using System.Windows.Forms;

namespace calnera.datatransformationui.bleachcorrection
{
    internal interface IPreviewFeedback
    {
        PictureBox PreviewImage { get; }

        Label ProgressLabel { get; }

        void SetValues(double startMean, double originalMean, double ratio);

        void ClearValues();
    }
}
