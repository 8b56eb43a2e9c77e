/*
 * Creates a segment spot whose geometry approximates a sphere as a stack of region masks, one per
 * z plane. The constructor builds these masks from the image's pixel size and depth.
 * CreateSphereGeometry walks outward from the centre plane in both z directions. It uses
 * SphereBuilder for each plane's ellipse bounds and drops planes outside 0..maxZ.
 */
using System;
using System.Collections.Generic;

using calnera.ImageAbstraction;

using calnera.objectstore;
using calnera.objectstore.geometry;
using calnera.objectstore.regionmask;

using calnera.objectstoreui.tools;

namespace calnera.objecttrackeditor.commands
{
    class CreateSphereSpotCommand : CreateSpotCommand
    {
        public CreateSphereSpotCommand(ObjectStoreCommandContext context, ObjectInfo objectInfo, Point3D center, int frame, int radius)
            : base(context, objectInfo)
        {
            IImage5D image5d = context.GetImage();
            // maxZ is the last valid plane index, SizeZ - 1.
            Geometries = CreateSphereGeometry(center, radius, image5d.PixelSize, image5d.Bounds.SizeZ - 1);
            Frame = frame;
        }

        protected override StorageObject CreateObject()
        {
            return new SegmentObject();
        }

        protected List<Geometry> CreateSphereGeometry(Point3D center, int radius, PixelSize pixelSize, int maxZ)
        {
            List<Geometry> planes = new List<Geometry>();

            var clipBounds = System.Drawing.Rectangle.FromLTRB(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius);
            calnera.browser.RectUtil.Normalize(ref clipBounds);

            // A zero-width or zero-height clip rectangle yields an empty list. This list is not
            // null, so it replaces the new object's geometries.
            if (clipBounds.Width == 0 || clipBounds.Height == 0)
            {
                return planes;
            }

            var ellipse = new SphereBuilder(clipBounds, center.Z, pixelSize);
            int maxZSphere = ellipse.RadiusZ;
            for (int dZ = 0; dZ <= maxZSphere; ++dZ)
            {
                int z1 = center.Z - dZ;
                int z2 = center.Z + dZ;
                // Both planes lie out of range only when both lie beyond the stack, and larger dZ
                // cannot bring them back. For example, with centre z=1, maxZ=3 and RadiusZ=5: dZ=1
                // gives z=0 and z=2, dZ=2 gives only z=3, and dZ=3 stops the loop.
                if (z1 < 0 && z2 > maxZ)
                {
                    break;
                }

                // The mask is built from the bounds at z1 and reused for the mirrored plane z2.
                RegionMask planeRegionMask = EllipseRegionMaskBuilder.GetRegionMask(ellipse.GetPlaneBounds(z1), 0);
                if (dZ == 0)
                {
                    // At dZ=0, z1 and z2 are both the centre, so that plane is added only once.
                    RegionMaskGeometry geometry = new RegionMaskGeometry(planeRegionMask, center.Z);
                    planes.Add(geometry);
                }
                else
                {
                    if(z1 >= 0)
                    {
                        RegionMaskGeometry geometry = new RegionMaskGeometry(planeRegionMask, z1);
                        planes.Add(geometry);
                    }

                    if(z2 <= maxZ)
                    {
                        RegionMaskGeometry geometry = new RegionMaskGeometry(planeRegionMask, z2);
                        planes.Add(geometry);
                    }
                }
            }

            return planes;
        }
    }
}
