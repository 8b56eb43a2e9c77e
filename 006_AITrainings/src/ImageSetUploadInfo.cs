/*
 * Upload entries for one exported image set: the image file, an object file only when a path is
 * given, and a bindable error text.
 */
using Vision.Wpf.Controls;

namespace AITrainings;

public class ImageSetUploadInfo(string imageFilePath, string objectFilePath = null) : PropertyChangedModel
{
    private string m_error = null;

    public UploadEntry ImageFile { get; } = new UploadEntry(imageFilePath);
    public UploadEntry ObjectFile { get; } = objectFilePath != null ? new UploadEntry(objectFilePath) : null;

    public string Error
    {
        get => m_error;
        set => SetProperty(ref m_error, value);
    }
}
