/*
 * Contract for object display strategies. A strategy computes a desired state from the storage,
 * the current time point and the changed ids. It then decides for each mesh entry whether to
 * upload it, returning a flag paired with an array of ids.
 */
using System.Collections.Generic;
using System.Threading;
using calnera.eveviewer.geometry.Objects.Storage;
using calnera.objectstore.meshing.Service;

namespace calnera.eveviewer.geometry.Objects.Strategies
{
	internal interface IObjectDisplayStrategy
	{
		void CalculateDesiredState(IObjectStorage currentState, int currentTimepoint, IEnumerable<long> changedIds, CancellationToken cancellationToken = default);
		(bool, long[]) ShouldUpload(MeshEntry entry, IObjectStorage currentStorage);
		void SetMeshService(IMeshService service);
		LoadingStatus GetLoadingStatus();
		void SetFaceReduction(long usedFaces, IObjectStorage currentStorage);
	}
}
