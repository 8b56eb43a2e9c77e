/*
 * Keeps one mesh service per document and analysis flag, stored as a document part so later
 * requests reuse it. The factory's lock makes the look-up and the insertion of a new part one
 * step. While the startup service runs, it listens for documents being opened and eagerly creates
 * the non-analysis service for each one.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;

using calnera.browser;
using calnera.browser.runtime;
using calnera.eve;
using calnera.eve.Rendering;
using calnera.eve.Rendering.Geometry;
using calnera.ImageAbstraction;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using SharpDX;

using Color3 = SharpDX.Color3;

namespace calnera.objectstore.meshing;

internal static class MeshServiceFactory
{
    private static readonly object syncRoot = new();

    internal static Service.IMeshService Create(Document document, bool useAnalysis)
    {
        // Without the lock, two callers could both find no part and each add one to the same
        // document.
        lock (syncRoot)
        {
            var part = document.GetDocumentParts()
                .OfType<Service.MeshServiceDocumentPart>()
                .FirstOrDefault(part => part.UseAnalysis == useAnalysis);
            if (part is not null)
            {
                Service.MeshService.Log.Debug("Providing existing MeshService for "
                    + Service.MeshService.LogName(document, useAnalysis) + ".");
                return part.Service;
            }
            part = new Service.MeshServiceDocumentPart(document, useAnalysis);
            document.AddDocumentPart(part);
            Service.MeshService.Log.Debug("Created new MeshService for "
                + Service.MeshService.LogName(document, useAnalysis) + ".");
            return part.Service;
        }
    }
}

public class MeshServicePlugin : IServiceProviderPlugin
{
    /// <summary>
    /// Subscribes in StartAsync and unsubscribes in StopAsync. Both do their work synchronously and
    /// return completed tasks.
    /// </summary>
    private class MeshStartupService(IDocumentHandler documentHandler) : IStartupService
    {
        public Task StartAsync(IProgressMonitor monitor)
        {
            documentHandler.DocumentOpened += DocumentHandlerOnDocumentOpened;
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            documentHandler.DocumentOpened -= DocumentHandlerOnDocumentOpened;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A static handler gives equal delegates on both subscription calls, so the -= in StopAsync
    /// removes the handler added in StartAsync.
    /// </summary>
    private static void DocumentHandlerOnDocumentOpened(object sender, DocumentEventArgs e)
    {
        MeshServiceFactory.Create(e.Document, useAnalysis: false);
    }

    void IServiceProviderPlugin.ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services)
    {
        // Registered as a singleton, so one instance handles both start and stop.
        services.AddSingleton<IStartupService, MeshStartupService>();
    }
}
