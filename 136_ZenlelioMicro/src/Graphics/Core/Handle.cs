using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A handle of a graphic element: a geometry the user grabs to move or edit the element. The
    /// context tells the owner which part of it the handle stands for.
    /// </summary>
    public class Handle : IHandle, ICloneable
    {
        private Transform transform;

        public Handle(GraphicElement owner, object context, Geometry geometry, Cursor cursor)
        {
            Owner = owner;
            OwnerContext = context;
            Geometry = geometry;
            Cursor = cursor;
        }

        protected Handle(Handle copy)
        {
            Owner = copy.Owner;
            OwnerParent = copy.OwnerParent;
            OwnerContext = copy.OwnerContext;
            Geometry = copy.Geometry;
            Cursor = copy.Cursor;
            transform = copy.transform;
        }

        /// <summary>The element the handle edits.</summary>
        public GraphicElement Owner { get; set; }

        /// <summary>The element that holds the owner, where the owner is a part of another element.</summary>
        public GraphicElement OwnerParent { get; set; }

        /// <summary>What the handle stands for in its owner (a handle id, a point index, ...).</summary>
        public object OwnerContext { get; set; }

        public Geometry Geometry { get; set; }

        public Cursor Cursor { get; set; }

        /// <summary>The transform of the handle; a change is handed to <see cref="TransformChanged"/>.</summary>
        public Transform Transform
        {
            get
            {
                return transform;
            }

            set
            {
                transform = value;
                TransformChanged(value);
            }
        }

        public virtual Rect Bounds
        {
            get
            {
                return Geometry != null ? Geometry.Bounds : Rect.Empty;
            }
        }

        public virtual bool FillContains(Point hitPoint)
        {
            return Geometry != null && Geometry.FillContains(hitPoint);
        }

        public virtual bool IntersectsWith(RotatedRect rect)
        {
            if (Geometry == null)
            {
                return false;
            }

            return Geometry.FillContainsWithDetail(rect.ToGeometry()) != IntersectionDetail.Empty;
        }

        public virtual void Render(DrawingContext drawingContext, Brush brush, Pen pen)
        {
            if (Geometry != null)
            {
                drawingContext.DrawGeometry(brush, pen, Geometry);
            }
        }

        public virtual void Freeze()
        {
            if (Geometry != null && Geometry.CanFreeze)
            {
                Geometry.Freeze();
            }
        }

        /// <summary>A copy of the handle for another owner and context; the cursor is kept unless one is given.</summary>
        public Handle CreateHandle(GraphicElement owner, object context, Cursor cursor = null)
        {
            Handle handle = (Handle)Clone();
            handle.Owner = owner;
            handle.OwnerContext = context;
            if (cursor != null)
            {
                handle.Cursor = cursor;
            }

            return handle;
        }

        /// <summary>A copy of the handle for the same owner with another context and cursor.</summary>
        public Handle CreateHandle(object context, Cursor cursor)
        {
            return CreateHandle(Owner, context, cursor);
        }

        public virtual object Clone()
        {
            return new Handle(this);
        }

        /// <summary>Applies a new transform to the handle's geometry.</summary>
        protected virtual void TransformChanged(Transform transform)
        {
            if (transform != null && Geometry != null)
            {
                Geometry geometry = Geometry.CloneCurrentValue();
                geometry.Transform = transform;
                Geometry = geometry;
            }
        }
    }
}
