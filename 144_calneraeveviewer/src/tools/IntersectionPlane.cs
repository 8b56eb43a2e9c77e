/*
 * Maps the four corner points of a plane between world space, voxel (stack) index space and
 * centered model space, using the sizes and render settings of the first volume source.
 * WorldToStack and StackToModel read the voxel counts and model-space dimensions from the view
 * model, then run the same per-point conversion on P1 to P4 and return a new plane. The source
 * plane is never modified. Stack coordinates run from 0 up to the voxel count on each axis, while
 * model space is centered on the origin.
 */
using calnera.eve;
using calnera.eve.support;
using Matrix = SharpDX.Matrix;
using Vector3 = SharpDX.Vector3;

namespace calnera.eveviewer.tools;

internal class IntersectionPlane
{
    public Vector3 P1 { get; private set; }
    public Vector3 P2 { get; private set; }
    public Vector3 P3 { get; private set; }
    public Vector3 P4 { get; private set; }

    public IntersectionPlane(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4)
    {
        this.P1 = p1;
        this.P2 = p2;
        this.P3 = p3;
        this.P4 = p4;
    }

    /// <summary>
    /// The model transform is transposed and inverted once and the result is reused for all four
    /// corners. Voxel scaling includes the extra Z scaling factor, so the stack depth reflects the
    /// scaled volume.
    /// </summary>
    internal static IntersectionPlane WorldToStack(IntersectionPlane source, EveViewerModel viewModel)
    {
        int w = viewModel.InternalModel.VolumeSources[0].VolumeProperties.SizeX;
        int h = viewModel.InternalModel.VolumeSources[0].VolumeProperties.SizeY;
        int d = viewModel.InternalModel.VolumeSources[0].VolumeProperties.SizeZ;

        Vector3 dims = viewModel.InternalModel.RenderSettings.GetVolumeDimension();
        Vector3 scale = viewModel.InternalModel.RenderSettings.GetVoxelScaling();
        scale.Z *= viewModel.InternalModel.RenderSettings.ZScaling;

        Matrix mMat = viewModel.RenderCamera.ModelTransform;
        mMat = MatrixGenerator.Transpose(mMat);
        mMat.Invert();

        Vector3 newP1 = PointWorldToStack(source.P1, mMat, w, h, d, dims, scale);
        Vector3 newP2 = PointWorldToStack(source.P2, mMat, w, h, d, dims, scale);
        Vector3 newP3 = PointWorldToStack(source.P3, mMat, w, h, d, dims, scale);
        Vector3 newP4 = PointWorldToStack(source.P4, mMat, w, h, d, dims, scale);

        return new IntersectionPlane(newP1, newP2, newP3, newP4);
    }

    /// <summary>
    /// Example: after the inverse transform and voxel-scale division, pModel.X = 0 with
    /// modelspaceDimensions.X = 2 gives (0 + 1) / 2 = 0.5, and with dataWidth = 200 that is x =
    /// 100, the middle of the stack. Float division means a zero scale or dimension gives infinity
    /// or NaN rather than an exception.
    /// </summary>
    private static Vector3 PointWorldToStack(Vector3 pWorld, Matrix modelMatrixInvTrans, int dataWidth, int dataHeight, int dataDepth, Vector3 modelspaceDimensions, Vector3 voxelScale)
    {
        Vector3 pModel = MatrixEx.TransformPoint(modelMatrixInvTrans, pWorld);

        pModel.X /= voxelScale.X;
        pModel.Y /= voxelScale.Y;
        pModel.Z /= voxelScale.Z;

        float modelPosXNormalized = (pModel.X + modelspaceDimensions.X * 0.5f) / modelspaceDimensions.X;
        float modelPosYNormalized = (pModel.Y + modelspaceDimensions.Y * 0.5f) / modelspaceDimensions.Y;
        float modelPosZNormalized = (pModel.Z + modelspaceDimensions.Z * 0.5f) / modelspaceDimensions.Z;

        float x = modelPosXNormalized * dataWidth;
        float y = modelPosYNormalized * dataHeight;
        float z = modelPosZNormalized * dataDepth;
        
        return new Vector3((float)x, (float)y, (float)z);
    }

    internal static IntersectionPlane StackToModel(IntersectionPlane source, EveViewerModel viewModel)
    {
        Vector3 dims = viewModel.InternalModel.RenderSettings.GetVolumeDimension();

        int w = viewModel.InternalModel.VolumeSources[0].VolumeProperties.SizeX;
        int h = viewModel.InternalModel.VolumeSources[0].VolumeProperties.SizeY;
        int d = viewModel.InternalModel.VolumeSources[0].VolumeProperties.SizeZ;

        Vector3 newP1 = PointStackToModel(source.P1, w, h, d, dims);
        Vector3 newP2 = PointStackToModel(source.P2, w, h, d, dims);
        Vector3 newP3 = PointStackToModel(source.P3, w, h, d, dims);
        Vector3 newP4 = PointStackToModel(source.P4, w, h, d, dims);

        return new IntersectionPlane(newP1, newP2, newP3, newP4);
    }

    /// <summary>
    /// Does the reverse of the normalize-and-scale part of PointWorldToStack, without voxel scaling
    /// or any matrix. Example: pStack.X = 50, dataWidth = 200 and modelspaceDimensions.X = 2 give
    /// 0.25, then 0.5, then 0.5 - 1 = -0.5.
    /// </summary>
    internal static Vector3 PointStackToModel(Vector3 pStack, int dataWidth, int dataHeight, int dataDepth, Vector3 modelspaceDimensions)
    {
        float x = pStack.X / (float)dataWidth;
        float y = pStack.Y / (float)dataHeight;
        float z = pStack.Z / (float)dataDepth;

        float xScaled = x * modelspaceDimensions.X;
        float yScaled = y * modelspaceDimensions.Y;
        float zScaled = z * modelspaceDimensions.Z;

        float posX = xScaled - modelspaceDimensions.X * 0.5f;
        float posY = yScaled - modelspaceDimensions.Y * 0.5f;
        float posZ = zScaled - modelspaceDimensions.Z * 0.5f;
        return new Vector3((float)posX, (float)posY, (float)posZ);
    }
}
