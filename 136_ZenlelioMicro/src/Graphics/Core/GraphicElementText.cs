using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// A text shown with a graphic element (its name, annotation, measurement or a custom text).
    /// The text format may hold placeholders that the element fills in when it renders.
    /// </summary>
    public class GraphicElementText : BindableObject, IXPersistable
    {
        /// <summary>How the text's position is given.</summary>
        public enum TextPositionType
        {
            /// <summary>Offset from the element's anchor point.</summary>
            RelativePosition,

            /// <summary>Aligned to the bounds set with <see cref="SetAlignBounds"/>.</summary>
            AlignPosition,

            /// <summary>A fixed position in the view.</summary>
            AbsoluteViewPosition,
        }

        private string textFormat;
        private TextPositionType positionType = TextPositionType.RelativePosition;
        private double offsetX;
        private double offsetY;
        private double textRotation;
        private double fontSize = 12.0;
        private Size renderedSize;
        private Point renderedPosition;
        private Rect alignBounds = Rect.Empty;
        private double alignRotation;

        public GraphicElementText(string name, GraphicElement parent)
            : this(name, parent, string.Empty)
        {
        }

        public GraphicElementText(string name, GraphicElement parent, string textFormat)
        {
            Name = name;
            Parent = parent;
            this.textFormat = textFormat;
        }

        public string Name { get; private set; }

        /// <summary>The element the text belongs to.</summary>
        public GraphicElement Parent { get; private set; }

        /// <summary>The text with its placeholders.</summary>
        public string TextFormat
        {
            get
            {
                return textFormat;
            }

            set
            {
                SetProperty(ref textFormat, value);
            }
        }

        public TextPositionType PositionType
        {
            get
            {
                return positionType;
            }

            set
            {
                SetProperty(ref positionType, value);
            }
        }

        public double OffsetX
        {
            get
            {
                return offsetX;
            }

            set
            {
                SetProperty(ref offsetX, value);
            }
        }

        public double OffsetY
        {
            get
            {
                return offsetY;
            }

            set
            {
                SetProperty(ref offsetY, value);
            }
        }

        public double TextRotation
        {
            get
            {
                return textRotation;
            }

            set
            {
                SetProperty(ref textRotation, value);
            }
        }

        public double FontSize
        {
            get
            {
                return fontSize;
            }

            set
            {
                SetProperty(ref fontSize, value);
            }
        }

        /// <summary>Where the text sits relative to the element when <see cref="PositionType"/> is relative.</summary>
        public RelativePosition RelativePosition { get; set; } = RelativePosition.BottomRight;

        /// <summary>The text to show.</summary>
        public string GetText()
        {
            return textFormat ?? string.Empty;
        }

        public bool IsRotateWithView { get; set; }

        public bool IsRotateWithParent { get; set; }

        public bool IsMovable { get; set; } = true;

        public bool IsEditable { get; set; }

        public bool IsAlignEnable { get; set; }

        public bool IsWrapping { get; set; }

        /// <summary>The size the text took when it was last rendered.</summary>
        public Size RenderedSize
        {
            get
            {
                return renderedSize;
            }

            set
            {
                SetProperty(ref renderedSize, value);
            }
        }

        /// <summary>The point the user grabs to move the text: its rendered position.</summary>
        public Point TextPositionHandle
        {
            get
            {
                return renderedPosition;
            }

            set
            {
                renderedPosition = value;
            }
        }

        /// <summary>Sets the bounds and rotation an aligned text is placed in.</summary>
        public void SetAlignBounds(Rect bounds, double rotation)
        {
            alignBounds = bounds;
            alignRotation = rotation;
        }

        /// <summary>Takes the render position of the text from the element before it is drawn.</summary>
        public void SetTextPropertiesForRender(RenderContext renderContext)
        {
            Point anchor = Parent != null ? Parent.GetScreenAlignedTextAnchorPoint(RelativePosition) : new Point();
            if (positionType == TextPositionType.AlignPosition && !alignBounds.IsEmpty)
            {
                anchor = alignBounds.TopLeft;
            }

            renderedPosition = new Point(anchor.X + offsetX, anchor.Y + offsetY);
        }

        /// <summary>Places the text at a fixed position of the view, turned by the angle.</summary>
        public void SetAbsoluteTextPosition(double x, double y, double rotation)
        {
            PositionType = TextPositionType.AbsoluteViewPosition;
            renderedPosition = new Point(x, y);
            TextRotation = rotation;
        }

        /// <summary>Moves the rendered text by the given distance.</summary>
        public void MoveRenderedTextPosition(double dx, double dy)
        {
            renderedPosition = new Point(renderedPosition.X + dx, renderedPosition.Y + dy);
        }

        /// <summary>Adds the handle that moves the text, when the text can be moved.</summary>
        public void AddTextHandles(HandleCollection handles, object handleContext)
        {
            if (IsMovable && Parent != null)
            {
                Rect rect = new Rect(renderedPosition, renderedSize);
                handles.Add(new Handle(Parent, handleContext, new RectangleGeometry(rect), GraphicElement.MoveCursor));
            }
        }

        public bool ContainsSameText(GraphicElementText other)
        {
            return other != null && other.Name == Name && other.TextFormat == TextFormat;
        }

        public GraphicElementText Clone(GraphicElement parent)
        {
            GraphicElementText clone = (GraphicElementText)MemberwiseClone();
            clone.Parent = parent;
            return clone;
        }

        public void LoadFromXml(IXStorage st)
        {
            textFormat = st.GetElementValue("TextFormat", string.Empty);
            positionType = st.GetConvertedElementValue("PositionType", TextPositionType.RelativePosition);
            offsetX = st.GetConvertedElementValue("OffsetX", 0.0);
            offsetY = st.GetConvertedElementValue("OffsetY", 0.0);
            textRotation = st.GetConvertedElementValue("TextRotation", 0.0);
            fontSize = st.GetConvertedElementValue("FontSize", 12.0);
        }

        public void SaveToXml(IXStorage st)
        {
            st.SetElementValue("TextFormat", textFormat ?? string.Empty);
            st.SetConvertedElementValue("PositionType", positionType);
            st.SetConvertedElementValue("OffsetX", offsetX);
            st.SetConvertedElementValue("OffsetY", offsetY);
            st.SetConvertedElementValue("TextRotation", textRotation);
            st.SetConvertedElementValue("FontSize", fontSize);
        }
    }
}
