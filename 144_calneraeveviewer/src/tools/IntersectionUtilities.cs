/*
 * Converts a screen position into a world-space ray direction and intersects a ray with a plane
 * whose normal is the view direction. Conversion goes through the objectstore double-precision
 * point, vector, plane and line types, and results return as SharpDX float vectors.
 */
using System.Drawing;
using calnera.eve;
using calnera.eve.support;
using calnera.objectstore.math;
using Point = calnera.objectstore.math.Point3D;
using Vector = calnera.objectstore.math.Vector3D;
using Vector3 = SharpDX.Vector3;

namespace calnera.eveviewer.tools;

internal static class IntersectionUtilities
{
    /// <summary>
    /// Direction
    /// </summary>
    public static Vector3 CalculateDirectionWorld(System.Drawing.Point screenPoint, EveViewerModel viewModel)
    {
        Vector3 dImagePlane = viewModel.RenderCamera.CalculateImageplaneIntersection(screenPoint, viewModel.InternalModel.RenderSettings);
        dImagePlane.Normalize();

        // The mono-eye view matrix is transposed and then inverted, so the normalized image-plane
        // direction is carried into world space. It is normalized again afterwards because the
        // transform can change its length.
        var vInv = viewModel.RenderCamera.getViewMatrix(EyeMode.Mono);
        vInv.Transpose();
        vInv.Invert();

        var directionWorld = MatrixEx.TransformVector(vInv, dImagePlane);

        directionWorld.Normalize();

        return directionWorld;
    }

    /// <summary>
    /// The starting point of the ray in world space
    /// </summary>
    public static Vector3 CalculateIntersectionWithImagePlane(Vector3 planeOrigin, Vector3 cameraPos, Vector3 viewDirection, Vector3 rayDirection)
    {
        // The plane passes through planeOrigin with viewDirection as its normal, and the ray
        // starts at the camera position. The double-precision intersection is cast back to floats.
        Point rayPoint = new Point(cameraPos.X, cameraPos.Y, cameraPos.Z);
        Vector planeNormal = new Vector(viewDirection.X, viewDirection.Y, viewDirection.Z);

        Plane3D plane = new calnera.objectstore.math.Plane3D(new Point(planeOrigin.X, planeOrigin.Y, planeOrigin.Z), planeNormal);
        Line3D l = new Line3D(rayPoint, new Vector(rayDirection.X, rayDirection.Y, rayDirection.Z));

        Point isec = calnera.objectstore.math.Plane3D.Intersection(plane, l);

        return new SharpDX.Vector3((float)isec.X, (float)isec.Y, (float)isec.Z);
    }
}
