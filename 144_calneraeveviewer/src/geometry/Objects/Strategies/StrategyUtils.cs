using calnera.eveviewer.preferences;
using Microsoft.Extensions.Logging;

namespace calnera.eveviewer.geometry.Objects.Strategies;

internal class StrategyUtils
{
    private static readonly ILogger Log = LogManager.GetLogger<StrategyUtils>();

    /// <summary>
    /// Sorts by voxel count descending and then by id, so distinct objects with equal counts are
    /// not merged as duplicates by SortedSet.
    /// </summary>
    internal static int VoxelCountComparer(ObjectDisplayConfiguration a, ObjectDisplayConfiguration b)
    {
        var result = b.VoxelCount.CompareTo(a.VoxelCount); // Descending order

        // Fixes an issue with the sorting set, see https://stackoverflow.com/questions/4081640/fixing-sortedset-so-that-it-stores-duplicate-items/4081714#4081714
        if (result == 0)
        {
            result = a.Id.CompareTo(b.Id);
        }

        return result;
    }

    internal static void UpdateFaceBudget(ref long faceLimit, ref long facesUsedExternally)
    {
        var availableRam = ObjectsMemoryLimits.GetMemoryLimitForMeshes();

        // Bytes budgeted for each face; for example 840 MB of mesh memory gives 10 million faces
        // before the preference factor.
        const int bytesPerFaceApproximate = 84;

        // Assume a triangle surface: 64 Bytes per vertex without indices, 20 bytes per index.
        // Assuming approximateFacesCount is ~2*Number of Voxels on surfaces. Additionally assuming small ratio (~0.05) of Triangle:Voxel.
        // Assuming uniformly(cubic) distributed objects
        // Assuming similar Triangle placement of indices together (otherwise could easily be triple as much due to worst case cache unfriendly order)
        // Dependent on Communication layer and graphics card, could in theory be squashed down with 16-bit indices. Not Implemented.
        // Dependent on GPUresource linking, could in theory be reduced with custom VertexBufferObjects, but is currently not implemented

        faceLimit = availableRam / bytesPerFaceApproximate; //This is the "Number of Bytes for Meshes, divided by number of bytes for a typical face"
        faceLimit = (long)(faceLimit * EvePreferences.MeshMemoryLimitFactor);
        // Faces held externally are subtracted after scaling, and a negative result is clamped to
        // zero.
        faceLimit -= facesUsedExternally; // Deferred execution might change facesUsedExternally during update

        if (faceLimit < 0)
        {
            faceLimit = 0;
        }
        
        Log.LogDebug($"New FaceLimit: {faceLimit} (set via MeshMemoryLimit: {EvePreferences.MeshMemoryLimitFactor}, externally used Faces: {facesUsedExternally}," 
            + $" available memory: {availableRam})");
    }
}
