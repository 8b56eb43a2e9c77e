using System.Collections.Generic;
using System.Windows;
using HiliteInformation2 = Zenlelio.Micro.Graphics.Interfaces.HiliteInformation2;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>A shape of a shapes collection, by the ids of both.</summary>
    public struct ShapeIdentifier
    {
        public int ShapesId { get; set; }

        public int ShapeId { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ShapeIdentifier other && other.ShapesId == ShapesId && other.ShapeId == ShapeId;
        }

        public override int GetHashCode()
        {
            return (ShapesId * 397) ^ ShapeId;
        }
    }

    /// <summary>A crack chain of a region: its start and the packed crack directions.</summary>
    public class ContourInfo
    {
        public Point Start;

        public ushort[] PackedCracks;

        public int CracksCount;
    }

    /// <summary>
    /// What a region visual renders: the bitmap size, the visual's rectangle, the viewport, the
    /// shapes and the highlighted shapes; every change marks the data for a new render.
    /// </summary>
    internal struct RegionRenderData
    {
        private Dictionary<ShapeIdentifier, HiliteInformation2> hilites;
        private bool changed;
        private Rect visualRect;
        private Rect viewPort;
        private IShapesData shapes;

        public uint BitmapWidth { get; private set; }

        public uint BitmapHeight { get; private set; }

        public Rect VisualRect
        {
            get => visualRect;
            set
            {
                visualRect = value;
                changed = true;
            }
        }

        public Rect ViewPort
        {
            get => viewPort;
            set
            {
                viewPort = value;
                changed = true;
            }
        }

        public IShapesData Shapes
        {
            get => shapes;
            set
            {
                shapes = value;
                changed = true;
            }
        }

        public void SetBitmapSize(uint width, uint height)
        {
            BitmapWidth = width;
            BitmapHeight = height;
            changed = true;
        }

        public void MarkForRedraw()
        {
            changed = true;
        }

        /// <summary>True when there is something to render: a bitmap size, a viewport and shapes.</summary>
        public bool IsValid()
        {
            return BitmapWidth > 0 && BitmapHeight > 0 && !viewPort.IsEmpty && viewPort.Width > 0 && viewPort.Height > 0 && shapes != null;
        }

        public bool IsChanged()
        {
            return changed;
        }

        public void SetAllUnmodified()
        {
            changed = false;
        }

        public void AddHiliteInformation(ShapeIdentifier shape, HiliteInformation2 information)
        {
            hilites ??= new Dictionary<ShapeIdentifier, HiliteInformation2>();
            hilites[shape] = information;
            changed = true;
        }

        public HiliteInformation2 GetSingleHiliteInformation(ShapeIdentifier shape)
        {
            return hilites != null && hilites.TryGetValue(shape, out HiliteInformation2 information) ? information : null;
        }

        public HiliteInformation2 GetSingleHiliteInformation(int shapesId, int shapeId)
        {
            return GetSingleHiliteInformation(new ShapeIdentifier { ShapesId = shapesId, ShapeId = shapeId });
        }

        public bool RemoveSingleHiliteInformation(ShapeIdentifier shape)
        {
            bool removed = hilites != null && hilites.Remove(shape);
            changed |= removed;
            return removed;
        }

        public void ClearSimpleHilites()
        {
            if (hilites != null && hilites.Count > 0)
            {
                hilites.Clear();
                changed = true;
            }
        }
    }
}

namespace Zenlelio.Micro.Graphics.Interfaces
{
    /// <summary>How a shape is highlighted, with the arguments of the highlight.</summary>
    public class HiliteInformation2
    {
        public HiliteInformation2(HiLiteMode hiliteMode, object arguments)
        {
            HiliteMode = hiliteMode;
            Arguments = arguments;
        }

        public HiLiteMode HiliteMode { get; }

        public object Arguments { get; }
    }
}
