// Stand-in for PdfiumViewer (a .NET wrapper of the native PDFium renderer), which is not served
// here. PdfDocument.Load reads the PDF's page objects for the page count and each page's
// MediaBox (inherited from the page tree, else US Letter); Render gives a blank white page of
// the asked size, as a renderer stand-in it draws no content.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace PdfiumViewer
{
    public class PdfDocument : IDisposable
    {
        private static readonly SizeF Letter = new SizeF(612, 792);
        private static readonly Regex Objects = new Regex(@"\d+\s+\d+\s+obj\b(.*?)\bendobj", RegexOptions.Singleline);
        private static readonly Regex PageType = new Regex(@"/Type\s*/Page(?![a-zA-Z])");
        private static readonly Regex PagesType = new Regex(@"/Type\s*/Pages\b");
        private static readonly Regex MediaBox = new Regex(@"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");

        private PdfDocument(IList<SizeF> pageSizes)
        {
            PageSizes = pageSizes;
        }

        public int PageCount => PageSizes.Count;

        public IList<SizeF> PageSizes { get; }

        public static PdfDocument Load(string path)
        {
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(path));
            if (!text.StartsWith("%PDF-", StringComparison.Ordinal))
                throw new PdfException("The file is not a PDF document.");

            SizeF inherited = Letter;
            var pages = new List<string>();
            foreach (Match obj in Objects.Matches(text))
            {
                var body = obj.Groups[1].Value;
                if (PagesType.IsMatch(body))
                {
                    var box = Box(body);
                    if (box.HasValue) inherited = box.Value;
                }
                else if (PageType.IsMatch(body))
                {
                    pages.Add(body);
                }
            }
            if (pages.Count == 0)
                throw new PdfException("The document has no pages.");

            var sizes = new List<SizeF>();
            foreach (var page in pages)
                sizes.Add(Box(page) ?? inherited);
            return new PdfDocument(sizes);
        }

        private static SizeF? Box(string body)
        {
            var m = MediaBox.Match(body);
            if (!m.Success) return null;
            float V(int i) => float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture);
            return new SizeF(Math.Abs(V(3) - V(1)), Math.Abs(V(4) - V(2)));
        }

        public Image Render(int page, int width, int height, float dpiX, float dpiY, bool forPrinting)
        {
            if (page < 0 || page >= PageCount) throw new ArgumentOutOfRangeException(nameof(page));
            var bitmap = new Bitmap(Math.Max(1, width), Math.Max(1, height));
            bitmap.SetResolution(dpiX, dpiY);
            using (var g = Graphics.FromImage(bitmap))
                g.Clear(Color.White);
            return bitmap;
        }

        public void Dispose()
        {
        }
    }

    public class PdfException : Exception
    {
        public PdfException(string message) : base(message)
        {
        }
    }
}
