/*
 * Runs trace mesh generation for a batch of requests, reporting results and failed request batches
 * through two events.
 */
using System;
using System.Collections.Generic;

namespace calnera.objectstore.meshing.Service
{
  public interface ITraceMesher
  {
    event EventHandler<TraceMeshResult>? TraceMeshEvent;
    event EventHandler<System.Collections.Generic.IEnumerable<TraceMeshRequest>?>? TraceMeshFailedEvent;

    void RunTraceMeshGeneration(IEnumerable<TraceMeshRequest> requests);
  }
}
