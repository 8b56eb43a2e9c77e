/*
 * Opens a confirmation window for a legal permission. The permission kind picks a header line and
 * a PDF embedded in this assembly. The stream path loader turns the PDF stream into a URI, and the
 * window spawner shows it and returns the user's nullable decision. ConfirmAsync chooses the
 * document, and OpenLegalPdfAsync loads and shows it; the class is registered as one shared
 * instance.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using NLog;
using Zenlelio.PA.App.UI.ViewModels.Shared;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;
using Zenlelio.PA.Shared.Resources;
using Zenlelio.PA.Toolkit.Common.Utility;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Legal;

[RegisterAs(InjectionType.Singleton, typeof(ILegalConfirmWindowService))]
public class LegalConfirmWindowService : ILegalConfirmWindowService
{
    private static readonly ILogger Log = LogManager.GetLogger(nameof(LegalConfirmWindowService));

    private readonly IStreamPathLoader _streamPathLoader;
    private readonly IWindowSpawner _windowSpawner;

    public LegalConfirmWindowService(IStreamPathLoader streamPathLoader, IWindowSpawner windowSpawner)
    {
        _streamPathLoader = streamPathLoader ?? throw new ArgumentNullException(nameof(streamPathLoader));
        _windowSpawner = windowSpawner ?? throw new ArgumentNullException(nameof(windowSpawner));
    }

    public async Task<bool?> ConfirmAsync(LegalPermissionKind kind, bool displayButtons = true)
    {
        Log.Trace("Requesting decision for {Kind}", kind);

        // Each known kind maps to one header and one file; any other value, including an undefined
        // enum number, throws before anything is loaded.
        switch (kind)
        {
            case LegalPermissionKind.ServiceConnection:
                return await OpenLegalPdfAsync("General conditions Predictive Service", "LegalConnection.pdf", displayButtons);
            case LegalPermissionKind.NeuralNetwork:
                return await OpenLegalPdfAsync("Overview image upload terms and conditions", "NeuralNetwork.pdf", displayButtons);
            default:
                throw new ArgumentOutOfRangeException(nameof(kind), kind, null);
        }
    }

    private async Task<bool?> OpenLegalPdfAsync(string pdfHeaderLine, string legalFileName, bool displayButtons)
    {
        Log.Trace("Opening PDF {Name}", legalFileName);

        // The resource prefix is built from nameof parts and spells out the namespace, and the
        // file name is looked up under that prefix.
        ManifestFileLoader loader = new(typeof(PdfConfirmWindowViewModel).Assembly, $"{nameof(Zenlelio)}.{nameof(PA)}.{nameof(App)}.{nameof(UI)}.{nameof(ViewModels)}.{nameof(Features)}.{nameof(Legal)}");
        using Stream stream = loader.GetStream(legalFileName);
        string extension = Path.GetExtension(legalFileName);
        Uri uri = await _streamPathLoader.GetPathAsync(stream, extension);
        return await _windowSpawner.OpenPdfConfirmAsync(pdfHeaderLine, uri, displayButtons);
    }
}
