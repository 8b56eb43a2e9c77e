using System.Text;

namespace calnera.browser
{
    [System.Reflection.Obfuscation]
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    public class GalleryViewResources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        private protected GalleryViewResources()
        {
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new System.Resources.ResourceManager("calnera.browser.GalleryViewResources", typeof(GalleryViewResources).Assembly);
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static System.Drawing.Bitmap background_image
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("bg_grey", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap gallery_viewer_icon_16
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("gallery_viewer_icon_16", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap gallery_viewer_icon_32
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("gallery_viewer_icon_32", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap gallery_viewer_icon_64
        {
            get
            {
                return (System.Drawing.Bitmap)ResourceManager.GetObject("gallery_viewer_icon_64", resourceCulture);
            }
        }

        public static string gallery_viewer
        {
            get
            {
                return ResourceManager.GetString("gallery_viewer", resourceCulture);
            }
        }

        public static string gallery_viewer_short
        {
            get
            {
                return ResourceManager.GetString("gallery_viewer_short", resourceCulture);
            }
        }
    }
}
