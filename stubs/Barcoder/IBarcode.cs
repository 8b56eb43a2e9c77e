// Stand-in for Barcoder's barcode: the module matrix of an encoded barcode.
namespace Barcoder
{
    public interface IBarcode
    {
        string Content { get; }

        /// <summary>Width (X) and height (Y) in modules, without quiet zone.</summary>
        Bounds Bounds { get; }

        /// <summary>True for a dark module.</summary>
        bool At(int x, int y);
    }

    public readonly struct Bounds
    {
        public Bounds(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }

        public int Y { get; }
    }
}
