using calnera.eveviewer.core;
using calnera.eveviewer.geometry.Objects.Geometry;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace calnera.eveviewer.geometry.Objects
{
    class PlaneFrameMask
    {
        public int Plane = -1;
        public int Frame = -1;
        public ObjectClippingTransform Transform;
        public byte[] MaskData;
        public Rectangle Region;
    }

    class ObjectClippingTransform
    {
        public double ScaleX;
        public double ScaleY;
        public double TranslateX;
        public double TranslateY;

        /// <summary>
        /// Compares field values exactly; a null on one side only is unequal.
        /// </summary>
        public static bool operator ==(ObjectClippingTransform left,
            ObjectClippingTransform right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
                return false;

            return left.ScaleX == right.ScaleX &&
                left.ScaleY == right.ScaleY &&
                left.TranslateX == right.TranslateX &&
                left.TranslateY == right.TranslateY;
        }

        public static bool operator !=(ObjectClippingTransform left,
            ObjectClippingTransform right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as ObjectClippingTransform);
        }

        public override int GetHashCode()
        {
            return browser.util.HashHelper.CombineHashes(
                ScaleX.GetHashCode(), ScaleY.GetHashCode(),
                TranslateX.GetHashCode(), TranslateY.GetHashCode());
        }

        public Rectangle Transform(ObjectBounds bounds)
        {
            Rectangle rectangleBounds = new Rectangle()
            {
                X = bounds.X1,
                Y = bounds.Y1,
                Width = bounds.X2 - bounds.X1,
                Height = bounds.Y2 - bounds.Y1,
            };
            return Transform(rectangleBounds);
        }

        public Rectangle Transform(Rectangle source)
        {
            // Adding 0.5 before truncation rounds non-negative values to the nearest integer;
            // negative values round toward zero instead.
            return new Rectangle()
            {
                X = (int)(source.X * ScaleX + TranslateX + 0.5),
                Y = (int)(source.Y * ScaleY + TranslateY + 0.5),
                Width = (int)(source.Width * ScaleX + 0.5),
                Height = (int)(source.Height * ScaleY + 0.5),
            };
        }
    }

    class ObjectClippingInfo
    {
        /// <summary>
        /// IDs of objects used for clipping.
        /// Null, if no object clipping is active.
        /// </summary>
        public long[] ObjectIds;
        /// <summary>
        /// if objects reside in temporary storage.
        /// </summary>
        public bool UseTemporaryStorage;
        /// <summary>
        /// If true, the areas of the objects are blocked.
        /// Otherwise, areas outside of objects blocked.
        /// </summary>
        public bool Invert;

        public override bool Equals(object obj)
        {
            var other = obj as ObjectClippingInfo;
            // Two infos are equal when their ID arrays match element by element, in order, and
            // both flags match.
            return other != null &&
                AreIdsEqual(other.ObjectIds) &&
                UseTemporaryStorage == other.UseTemporaryStorage &&
                Invert == other.Invert;
        }

        public override int GetHashCode()
        {
            HashCode hashBuilder = new();
            hashBuilder.Add(UseTemporaryStorage);
            hashBuilder.Add(Invert);
            if (ObjectIds == null)
            {
                hashBuilder.Add(-1);
            }
            else
            {
                // Structural hashing matches AreIdsEqual, so equal ID arrays give equal hashes.
                var hash = ((IStructuralEquatable)ObjectIds).GetHashCode(EqualityComparer<long>.Default);
                hashBuilder.Add(hash);
            }
            return hashBuilder.ToHashCode();
        }

        public static bool operator ==(ObjectClippingInfo left,
            ObjectClippingInfo right)
        {
            if (ReferenceEquals(left, right))
                return true;
            // Only left needs a null check; Equals returns false for a null right.
            if (ReferenceEquals(left, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(ObjectClippingInfo left,
            ObjectClippingInfo right)
        {
            return !(left == right);
        }

        private bool AreIdsEqual(long[] objectIds)
        {
            var thisIds = ObjectIds as IStructuralEquatable;
            if (thisIds == null)
                return objectIds == null;

            return thisIds.Equals(objectIds, EqualityComparer<long>.Default);
        }
    }

    class ObjectClippingMask
    {
        /// <summary>
        /// Image whose dimension determines the size of the mask.
        /// </summary>
        IImage5D m_image;
        /// <summary>
        /// Storage Objects that build the mask.
        /// </summary>
        List<StorageObject> m_objects;
        /// <summary>
        /// The infos about the clipping.
        /// </summary>
        ObjectClippingInfo m_clippingInfo;

        /// <summary>
        /// Copied current plane mask. This allows for repeated application while viewing an image
        /// without having to access the region mask commands again.
        /// </summary>
        PlaneFrameMask m_currentMask;

        public ObjectClippingMask(IObjectStore objectStore, IImage5D image, ObjectClippingInfo clippingInfo)
        {
            m_image = image;
            m_clippingInfo = clippingInfo;
            LoadObjects(objectStore);
        }

        /// <summary>
        /// Inverted clipping or no objects means any pixel may remain visible, so the whole image
        /// is returned.
        /// </summary>
        public ClippingRegion GetRoi(int padding = 0)
        {
            if (m_clippingInfo == null ||
                m_objects.Count == 0 ||
                m_clippingInfo.Invert)
            {
                return new ClippingRegion(m_image);
            }

            // Starting from the first object's bounds means the loop only widens; bounds are
            // inclusive, hence the +1 in the sizes.
            var objectsBounds = m_objects[0].Bounds;
            foreach(var obj in m_objects)
            {
                objectsBounds.X1 = Math.Min(objectsBounds.X1, obj.Bounds.X1);
                objectsBounds.X2 = Math.Max(objectsBounds.X2, obj.Bounds.X2);
                objectsBounds.Y1 = Math.Min(objectsBounds.Y1, obj.Bounds.Y1);
                objectsBounds.Y2 = Math.Max(objectsBounds.Y2, obj.Bounds.Y2);
                objectsBounds.Z1 = Math.Min(objectsBounds.Z1, obj.Bounds.Z1);
                objectsBounds.Z2 = Math.Max(objectsBounds.Z2, obj.Bounds.Z2);
            }

            // Padding widens every side, so sizes grow by twice the padding. Example: X1 4, X2 9,
            // padding 2 gives X 2 and SizeX 10.
            return new ClippingRegion()
            {
                X = objectsBounds.X1 - padding,
                Y = objectsBounds.Y1 - padding,
                Z = objectsBounds.Z1 - padding,
                SizeX = objectsBounds.X2 - objectsBounds.X1 + 1 + padding * 2,
                SizeY = objectsBounds.Y2 - objectsBounds.Y1 + 1 + padding * 2,
                SizeZ = objectsBounds.Z2 - objectsBounds.Z1 + 1 + padding * 2,
            };
        }

        /// <summary>
        /// Masks the plane according to the current objects and clipping mode.
        /// </summary>
        /// <param name="pixelType"></param>
        /// <param name="array"></param>
        /// <param name="region"></param>
        /// <param name="fullDataRegion"></param>
        /// <param name="frame"></param>
        /// <param name="plane"></param>
        public void MaskPlane(PixelType pixelType, Array array,
            Rectangle region, Rectangle fullDataRegion, int frame, int plane,
            ObjectClippingTransform transform)
        {
            // The mask is rebuilt only when plane, frame, transform or region changes.
            if (m_currentMask == null ||
                m_currentMask.Plane != plane ||
                m_currentMask.Frame != frame ||
                m_currentMask.Transform != transform ||
                m_currentMask.Region != region)
            {
                m_currentMask = CreatePlaneMask(region, fullDataRegion, frame, plane, transform);
            }

            switch (pixelType)
            {
                case PixelType.UInt8:
                    // The double cast through object lets the Array be unboxed to the concrete
                    // element type; a mismatched pixelType throws InvalidCastException. Other
                    // pixel types are left unmasked.
                    ApplyPlaneMaskUInt8((byte[])(object)array);
                    break;
                case PixelType.UInt16:
                    ApplyPlaneMaskUInt16((ushort[])(object)array);
                    break;
                case PixelType.UInt32:
                    ApplyPlaneMaskUInt32((uint[])(object)array);
                    break;
                case PixelType.Float32:
                    ApplyPlaneMaskFloat((float[])(object)array);
                    break;
            }
        }

        /// <summary>
        /// Loads the objects with geometries that build the masks.
        /// Called by constructor, should only be called once.
        /// </summary>
        private void LoadObjects(IObjectStore objectStore)
        {
            // With no IDs the object list is empty, never null, so GetRoi and CreatePlaneMask can
            // iterate it.
            if (m_clippingInfo == null || m_clippingInfo.ObjectIds == null ||
                m_clippingInfo.ObjectIds.Length == 0)
            {
                m_objects = new List<StorageObject>();
                return;
            }

            using (var commands = objectStore.CreateCommands())
            {
                var scopeId = commands.GetScopeID(m_image);
                // Objects missing from the store or belonging to another scope of this image are
                // dropped.
                var objs = commands.GetObjects(m_clippingInfo.ObjectIds)
                    .Where(obj => obj != null && obj.InternalScopeId == scopeId.Value)
                    .Select((obj) =>
                    {
                        // Geometries are materialised here because the query runs inside ToList,
                        // while commands is still open.
                        obj.Geometries = commands.GetGeometry(obj.Id).ToList();
                        return obj;
                    });

                m_objects = objs.ToList();
            }
        }

        /// <summary>
        /// Masks the given plane of an image with UInt8 pixels.
        /// </summary>
        /// <param name="planeBuffer"></param>
        private void ApplyPlaneMaskUInt8(byte[] planeBuffer)
        {
            // The mask is indexed one byte per pixel, so the buffer must not be longer than
            // MaskData.
            for (int i = 0; i < planeBuffer.Length; i++)
            {
                if (m_currentMask.MaskData[i] == 0)
                {
                    planeBuffer[i] = 0;
                }
            }
        }
        /// <summary>
        /// Masks the given plane of an image with UInt16 pixels.
        /// </summary>
        /// <param name="planeBuffer"></param>
        private void ApplyPlaneMaskUInt16(ushort[] planeBuffer)
        {
            for (int i = 0; i < planeBuffer.Length; i++)
            {
                if (m_currentMask.MaskData[i] == 0)
                {
                    planeBuffer[i] = 0;
                }
            }
        }
        /// <summary>
        /// Masks the given plane of an image with UInt32 pixels.
        /// </summary>
        /// <param name="planeBuffer"></param>
        private void ApplyPlaneMaskUInt32(uint[] planeBuffer)
        {
            for (int i = 0; i < planeBuffer.Length; i++)
            {
                if (m_currentMask.MaskData[i] == 0)
                {
                    planeBuffer[i] = 0;
                }
            }
        }
        /// <summary>
        /// Masks the given plane of an image with Float pixels.
        /// </summary>
        /// <param name="planeBuffer"></param>
        private void ApplyPlaneMaskFloat(float[] planeBuffer)
        {
            for (int i = 0; i < planeBuffer.Length; i++)
            {
                if (m_currentMask.MaskData[i] == 0)
                {
                    planeBuffer[i] = 0;
                }
            }
        }

        /// <summary>
        /// Creates the region mask for the given clipping region.
        /// </summary>
        private PlaneFrameMask CreatePlaneMask(Rectangle region, Rectangle fullDataRegion, int frame, int plane,
            ObjectClippingTransform transform)
        {
            // create return object
            var result = new PlaneFrameMask()
            {
                Frame = frame,
                Plane = plane,
                Transform = transform,
                Region = region,
            };

            // Fill array depending on invert state.
            byte blocked = m_clippingInfo.Invert ?
                (byte)0xFF : (byte)0x00;
            byte visible = m_clippingInfo.Invert ?
                (byte)0x00 : (byte)0xFF;

            // Region mask is the union of all objects' region masks.
            byte[] buffer = new byte[region.Width * region.Height];
            // Every pixel starts blocked; only scanlines covered by objects are switched to
            // visible below.
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = blocked;
            }
            RegionMask planeRegionMask = RegionMask.Empty;
            foreach (var obj in m_objects)
            {
                // get geometry for current plane.
                var bounds = obj.Bounds;

                // check if bounds can be cut to region...
                if (bounds.T2 < frame || bounds.T1 > frame ||
                    bounds.Z2 < plane || bounds.Z1 > plane ||
                    !transform.Transform(bounds).IntersectsWith(region))
                {
                    // Not: No need to add this object.
                    continue;
                }

                // Either add a region mask of the full bounds, or fetch the actual geometry.
                if (obj.NumericTypeId == 20)
                {
                    var fullImageMask = RegionMask.Full(new(
                        obj.Bounds.X1, obj.Bounds.Y1, obj.Bounds.X2, obj.Bounds.Y2));
                    planeRegionMask = RegionMaskOperations.Union(planeRegionMask, fullImageMask);
                }
                else
                {
                    // Only geometries starting on this plane contribute, so a geometry's Z1 must
                    // equal the plane index to be drawn.
                    var objectGeometries = obj.Geometries
                        .Where(g => g.Bounds.Z1 == plane);
                    foreach (var geometryOfPlane in objectGeometries)
                    {
                        var objectMask = geometryOfPlane.GetRegionMask();
                        // Cropping to the full data region keeps the union within the image
                        // extent.
                        objectMask = RegionMaskOperations.Crop(objectMask, fullDataRegion.ToBounds2D());
                        planeRegionMask = RegionMaskOperations.Union(planeRegionMask, objectMask);
                    }
                }
            }

            // Transfer all scanlines of the current plane into the buffer.
            for (int y = region.Top; y < region.Top + region.Height; y++)
            {
                // Rows of the region are in transformed space, so dividing by ScaleY maps them
                // back to mask rows. Example: ScaleY 0.5 and y 10 reads mask row 20.
                var transformedIndex = (int)(y * (1d / transform.ScaleY));
                foreach (var scanLineItem in planeRegionMask.GetScanLineAt(transformedIndex).Items)
                {
                    // Ceiling and floor keep only pixels whose transformed position lies inside
                    // the span, so a span narrower than one pixel after scaling sets nothing.
                    var startX = Math.Max(region.X, (int)Math.Ceiling(scanLineItem.X1 * transform.ScaleX));
                    var endX = Math.Min(region.X + region.Width - 1, (int)Math.Floor(scanLineItem.X2 * transform.ScaleX));
                    for (int x = startX; x <= endX; x++)
                    {
                        // The buffer is indexed relative to the region's top-left corner, so x and
                        // y must lie within region or the index falls outside the buffer.
                        var bufferIndex = (y - region.Y) * region.Width + (x - region.X);
                        buffer[bufferIndex] = visible;
                    }
                }
            }

            result.MaskData = buffer;
            return result;
        }
    }
}
