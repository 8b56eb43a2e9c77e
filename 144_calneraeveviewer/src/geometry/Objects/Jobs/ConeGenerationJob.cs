/*
 * Builds cone surface geometry for a list of trace objects as a background job, one trace at a
 * time. The constructor captures the document, the object provider, the loading properties and a
 * style rule context. A run reads each trace and its layout through one object store command
 * session and checks it against the trace memory budget. Traces that pass are styled, meshed and
 * handed to TraceFinished subscribers. Free disposes the rule context.
 */
using calnera.browser;
using calnera.browser.jobs;
using calnera.eve;
using calnera.eveviewer.geometry.objects;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.styles;
using calnera.objectstore.styles.trace;
using Microsoft.Extensions.Logging;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace calnera.eveviewer.geometry.Objects.Jobs
{
    internal class ConeGenerationJob : Job
    {

        private Document m_document;
        private ObjectLoadingProperties m_props;

        private ObjectProvider m_objectProvider;
        private RuleContext m_ruleContext;
        /// <summary>
        /// belongsTo compares this key by reference, not by value.
        /// </summary>
        private object m_family;
        private readonly List<TraceRepresentation> m_conesToGenerate;
        public bool AllTracesLoaded => allTracesLoaded;
        /// <summary>
        /// Reset to true at the start of each run and cleared by any trace the memory check
        /// refuses. AllTracesLoaded therefore tells whether every trace that passed the object and
        /// layout checks was built.
        /// </summary>
        private bool allTracesLoaded = true;
        public event EventHandler TraceFinished;
        private ILogger Logger => Microsoft.Extensions.Logging.LogManager.GetLogger(GetType());
        public ConeGenerationJob(Document document, ObjectProvider objectProvider, object family, List<TraceRepresentation> conesToGenerate, ObjectLoadingProperties props)
        {
            m_document = document;
            m_objectProvider = objectProvider;
            m_props = props;
            // This is null when the provider or its styles are null; InternalRun then returns
            // Failed instead of styling anything.
            m_ruleContext = m_objectProvider?.Styles?.CreateContext();
            m_family = family;
            m_conesToGenerate = conesToGenerate;

            Rule = new SingletonObjectsJobRule(document);
            Name = $"Generating Trace Surfaces";
        }

        public override bool belongsTo(object family)
        {
            return m_family == family;
        }
        public override void Free()
        {
            m_ruleContext?.Dispose();

            base.Free();
        }

        /// <summary>
        /// Any exception from InternalRun is logged and turned into a Failed result.
        /// </summary>
        public override JobResult run(IProgressMonitor monitor)
        {
            try
            {
                return InternalRun(monitor);
            }
            catch (Exception e)
            {
                Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Logger, "error while generating trace surfaces", e);
                return JobResult.Failed;
            }
        }

        private JobResult InternalRun(IProgressMonitor monitor)
        {
            allTracesLoaded = true;
            AcquireDocumentLock(m_document, true);
            monitor.BeginTask(m_conesToGenerate.Count);
            // Building is refused when the provider no longer refers to the document captured at
            // construction, or when no rule context exists.
            if (!ReferenceEquals(m_document, m_objectProvider.Document) || m_ruleContext == null)
                return JobResult.Failed;

            // This places the ROI corner at the origin and then adds 0.5 on each axis. For
            // example, an ROI at (10, 20, 5) gives (-9.5, -19.5, -4.5).
            Vector3 toOrigin = new Vector3(m_props.ROI.X, m_props.ROI.Y, (float)m_props.ROI.Z) * -1;
            toOrigin += new Vector3(0.5f);

            using (IObjectStoreCommands commands = m_objectProvider.GetObjectStoreFactory().CreateCommands())
            {
                foreach (var rep in m_conesToGenerate)
                {
                    if (monitor.IsCanceled)
                        return JobResult.Cancel;

                    var trace = commands.GetObject(rep.ObjectId) as TraceObject;
                    if (trace == null)
                        continue;

                    trace.Bounds = Utilities.ApplyROI(trace.Bounds, m_props.ROI);
                    trace.Layout = commands.GetTraceLayout(trace.Id);

                    if (trace.Layout == null)
                        continue;

                    // Traces over the memory budget only clear the flag. Progress advances just
                    // for traces whose surfaces were built.
                    bool shouldLoad = TraceLoadingHelper.CanLoadTrace(m_props.TraceMemoryConsumer, trace.Layout.Trace);
                    if (!shouldLoad)
                        allTracesLoaded = false;

                    if (shouldLoad)
                    {
                        var style = m_ruleContext.GetStyle(trace, monitor.Token);
                        var colorSelector = TracePartColorSelector.GetColorSelector(trace.Layout.Trace, trace.Id, style);

                        var surfaces = TraceGeometryBuilder.BuildConeGeometry(toOrigin, m_props.VoxelScaling, trace.Layout.Trace, colorSelector);
                        // Subscribers receive each trace's surfaces as soon as they are built,
                        // before the next trace is read.
                        TraceFinished?.Invoke(this, new TraceFinishedArgs(rep, surfaces));

                        monitor.Worked();
                    }
                }
                return JobResult.OK;

            }

        }
    }

    /// <summary>
    /// Carries one finished trace and its built surfaces to TraceFinished handlers.
    /// </summary>
    internal class TraceFinishedArgs : EventArgs
    {
        public TraceRepresentation rep;
        public List<TraceGeometryInstance> surfaces;

        public TraceFinishedArgs(TraceRepresentation rep, List<TraceGeometryInstance> surfaces)
        {
            this.rep = rep;
            this.surfaces = surfaces;
        }

        /// <summary>
        /// Lazily projects each built surface to its underlying geometry instance.
        /// </summary>
        public IEnumerable<GeometryInstance> GetSurfaces()
        {
            return surfaces.Select(s => s.GeoInstance);
        }

    }
}
