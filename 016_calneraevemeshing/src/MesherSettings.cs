using System;
using SharpDX;

namespace calnera.eve.meshing
{
    /// <summary>
    /// What the mesher polygonizes and how: the model, how many samples it is read with per axis
    /// across its bounds, and the vertex placement and simplification options.
    /// </summary>
    public class MesherSettings
    {
        public MesherSettings(IImplicitModel model, Int3 samplingResolution)
        {
            Model = model ?? throw new ArgumentNullException(nameof(model));
            if (samplingResolution.X < 2 || samplingResolution.Y < 2 || samplingResolution.Z < 2)
                throw new ArgumentException("At least two samples per axis are needed.", nameof(samplingResolution));
            SamplingResolution = samplingResolution;

            // One voxel is the model's extent divided by the samples along that axis.
            Vector3 extent = model.Bounds.Maximum - model.Bounds.Minimum;
            VoxelSize = new Vector3(extent.X / samplingResolution.X, extent.Y / samplingResolution.Y, extent.Z / samplingResolution.Z);
        }

        public IImplicitModel Model { get; }
        public Int3 SamplingResolution { get; }
        public Vector3 VoxelSize { get; }

        /// <summary>Place each vertex at its cell's QEF minimizer rather than at the mass point of the crossings.</summary>
        public bool OptimizeVertices { get; set; }

        /// <summary>Use the native (ISPC) cell pass of dual contouring.</summary>
        public bool UseISPC { get; set; }

        public int MaxDegreeOfParallelism { get; set; } = Environment.ProcessorCount;

        /// <summary>Merge the cells of an octree node into one vertex where their QEF error stays within ErrorTolerance.</summary>
        public bool Adaptive { get; set; }

        /// <summary>Largest QEF error (in squared world units) a merged vertex may have.</summary>
        public float ErrorTolerance { get; set; }

        /// <summary>Simplifies the mesh up to the given QEF error.</summary>
        public void SetErrorThreshold(float threshold)
        {
            ErrorTolerance = threshold;
            Adaptive = true;
        }
    }
}
