using calnera.ImageAbstraction;

namespace calnera.browser.interop
{
    /// <summary>
    /// A voxel of the shown image a 3D view picked: x, y, plane and frame; <see cref="Invalid"/>
    /// when the pick hit nothing.
    /// </summary>
    public class DataPosition
    {
        public static readonly DataPosition Invalid = new DataPosition { Frame = -1, Plane = -1, X = -1, Y = -1 };

        public IImage5D Image { get; set; }

        public int Frame { get; set; }

        public int Plane { get; set; }

        public int X { get; set; }

        public int Y { get; set; }

        public bool IsInvalid => X < 0 || Y < 0 || Plane < 0 || Frame < 0;

        /// <summary>The position in stack coordinates (x, y, plane), as feedback markers take it.</summary>
        public Vector3 AsPoint3d()
        {
            return new Vector3(X, Y, Plane);
        }
    }
}
