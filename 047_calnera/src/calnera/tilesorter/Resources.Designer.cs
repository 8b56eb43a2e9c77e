namespace calnera.tilesorter {
    using System;
    using System.Drawing;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {
        public static global::System.Drawing.Image Icon {
            get {
                return GetImage("tilesorter_icon");
            }
        }
        
        public static global::System.Drawing.Image ViewerIcon {
            get {
                return GetImage("tilesorter_icon");
            }
        }
        
        public static global::System.Drawing.Image BackgroundImage {
            get {
                return GetImage("tilesorter_bg");
            }
        }
        
        public static global::System.String ActionLabel {
            get {
                return GetString("tilesorter_action_label");
            }
        }
        
        public static global::System.String MenuPath {
            get {
                return GetString("tilesorter_menu_path");
            }
        }
        
        /// <summary>
        /// Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static Image MeanderSymbol {
            get {
                return GetImage("meander_symbol");
            }
        }
        
        /// <summary>
        /// Looks up a localized resource of type System.Drawing.Bitmap.
        /// </summary>
        public static Image StraightSymbol {
            get {
                return GetImage("straight_symbol");
            }
        }
        
        public static global::System.Drawing.Image HourglassIcon {
            get {
                return GetImage("hourglass");
            }
        }
        
        public static Image GetImage(string name) {
            return s_resourceManager.GetObject(name) as Image;
        }
        
        public static string GetString(string name) {
            return s_resourceManager.GetString(name);
        }
        
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                return s_resourceManager;
            }
        }
        
        private static global::System.Resources.ResourceManager s_resourceManager
            = new global::System.Resources.ResourceManager("calnera.browser.TileSorterResources", typeof(Resources).Assembly);
    }
}
