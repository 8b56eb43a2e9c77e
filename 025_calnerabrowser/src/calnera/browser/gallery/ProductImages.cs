using System.Drawing;
using System.IO;

namespace calnera.browser.runtime
{
    /// <summary>Names of the images and icons a product may bring (resources of its assembly).</summary>
    public static class ProductConstants
    {
        public const string ApplicationIcon = "ApplicationIcon.ico";
        public const string ViewerBackground = "ViewerBackground.png";
    }

    public static class ProductImages
    {
        /// <summary>
        /// The product's image of that name (a manifest resource of the product's assembly whose
        /// name ends with it), else the given default.
        /// </summary>
        public static Image GetImage(this IProduct product, string name, Image defaultImage)
        {
            Stream stream = OpenResource(product, name);
            if (stream == null)
                return defaultImage;
            using (stream)
            using (Image image = Image.FromStream(stream))
                return new Bitmap(image);
        }

        /// <summary>The product's icon of that name, else the given default.</summary>
        public static Icon GetIcon(this IProduct product, string name, Icon defaultIcon)
        {
            Stream stream = OpenResource(product, name);
            if (stream == null)
                return defaultIcon;
            using (stream)
                return new Icon(stream);
        }

        private static Stream OpenResource(IProduct product, string name)
        {
            if (product == null)
                return null;
            System.Reflection.Assembly assembly = product.GetType().Assembly;
            foreach (string resource in assembly.GetManifestResourceNames())
                if (resource.EndsWith(name, System.StringComparison.OrdinalIgnoreCase))
                    return assembly.GetManifestResourceStream(resource);
            return null;
        }
    }
}
