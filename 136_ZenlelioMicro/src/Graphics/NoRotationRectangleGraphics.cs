/*
 * Provides a rectangle overlay that never rotates and can be placed relative to a subset-bounds
 * area. Left and Top stay in step with a stored relative position. Moving the rectangle recomputes
 * the relative point, while setting the relative point or changing the subset bounds moves the
 * rectangle through SetRectangleWithRelativePosition. Handles sit on the unrotated bounds, and
 * loading and saving store the bounds together with the relative position.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Graphics
{
    public class NoRotationRectangleGraphics : RectangleGraphics, IHasSubsetBounds, IHasRelativePosition, IHasRoiBounds
    {
        /// <summary>
        /// The current reference area. It stays null until ActualSubsetBounds is first set, and
        /// while it is null the relative position is not recomputed from Left and Top.
        /// </summary>
        private SubsetBounds actualSubsetBounds;
        /// <summary>
        /// Last known relative position. UpdateRelativePosition refreshes it from Left and Top, and
        /// it places the rectangle when the bounds or the position change.
        /// </summary>
        private Point relativePosition;

        protected NoRotationRectangleGraphics(string category) : base(category)
        {
            IsViewerRotationIndependent = true;
            IsRotationEnable = false;
        }

        public SubsetBounds ActualSubsetBounds
        {
            get
            {
                return actualSubsetBounds;
            }
            set
            {
                // A null value always passes, as does any value that doesn't Match the current
                // bounds. A matching value is ignored, so the rectangle isn't placed again.
                if (value == null || !value.Matches(actualSubsetBounds))
                {
                    OnActualSubsetBoundsChanged(actualSubsetBounds, value);
                }
            }
        }

        public bool SetDefaultPosition { get; set; }

        public Point RelativePosition 
        {
            get
            {
                // The getter first refreshes the field from Left and Top, so reading it updates
                // relativePosition whenever bounds are known.
                UpdateRelativePosition();
                return relativePosition;
            }
            set
            {
                if (relativePosition != value)
                {
                    relativePosition = value;
                    // Only the top-left corner can move here; Width and Height stay as they are.
                    SetRectangleWithRelativePosition(relativePosition);
                    OnVisualPropertyChanged(nameof(RelativePosition));
                }
            }
        }

        public bool UseRoiBounds { get; set; }


        public override bool RotateElement(double angleInDegree, Point center)
        {
            // no rotation for this element, so always return true
            return true;
        }

        protected override void EnableMeasurementTextCore(bool enable)
        {
            // no rotation for this element, so fixed loaction for text
        }

        protected override HandleCollection GetHandlesCore()
        {
            HandleCollection handles = new HandleCollection();
            IHandleFactory handleFactory = HandleFactory;

            // Nine handles lie on the unrotated bounds: the corners, the edge midpoints and the
            // centre. With Bounds (10, 20, 100, 50), the Top handle sits at (60, 20), Right at
            // (110, 45) and Center at (60, 45).
            Handle[] allHandles = new Handle[]
            {
                handleFactory.CreateHandle(this, GeometryHandleName.TopLeft, Bounds.TopLeft, GeometryOrientation.TopLeft, GetRotatedCursor(Cursors.SizeNWSE)),
                handleFactory.CreateHandle(this, GeometryHandleName.Top, new Point(Bounds.Left + Bounds.Width/2, Bounds.Top), GeometryOrientation.Top, GetRotatedCursor(Cursors.SizeNS)),
                handleFactory.CreateHandle(this, GeometryHandleName.TopRight, Bounds.TopRight, GeometryOrientation.TopRight, GetRotatedCursor(Cursors.SizeNESW)),
                handleFactory.CreateHandle(this, GeometryHandleName.Left, new Point(Bounds.Left, Bounds.Top + Bounds.Height/2), GeometryOrientation.Left, GetRotatedCursor(Cursors.SizeWE)),
                handleFactory.CreateHandle(this, GeometryHandleName.Center, new Point(Bounds.Left + Bounds.Width/2, Bounds.Top + Bounds.Height/2), GeometryOrientation.Center, MoveCursor),
                handleFactory.CreateHandle(this, GeometryHandleName.Right, new Point(Bounds.Left + Bounds.Width, Bounds.Top + Bounds.Height/2), GeometryOrientation.Right, GetRotatedCursor(Cursors.SizeWE)),
                handleFactory.CreateHandle(this, GeometryHandleName.Bottom, new Point(Bounds.Left + Bounds.Width/2, Bounds.Top + Bounds.Height), GeometryOrientation.Bottom, GetRotatedCursor(Cursors.SizeNS)),
                handleFactory.CreateHandle(this, GeometryHandleName.BottomRight, Bounds.BottomRight, GeometryOrientation.BottomRight, GetRotatedCursor(Cursors.SizeNWSE)),
                handleFactory.CreateHandle(this, GeometryHandleName.BottomLeft, Bounds.BottomLeft, GeometryOrientation.BottomLeft, GetRotatedCursor(Cursors.SizeNESW)),
            };

            foreach (Handle handle in allHandles)
            {
                // The factory may return null for a handle, and that handle is then left out.
                if (handle != null)
                {
                    handles.Add(handle);
                }
            }

            // Add move handle
            handles.Add(new Handle(this, GeometryHandleName.Move, new RectangleGeometry(Bounds), MoveCursor));

            return handles;
        }

        protected override void CloneCore(GraphicElement sourceElement)
        {
            base.CloneCore(sourceElement);
            NoRotationRectangleGraphics graphicElement = sourceElement as NoRotationRectangleGraphics;

            // The relative position is copied into the field directly, without moving the
            // rectangle. Left, Top, Width and Height are then copied explicitly.
            relativePosition = graphicElement.relativePosition;
            Left = graphicElement.Left;
            Top = graphicElement.Top;
            Width = graphicElement.Width;
            Height = graphicElement.Height;
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            IXStorage geo = st.GetElement("Geometry");
            if (geo != null)
            {
                // Values missing from storage fall back to the current ones.
                Left = geo.GetElementValue("Left", Left);
                Top = geo.GetElementValue("Top", Top);
                Width = geo.GetElementValue("Width", Width);
                Height = geo.GetElementValue("Height", Height);
                
                // Read after the size, so that if the value differs, the setter's repositioning
                // keeps the loaded Width and Height. The current field is passed as the fallback.
                RelativePosition = PropertyConverter.GetPointFromString(geo.GetElementValue("RelativePosition", string.Empty), relativePosition);
            }
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            IXStorage geo = st.OpenElement("Geometry");
            if (geo != null)
            {
                Rect bounds = Bounds;
                geo.AddElementValue("Left", bounds.Left);
                geo.AddElementValue("Top", bounds.Top);
                geo.AddElementValue("Width", bounds.Width);
                geo.AddElementValue("Height", bounds.Height);
                // Written through the getter, so the value reflects the current Left and Top
                // whenever subset bounds are set.
                geo.AddElementValue("RelativePosition", PropertyConverter.GetInvariantStringFromPoint(RelativePosition));
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Any move of Left or Top keeps relativePosition in step with the rectangle.
            if (e.PropertyName == nameof(Left) || e.PropertyName == nameof(Top))
            {
                UpdateRelativePosition();
            }
        }

        private void SetRectangleWithRelativePosition(Point relPosition)
        {
            double posX = Left;
            double posY = Top;

            relativePosition = relPosition;

            Point point =  HasRelativePositionHelper.CalculateAbsolutePosition(actualSubsetBounds, relativePosition);

            // An absolute result of exactly (0, 0) is ignored and the current Left and Top are
            // kept. Any other result, such as (120, 40), becomes the new top-left corner.
            if (point.X != 0 || point.Y != 0)
            {
                posX = point.X;
                posY = point.Y;
            }

            SetRectangle(posX, posY, Width, Height);
        }

        private void OnActualSubsetBoundsChanged(SubsetBounds oldSubsetBounds, SubsetBounds newSubsetBounds)
        {
            actualSubsetBounds = newSubsetBounds;

            // The helper receives the old bounds, the current corner, the relative position, and
            // SetRectangleWithRelativePosition as the callback. The field is already updated, so
            // that callback computes against the new bounds.
            HasRelativePositionHelper.HandleActualSubsetBoundsChanged(oldSubsetBounds, new Point(Left, Top), relativePosition, SetRectangleWithRelativePosition);        
        }

        private void UpdateRelativePosition()
        {
            if (actualSubsetBounds != null)
            {
                // Runs only when bounds are known; otherwise the last stored relative position is
                // kept.
                relativePosition = HasRelativePositionHelper.CalculateRelativePosition(actualSubsetBounds, new Point(Left, Top));
            }
        }      
    }
}
