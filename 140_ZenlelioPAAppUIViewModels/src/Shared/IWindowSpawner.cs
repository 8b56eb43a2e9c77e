/*
 * Declares opening the settings window and a PDF confirmation. WindowSpawner returns null from the
 * latter when it fails or when the window closes without a choice.
 */
using System;
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Features.Settings;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface IWindowSpawner
    {
        Task<SettingsWindowViewModel> OpenSettingsAsync(bool await);

        Task<bool?> OpenPdfConfirmAsync(string pdfHeaderLine, Uri pdfLocation, bool displayButtons);
    }
}
