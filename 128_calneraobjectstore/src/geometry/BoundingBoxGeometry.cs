/*
 * Models a geometry that is nothing but an axis-aligned box: the bounds hold the whole shape, so
 * there is no payload, and moving it only offsets those bounds.
 */
namespace calnera.objectstore.geometry
{
        public class BoundingBoxGeometry : Geometry
        {
            public BoundingBoxGeometry()
            { 
            }


            /// <summary>
            /// Copies the six coordinates into a new GeometryBounds instead of keeping the
            /// ObjectBounds instance.
            /// </summary>
            public BoundingBoxGeometry(ObjectBounds bounds)
            {
                this.Bounds = new()
                {
                    X1 = bounds.X1,
                    X2 = bounds.X2,
                    Y1 = bounds.Y1,
                    Y2 = bounds.Y2,
                    Z1 = bounds.Z1,
                    Z2 = bounds.Z2,
                };
            }
            public BoundingBoxGeometry(GeometryBounds bounds)
            {
                this.Bounds = bounds;
            }

            /// <summary>
            /// Fixed type identifier this geometry reports through the base class.
            /// </summary>
            public override byte NumericTypeId => 12;

            // The data is fully determined by the bounds; there is no extra payload.
            public override byte[] Data { get => null; set { } }

            /// <summary>
            /// Shifts the bounds in place through Offset, since the bounds are the entire shape.
            /// </summary>
            public override void Translate(int dx, int dy, int dz)
            {
                this.Bounds.Offset(dx, dy, dz);
            }

            protected override GeometryBounds UpdateBounds(GeometryBounds oldBounds)
            {
                // The bounds are already the canonical representation; just return them.
                return oldBounds ?? new GeometryBounds();
            }
        }
    }
