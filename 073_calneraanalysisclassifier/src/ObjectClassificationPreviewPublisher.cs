/*
 * Publishes classified objects into a preview. Before passing each object to
 * PreviewResultObjectPublisher, it loads any geometry, mesh or layout the object lacks, using a
 * store commands handle opened in the constructor. Initialize does nothing, and Finish releases
 * the handle.
 */
using calnera.analysis.core;
using calnera.analysis.preview;
using calnera.machinelearning.core;

using calnera.machinelearning.core.oc;
using calnera.objectstore;
using calnera.objectstore.geometry;
using System.Linq;
using System.Threading;

namespace calnera.analysis.classifier {
    class ObjectClassificationPreviewPublisher : IObjectClassificationPublisher {
        PreviewResultObjectPublisher m_publisher;
        IObjectStoreCommands m_commands = null;

        /// <summary>
        /// ctor
        /// </summary>
        public ObjectClassificationPreviewPublisher(IAnalysisMeshing meshing, ObjectStorage sourceStorage, Extent targetExtent, PreviewResult result, string outputTag, string layerId, bool meshObjects) {
            m_publisher = new PreviewResultObjectPublisher(meshing, sourceStorage, targetExtent, result, outputTag,  layerId, meshObjects,/*createCenterObject*/ true);
            // The handle is held from construction until Finish, so callers must call Finish
            // (GetPreview does so in a finally block). Publish must not run after Finish.
            m_commands = sourceStorage.Factory.CreateCommands();
        }

        public void Initialize() {
        }

        public void Publish(StorageObject storageObject, double featureValue, CancellationToken cancellation) {
            // attach the missing geometries to the storage objects
            switch (storageObject) {
                // Line, marker and multi-marker objects get their geometry list, and only when it
                // is missing, so loaded data is not fetched again.
                case Line3DObject _:
                case MarkerObject _:
                case MultiMarkerObject _: {
                        if (storageObject.Geometries == null)
                            storageObject.Geometries = m_commands.GetGeometry(storageObject.Id).ToArray();
                        break;
                    }
                case SegmentObject _: {
                        if (storageObject.Geometries == null)
                            storageObject.Geometries = m_commands.GetGeometry(storageObject.Id).ToArray();
                        break;
                    }
                // Surfaces need a mesh rather than geometries, and tracks and traces need a
                // layout. Any other object type is passed on unchanged.
                case SurfaceObject surface: {
                        if (surface.Mesh == null)
                            surface.Mesh = m_commands.GetSurfaceMesh(storageObject.Id);
                        break;
                    }
                case TrackObject track: {
                        if (track.Layout == null)
                            track.Layout = m_commands.GetTrackLayout(storageObject.Id);
                        break;
                    }
                case TraceObject trace: {
                        if (trace.Layout == null)
                            trace.Layout = m_commands.GetTraceLayout(storageObject.Id);
                        break;
                    }
            }
            
            m_publisher.PublishObject(storageObject, false, cancellation);
        }

        /// <summary>
        /// The field is set to null, so a second Finish does nothing.
        /// </summary>
        public void Finish() {
            if ( m_commands != null) {
                m_commands.Dispose();
                m_commands = null;
            }
        }
    }
}
