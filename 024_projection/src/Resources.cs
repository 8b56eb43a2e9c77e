/*
 * Gives named access to images in the resource set bound to the Resources type. Each property
 * looks up its key through one shared ResourceManager on every read. Icons come as a plain and @2x
 * pair, and the projection plane images come in full and small versions.
 */
using System.Drawing;
using System.Resources;

namespace projection
{
    class Resources
    {
        /// <summary>
        /// ResourceManager(Type) finds the resources by the type's full name inside its assembly.
        /// </summary>
        private static ResourceManager s_resourceManager = new ResourceManager(typeof(Resources));

        public static Image ProjectionIcon
        {
            get { return GetImage("projection-icon"); }
        }

        public static Image ProjectionIcon_2x
        {
            get { return GetImage("projection-icon@2x"); }
        }



        public static Image CanvasBackground
        {
            get { return GetImage("bg_light_grey"); }
        }

        public static Image YZoverX
        {
            get { return GetImage("yz-over-x"); }
        }

        public static Image XZoverY
        {
            get { return GetImage("xz-over-y"); }
        }

        public static Image XYoverZ
        {
            get { return GetImage("xy-over-z"); }
        }

        public static Image YZoverT
        {
            get { return GetImage("yz-over-t"); }
        }

        public static Image XZoverT
        {
            get { return GetImage("xz-over-t"); }
        }

        public static Image XYoverT
        {
            get { return GetImage("xy-over-t"); }
        }

        public static Image ResetSlider
        {
            get { return GetImage("reset-slider"); }
        }

        /// <summary>
        /// Small variants use shorter keys; SmallXYoverZ reads the z-small key, not
        /// xy-over-z-small.
        /// </summary>
        public static Image SmallXYoverZ
        {
            get { return GetImage("z-small"); }
        }


        public static Image SmallXZoverY
        {
            get { return GetImage("y-small"); }
        }


        public static Image SmallYZoverX
        {
            get { return GetImage("x-small"); }
        }


        public static Image SmallYZoverT
        {
            get { return GetImage("yz-over-t-small"); }
        }

        public static Image SmallXZoverT
        {
            get { return GetImage("xz-over-t-small"); }
        }

        public static Image SmallXYoverT
        {
            get { return GetImage("xy-over-t-small"); }
        }


        
        /// <summary>
        /// The 'as' cast returns null, rather than throwing, when the object is not an Image. A
        /// missing key also gives null, so callers must handle null.
        /// </summary>
        public static Image GetImage(string name)
        {
            return s_resourceManager.GetObject(name) as Image;
        }

        public static ResourceManager ResourceManager
        {
            get { return s_resourceManager; }
        }
    }
}
