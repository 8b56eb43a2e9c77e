using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.browser
{
    /// <summary>
    /// Exports what a viewer context shows; listed under its label in the export menu.
    /// </summary>
    public abstract class Exporter : IDisposable
    {
        public string Label { get; set; }

        /// <summary>The group the exporter is listed under; null for none.</summary>
        public string Category { get; set; }

        public string Description { get; set; }

        /// <summary>Runs the export for the viewer context (null when no viewer is active).</summary>
        public abstract void run(ViewerContext viewerContext);

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return Label ?? GetType().Name;
        }
    }

    /// <summary>
    /// A plug-in's extension object that contributes exporters.
    /// </summary>
    public interface IExporterProvider
    {
        void registerExporter(ExporterRegistry registry);
    }

    /// <summary>The exporters the plug-ins contribute, in registration order.</summary>
    public class ExporterRegistry
    {
        private readonly List<Exporter> m_exporters = new List<Exporter>();

        public void registerExporter(Exporter exporter)
        {
            m_exporters.Add(exporter);
        }

        public IList<Exporter> getExporters()
        {
            return m_exporters.ToList();
        }
    }
}
