/*
 * Passes mesh requests to an IMeshService, through either its async call or its token-taking call,
 * and attaches a TraceMesher only when a viewer model exists and the UseOriginalTraceMeshes
 * preference is on. Otherwise it passes null.
 */
using calnera.objectstore.meshing.Service;
using System.Collections.Generic;
using System.Threading;
using calnera.objectstore.meshing.preferences;

namespace calnera.eveviewer.geometry.Meshing
{

    class MeshRequestHandler
    {
        public MeshRequestHandler(IMeshService meshService, EveViewerModel eveViewerModel)
        {
            this.meshService = meshService;
            this.eveViewerModel = eveViewerModel;
        }

        private readonly IMeshService meshService;
        private readonly EveViewerModel eveViewerModel;

        public void RequestAsync(IEnumerable<MeshRequest> requests)
        {
            meshService.RequestAsync(requests, GetTraceMesherIfConfigured());
        }

        public void Request(IEnumerable<MeshRequest> requests, CancellationToken token)
        {
            meshService.Request(requests, token, GetTraceMesherIfConfigured(), false);
        }


        /// <summary>
        /// The preference is read on each request and a new TraceMesher is built each time, so a
        /// changed preference affects the next request.
        /// </summary>
        private TraceMesher GetTraceMesherIfConfigured()
        {
            if (eveViewerModel == null) return null;

            if (!MeshingPreferences.UseOriginalTraceMeshes) return null;

            return new TraceMesher(eveViewerModel);
        }
    }
}
