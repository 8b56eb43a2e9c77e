/*
 * A value record that ties an object id to its voxel count, its mesh entry info and a loaded flag.
 */
using calnera.objectstore.meshing.Service;

namespace calnera.eveviewer.geometry.Objects.Strategies;

internal record struct ObjectDisplayConfiguration(long Id, long VoxelCount, MeshEntryInfo MeshEntryInfo, bool Loaded)
{
}
