/*
 * Derives rotation angles in degrees from a direction vector, and locates a cutting plane in a
 * sampled volume as a fraction from 0 to 1. Both rotation methods start the same way: a polar
 * angle from the z component and an azimuth from atan2, each folded into ±90°. The
 * projection-viewer variant then corrects the signs by octant and trims every angle with trimArc.
 * getNormalizedDistanceRatio first scales dimensions, plane point and plane normal by the pixel
 * sizes, so it works in physical units.
 */
using System;
using calnera.objectstore.math;

namespace calnera.data.transformation.geometry
{
    public class VectorUtils
    {
        /// <summary>
        /// A zero-length vector is treated as (0,0,1). rx is the angle from +z, and rz is the angle
        /// from +y toward +x, because vX is passed first to Math.Atan2. Folding rz by 180° flips
        /// the sign of rx. Example: (0,1,1) gives (45, 0, 0), while (0,-1,1) gives rx=45 and
        /// rz=180, which fold to (-45, 0, 0).
        /// </summary>
        public static TripletDouble getRotations(double vX, double vY, double vZ)
        {
            double length = Math.Sqrt(vX * vX + vY * vY + vZ * vZ);
            if (length <= 0)
            {
                vX = 0;
                vY = 0;
                vZ = 1;
                length = 1;
            }

            double rx = 180.0 * (Math.Acos(vZ / length)) / 3.141592653589793;
            double rz = 180.0 * (Math.Atan2(vX, vY)) / 3.141592653589793;

            if (rx < -90.0)
                rx += 180;
            else if (rx > 90.0)
                rx -= 180;

            if (rz < -90.0)
            {
                rx = -rx;
                rz += 180;
            }
            else if (rz > 90.0)
            {
                rx = -rx;
                rz -= 180;
            }

            return new TripletDouble(rx, 0, rz);
        }

        /// <summary>
        /// After the same folding as getRotations, the angles are corrected by the signs of vX, vY
        /// and vZ, and rotY is only ever 0 or 180. Example: (1,-1,1) gives rotX≈54.74 and rotZ=135,
        /// which fold to -54.74 and -45. The vX&gt;0, vY&lt;0 branch then flips rotX back and sets
        /// rotY=180, returning (54.74, 180, -45).
        /// </summary>
        public static TripletDouble getRotationsFromProjectionViewer(double vX, double vY, double vZ)
        {
            double length = Math.Sqrt(vX * vX + vY * vY + vZ * vZ);
            if (length <= 0)
            {
                vX = 0;
                vY = 0;
                vZ = 1;
                length = 1;
            }

            double rotX = 180.0 * (Math.Acos(vZ / length)) / 3.141592653589793;
            double rotY = 0.0;
            double rotZ = 180.0 * (Math.Atan2(vX, vY)) / 3.141592653589793;

            if (rotX < -90.0)
                rotX += 180;
            else if (rotX > 90.0)
                rotX -= 180;

            if (rotZ < -90.0)
            {
                rotX = -rotX;
                rotZ += 180;
            }
            else if (rotZ > 90.0)
            {
                rotX = -rotX;
                rotZ -= 180;
            }

            // When vX and vY are both 0 no branch changes anything, so the zero-length fallback
            // (0,0,1) returns (0, 0, 0).
            if (vX < 0)
            {
                if (vY < 0)
                {
                    // These are separate ifs. For vZ > 0, rotX flips and rotY becomes 180; for vZ
                    // < 0, rotX flips and rotZ drops by 180; for vZ = 0, only rotZ drops.
                    if (vZ != 0)
                        rotX *= -1;
                    if (vZ > 0)
                        rotY = 180;
                    if (vZ <= 0)
                        rotZ = rotZ - 180;
                }
                else if (vY > 0)
                {
                    if (vZ == 0)
                    {
                        rotY = 180;
                        rotZ = 180 - rotZ;
                    }
                    else if (vZ > 0)
                        rotX = rotX - 180;
                }
                else
                {
                    if (vZ == 0) 
                        rotX *= -1;
                    else if (vZ > 0)
                        rotX = rotX - 180;
                }
            }
            else if (vX > 0)
            {
                if (vY < 0)
                {
                    rotX *= -1;
                    if (vZ < 0)
                        rotZ = rotZ - 180;
                    else
                        rotY = 180;
                }
                else
                {
                    if (vZ == 0)
                        rotX *= -1;
                    else if (vZ > 0)
                        rotX = rotX - 180;
                }
            }
            else
            {
                if (vY < 0)
                {
                    rotX *= -1;
                    if (vZ < 0) 
                        rotZ = 180;
                    else
                        rotY = 180;
                }
                else if (vY > 0)
                {
                    if (vZ == 0)
                        rotX *= -1;
                    else if (vZ > 0)
                        rotX = rotX - 180;
                }
            }
            // Subtracting 180 can take rotX or rotZ as low as -270; trimArc brings such values
            // back by adding 360.
            return new TripletDouble(trimArc(rotX), trimArc(rotY), trimArc(rotZ));
        }

        /// <summary>
        /// Values outside [-180, 180] are changed by one step only: 190 gives -170.
        /// </summary>
        public static double trimArc(double arc)
        {
            // Exactly -180 and 180 pass unchanged, so both ends of the range can be returned.
            if (arc < -180)
                arc = 360 + arc;
            else if (arc > 180)
                arc = arc - 360;
            return arc;
        }

        /// <summary>
        /// Returns 0.5 when the plane passes through the volume centre or has a zero normal. The
        /// result moves toward 0 or 1 as the plane lies farther from the centre along its normal,
        /// and it stays within 0 to 1.
        /// </summary>
        public static double getNormalizedDistanceRatio(double dimX, double dimY, double dimZ, 
            double pixelSizeX, double pixelSizeY, double pixelSizeZ, Plane3D sectionalPlane)
        {
            // Subtracting 1 turns a sample count into the span from first to last index, and the
            // pixel size turns that span into a physical extent; 11 samples of size 0.5 span 5.
            dimX--;
            dimY--;
            dimZ--;
            dimX *= pixelSizeX;
            dimY *= pixelSizeY;
            dimZ *= pixelSizeZ;
            // Points scale with the pixel size but normals scale by its inverse, which keeps the
            // normal perpendicular to the plane under non-uniform scaling.
            sectionalPlane.Point.X *= pixelSizeX;
            sectionalPlane.Point.Y *= pixelSizeY;
            sectionalPlane.Point.Z *= pixelSizeZ;
            sectionalPlane.NormalVector.X /= pixelSizeX;
            sectionalPlane.NormalVector.Y /= pixelSizeY;
            sectionalPlane.NormalVector.Z /= pixelSizeZ;

            if (sectionalPlane.NormalVector.IsZero)
                return 0.5;

            Vector3D tmpNorm = sectionalPlane.NormalVector.UnitVector;

            // A normal along the z axis is forced toward -z, so normals (0,0,1) and (0,0,-1) give
            // the same result.
            if (tmpNorm.X == 0 && tmpNorm.Y == 0)
                tmpNorm.Z = -1;

            // p is the volume centre. Its scalar product with the unit normal, taken over the
            // vector between plane point and centre, is their signed distance along the normal.
            Point3D p = new Point3D(dimX / 2, dimY / 2, dimZ / 2);
            Vector3D v = new Vector3D(sectionalPlane.Point, p);

            double skalarProduct = Vector3D.ScalarProduct(tmpNorm, v);
            // float.Epsilon is the smallest positive float, so only a practically zero distance
            // counts as a plane through the centre.
            if (Math.Abs(skalarProduct) < float.Epsilon)
                return 0.5;

            // Example: 11 samples of size 1 per axis give extents of 10 and a centre at (5,5,5). A
            // z normal becomes (0,0,-1), newLen is 0.5, and nMove is (0,0,-5) with length 5. A
            // plane point 3 from the centre gives an offset of 0.5·3/5 = 0.3, so the result is 0.2
            // for a positive scalar product and 0.8 for a negative one.
            double newLen = 0.5 * (Math.Abs(tmpNorm.X) + Math.Abs(tmpNorm.Y) + Math.Abs(tmpNorm.Z));
            var nMove = new Vector3D(dimX * tmpNorm.X * newLen, dimY * tmpNorm.Y * newLen, dimZ * tmpNorm.Z * newLen);
            double offsetLen = 0.5 * Math.Max(0, Math.Min(1, Math.Abs(skalarProduct) / nMove.Length));

            if (skalarProduct < 0)
                return 0.5 + offsetLen;
            else
                return 0.5 - offsetLen;
        }
    }
}
