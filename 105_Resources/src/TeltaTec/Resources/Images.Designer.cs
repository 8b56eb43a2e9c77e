namespace TeltaTec.Resources {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Images {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Images() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TeltaTec.Resources.Images", typeof(Images).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap analysis_store_icon_16 {
            get {
                object obj = ResourceManager.GetObject("analysis_store_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap analysis_store_icon_18 {
            get {
                object obj = ResourceManager.GetObject("analysis_store_icon_18", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap analysis_store_icon_24 {
            get {
                object obj = ResourceManager.GetObject("analysis_store_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap analysis_store_icon_32 {
            get {
                object obj = ResourceManager.GetObject("analysis_store_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap analysis_store_icon_48 {
            get {
                object obj = ResourceManager.GetObject("analysis_store_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] analysis_store_icon_svg {
            get {
                object obj = ResourceManager.GetObject("analysis_store_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap ariviscloud_logo_16 {
            get {
                object obj = ResourceManager.GetObject("ariviscloud_logo_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap ariviscloud_logo_24 {
            get {
                object obj = ResourceManager.GetObject("ariviscloud_logo_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap ariviscloud_logo_32 {
            get {
                object obj = ResourceManager.GetObject("ariviscloud_logo_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap ariviscloud_logo_48 {
            get {
                object obj = ResourceManager.GetObject("ariviscloud_logo_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] ariviscloud_logo_svg {
            get {
                object obj = ResourceManager.GetObject("ariviscloud_logo_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap bullet_blue_16 {
            get {
                object obj = ResourceManager.GetObject("bullet_blue_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap bullet_blue_24 {
            get {
                object obj = ResourceManager.GetObject("bullet_blue_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap bullet_blue_32 {
            get {
                object obj = ResourceManager.GetObject("bullet_blue_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap bullet_blue_48 {
            get {
                object obj = ResourceManager.GetObject("bullet_blue_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cancel_icon_16 {
            get {
                object obj = ResourceManager.GetObject("cancel_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cancel_icon_24 {
            get {
                object obj = ResourceManager.GetObject("cancel_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cancel_icon_32 {
            get {
                object obj = ResourceManager.GetObject("cancel_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cancel_icon_48 {
            get {
                object obj = ResourceManager.GetObject("cancel_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] cancel_icon_svg {
            get {
                object obj = ResourceManager.GetObject("cancel_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap clear_icon_16 {
            get {
                object obj = ResourceManager.GetObject("clear_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap clear_icon_24 {
            get {
                object obj = ResourceManager.GetObject("clear_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap clear_icon_32 {
            get {
                object obj = ResourceManager.GetObject("clear_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap clear_icon_48 {
            get {
                object obj = ResourceManager.GetObject("clear_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] clear_icon_svg {
            get {
                object obj = ResourceManager.GetObject("clear_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap clear_input_icon_16 {
            get {
                object obj = ResourceManager.GetObject("clear_input_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap clear_input_icon_24 {
            get {
                object obj = ResourceManager.GetObject("clear_input_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap clear_input_icon_32 {
            get {
                object obj = ResourceManager.GetObject("clear_input_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap clear_input_icon_48 {
            get {
                object obj = ResourceManager.GetObject("clear_input_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] clear_input_icon_svg {
            get {
                object obj = ResourceManager.GetObject("clear_input_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cloud_logged_in_icon_16 {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_in_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cloud_logged_in_icon_24 {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_in_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cloud_logged_in_icon_32 {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_in_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cloud_logged_in_icon_48 {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_in_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] cloud_logged_in_icon_svg {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_in_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cloud_logged_out_icon_16 {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_out_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cloud_logged_out_icon_24 {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_out_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cloud_logged_out_icon_32 {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_out_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap cloud_logged_out_icon_48 {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_out_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] cloud_logged_out_icon_svg {
            get {
                object obj = ResourceManager.GetObject("cloud_logged_out_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap color_wheel_16 {
            get {
                object obj = ResourceManager.GetObject("color_wheel_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap color_wheel_18 {
            get {
                object obj = ResourceManager.GetObject("color_wheel_18", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap color_wheel_24 {
            get {
                object obj = ResourceManager.GetObject("color_wheel_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap color_wheel_32 {
            get {
                object obj = ResourceManager.GetObject("color_wheel_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap color_wheel_48 {
            get {
                object obj = ResourceManager.GetObject("color_wheel_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap color_wheel_disabled_16 {
            get {
                object obj = ResourceManager.GetObject("color_wheel_disabled_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] color_wheel_svg {
            get {
                object obj = ResourceManager.GetObject("color_wheel_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap confirm_icon_16 {
            get {
                object obj = ResourceManager.GetObject("confirm_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap confirm_icon_24 {
            get {
                object obj = ResourceManager.GetObject("confirm_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap confirm_icon_32 {
            get {
                object obj = ResourceManager.GetObject("confirm_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap confirm_icon_48 {
            get {
                object obj = ResourceManager.GetObject("confirm_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] confirm_icon_svg {
            get {
                object obj = ResourceManager.GetObject("confirm_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap ConstructionBackground {
            get {
                object obj = ResourceManager.GetObject("ConstructionBackground", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap copy_icon_16 {
            get {
                object obj = ResourceManager.GetObject("copy_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap copy_icon_24 {
            get {
                object obj = ResourceManager.GetObject("copy_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap copy_icon_32 {
            get {
                object obj = ResourceManager.GetObject("copy_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap copy_icon_48 {
            get {
                object obj = ResourceManager.GetObject("copy_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] copy_icon_svg {
            get {
                object obj = ResourceManager.GetObject("copy_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap delete_icon_16 {
            get {
                object obj = ResourceManager.GetObject("delete_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap delete_icon_24 {
            get {
                object obj = ResourceManager.GetObject("delete_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap delete_icon_32 {
            get {
                object obj = ResourceManager.GetObject("delete_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap delete_icon_48 {
            get {
                object obj = ResourceManager.GetObject("delete_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] delete_icon_svg {
            get {
                object obj = ResourceManager.GetObject("delete_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap drag_tool_icon_16 {
            get {
                object obj = ResourceManager.GetObject("drag_tool_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap drag_tool_icon_24 {
            get {
                object obj = ResourceManager.GetObject("drag_tool_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap drag_tool_icon_32 {
            get {
                object obj = ResourceManager.GetObject("drag_tool_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap drag_tool_icon_48 {
            get {
                object obj = ResourceManager.GetObject("drag_tool_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] drag_tool_icon_svg {
            get {
                object obj = ResourceManager.GetObject("drag_tool_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap hidden_objects_icon_16 {
            get {
                object obj = ResourceManager.GetObject("hidden_objects_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap hidden_objects_icon_18 {
            get {
                object obj = ResourceManager.GetObject("hidden_objects_icon_18", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap hidden_objects_icon_24 {
            get {
                object obj = ResourceManager.GetObject("hidden_objects_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap hidden_objects_icon_32 {
            get {
                object obj = ResourceManager.GetObject("hidden_objects_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap hidden_objects_icon_48 {
            get {
                object obj = ResourceManager.GetObject("hidden_objects_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] hidden_objects_icon_svg {
            get {
                object obj = ResourceManager.GetObject("hidden_objects_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap home_icon_16 {
            get {
                object obj = ResourceManager.GetObject("home_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap home_icon_24 {
            get {
                object obj = ResourceManager.GetObject("home_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap home_icon_32 {
            get {
                object obj = ResourceManager.GetObject("home_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap home_icon_48 {
            get {
                object obj = ResourceManager.GetObject("home_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] home_icon_svg {
            get {
                object obj = ResourceManager.GetObject("home_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap merge_mode_icon_16 {
            get {
                object obj = ResourceManager.GetObject("merge_mode_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap merge_mode_icon_24 {
            get {
                object obj = ResourceManager.GetObject("merge_mode_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap merge_mode_icon_32 {
            get {
                object obj = ResourceManager.GetObject("merge_mode_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap merge_mode_icon_48 {
            get {
                object obj = ResourceManager.GetObject("merge_mode_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] merge_mode_icon_svg {
            get {
                object obj = ResourceManager.GetObject("merge_mode_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap move_icon_16 {
            get {
                object obj = ResourceManager.GetObject("move_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap move_icon_24 {
            get {
                object obj = ResourceManager.GetObject("move_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap move_icon_32 {
            get {
                object obj = ResourceManager.GetObject("move_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap move_icon_48 {
            get {
                object obj = ResourceManager.GetObject("move_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] move_icon_svg {
            get {
                object obj = ResourceManager.GetObject("move_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap object_filter_16 {
            get {
                object obj = ResourceManager.GetObject("object_filter_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap object_filter_18 {
            get {
                object obj = ResourceManager.GetObject("object_filter_18", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap object_filter_24 {
            get {
                object obj = ResourceManager.GetObject("object_filter_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap object_filter_32 {
            get {
                object obj = ResourceManager.GetObject("object_filter_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap object_filter_48 {
            get {
                object obj = ResourceManager.GetObject("object_filter_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] object_filter_svg {
            get {
                object obj = ResourceManager.GetObject("object_filter_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap overlap_mode_icon_16 {
            get {
                object obj = ResourceManager.GetObject("overlap_mode_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap overlap_mode_icon_24 {
            get {
                object obj = ResourceManager.GetObject("overlap_mode_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap overlap_mode_icon_32 {
            get {
                object obj = ResourceManager.GetObject("overlap_mode_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap overlap_mode_icon_48 {
            get {
                object obj = ResourceManager.GetObject("overlap_mode_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] overlap_mode_icon_svg {
            get {
                object obj = ResourceManager.GetObject("overlap_mode_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap panel_close_icon_16 {
            get {
                object obj = ResourceManager.GetObject("panel_close_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap panel_close_icon_24 {
            get {
                object obj = ResourceManager.GetObject("panel_close_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap panel_close_icon_32 {
            get {
                object obj = ResourceManager.GetObject("panel_close_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap panel_close_icon_48 {
            get {
                object obj = ResourceManager.GetObject("panel_close_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] panel_close_icon_svg {
            get {
                object obj = ResourceManager.GetObject("panel_close_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap panel_menu_icon_16 {
            get {
                object obj = ResourceManager.GetObject("panel_menu_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap panel_menu_icon_24 {
            get {
                object obj = ResourceManager.GetObject("panel_menu_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap panel_menu_icon_32 {
            get {
                object obj = ResourceManager.GetObject("panel_menu_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap panel_menu_icon_48 {
            get {
                object obj = ResourceManager.GetObject("panel_menu_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] panel_menu_icon_svg {
            get {
                object obj = ResourceManager.GetObject("panel_menu_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap paste_icon_16 {
            get {
                object obj = ResourceManager.GetObject("paste_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap paste_icon_24 {
            get {
                object obj = ResourceManager.GetObject("paste_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap paste_icon_32 {
            get {
                object obj = ResourceManager.GetObject("paste_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap paste_icon_48 {
            get {
                object obj = ResourceManager.GetObject("paste_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] paste_icon_svg {
            get {
                object obj = ResourceManager.GetObject("paste_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap pointer_tool_icon_16 {
            get {
                object obj = ResourceManager.GetObject("pointer_tool_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap pointer_tool_icon_24 {
            get {
                object obj = ResourceManager.GetObject("pointer_tool_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap pointer_tool_icon_32 {
            get {
                object obj = ResourceManager.GetObject("pointer_tool_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap pointer_tool_icon_48 {
            get {
                object obj = ResourceManager.GetObject("pointer_tool_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] pointer_tool_icon_svg {
            get {
                object obj = ResourceManager.GetObject("pointer_tool_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap preview_black_18 {
            get {
                object obj = ResourceManager.GetObject("preview_black_18", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap redo_icon_16 {
            get {
                object obj = ResourceManager.GetObject("redo_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap redo_icon_24 {
            get {
                object obj = ResourceManager.GetObject("redo_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap redo_icon_32 {
            get {
                object obj = ResourceManager.GetObject("redo_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap redo_icon_48 {
            get {
                object obj = ResourceManager.GetObject("redo_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] redo_icon_svg {
            get {
                object obj = ResourceManager.GetObject("redo_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_brush_icon_16 {
            get {
                object obj = ResourceManager.GetObject("select_by_brush_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_brush_icon_24 {
            get {
                object obj = ResourceManager.GetObject("select_by_brush_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_brush_icon_32 {
            get {
                object obj = ResourceManager.GetObject("select_by_brush_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_brush_icon_48 {
            get {
                object obj = ResourceManager.GetObject("select_by_brush_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] select_by_brush_icon_svg {
            get {
                object obj = ResourceManager.GetObject("select_by_brush_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_polygon_icon_16 {
            get {
                object obj = ResourceManager.GetObject("select_by_polygon_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_polygon_icon_24 {
            get {
                object obj = ResourceManager.GetObject("select_by_polygon_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_polygon_icon_32 {
            get {
                object obj = ResourceManager.GetObject("select_by_polygon_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_polygon_icon_48 {
            get {
                object obj = ResourceManager.GetObject("select_by_polygon_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] select_by_polygon_icon_svg {
            get {
                object obj = ResourceManager.GetObject("select_by_polygon_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_rectangle_icon_16 {
            get {
                object obj = ResourceManager.GetObject("select_by_rectangle_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_rectangle_icon_24 {
            get {
                object obj = ResourceManager.GetObject("select_by_rectangle_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_rectangle_icon_32 {
            get {
                object obj = ResourceManager.GetObject("select_by_rectangle_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap select_by_rectangle_icon_48 {
            get {
                object obj = ResourceManager.GetObject("select_by_rectangle_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] select_by_rectangle_icon_svg {
            get {
                object obj = ResourceManager.GetObject("select_by_rectangle_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap selected_objects_icon_16 {
            get {
                object obj = ResourceManager.GetObject("selected_objects_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap selected_objects_icon_18 {
            get {
                object obj = ResourceManager.GetObject("selected_objects_icon_18", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap selected_objects_icon_24 {
            get {
                object obj = ResourceManager.GetObject("selected_objects_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap selected_objects_icon_32 {
            get {
                object obj = ResourceManager.GetObject("selected_objects_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap selected_objects_icon_48 {
            get {
                object obj = ResourceManager.GetObject("selected_objects_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] selected_objects_icon_svg {
            get {
                object obj = ResourceManager.GetObject("selected_objects_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackClose_16 {
            get {
                object obj = ResourceManager.GetObject("SisStackClose_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackClose_24 {
            get {
                object obj = ResourceManager.GetObject("SisStackClose_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackClose_32 {
            get {
                object obj = ResourceManager.GetObject("SisStackClose_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackClose_48 {
            get {
                object obj = ResourceManager.GetObject("SisStackClose_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] SisStackClose_svg {
            get {
                object obj = ResourceManager.GetObject("SisStackClose_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackExport_16 {
            get {
                object obj = ResourceManager.GetObject("SisStackExport_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackExport_24 {
            get {
                object obj = ResourceManager.GetObject("SisStackExport_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackExport_32 {
            get {
                object obj = ResourceManager.GetObject("SisStackExport_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackExport_48 {
            get {
                object obj = ResourceManager.GetObject("SisStackExport_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] SisStackExport_svg {
            get {
                object obj = ResourceManager.GetObject("SisStackExport_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackFind_16 {
            get {
                object obj = ResourceManager.GetObject("SisStackFind_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackFind_24 {
            get {
                object obj = ResourceManager.GetObject("SisStackFind_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackFind_32 {
            get {
                object obj = ResourceManager.GetObject("SisStackFind_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackFind_48 {
            get {
                object obj = ResourceManager.GetObject("SisStackFind_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackImport_16 {
            get {
                object obj = ResourceManager.GetObject("SisStackImport_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackImport_24 {
            get {
                object obj = ResourceManager.GetObject("SisStackImport_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackImport_32 {
            get {
                object obj = ResourceManager.GetObject("SisStackImport_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackImport_48 {
            get {
                object obj = ResourceManager.GetObject("SisStackImport_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] SisStackImport_svg {
            get {
                object obj = ResourceManager.GetObject("SisStackImport_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackOpen_16 {
            get {
                object obj = ResourceManager.GetObject("SisStackOpen_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackOpen_24 {
            get {
                object obj = ResourceManager.GetObject("SisStackOpen_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackOpen_32 {
            get {
                object obj = ResourceManager.GetObject("SisStackOpen_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackOpen_48 {
            get {
                object obj = ResourceManager.GetObject("SisStackOpen_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] SisStackOpen_svg {
            get {
                object obj = ResourceManager.GetObject("SisStackOpen_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackSave_16 {
            get {
                object obj = ResourceManager.GetObject("SisStackSave_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackSave_24 {
            get {
                object obj = ResourceManager.GetObject("SisStackSave_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackSave_32 {
            get {
                object obj = ResourceManager.GetObject("SisStackSave_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap SisStackSave_48 {
            get {
                object obj = ResourceManager.GetObject("SisStackSave_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] SisStackSave_svg {
            get {
                object obj = ResourceManager.GetObject("SisStackSave_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap touch_mode_icon_16 {
            get {
                object obj = ResourceManager.GetObject("touch_mode_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap touch_mode_icon_24 {
            get {
                object obj = ResourceManager.GetObject("touch_mode_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap touch_mode_icon_32 {
            get {
                object obj = ResourceManager.GetObject("touch_mode_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap touch_mode_icon_48 {
            get {
                object obj = ResourceManager.GetObject("touch_mode_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] touch_mode_icon_svg {
            get {
                object obj = ResourceManager.GetObject("touch_mode_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap undo_icon_16 {
            get {
                object obj = ResourceManager.GetObject("undo_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap undo_icon_24 {
            get {
                object obj = ResourceManager.GetObject("undo_icon_24", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap undo_icon_32 {
            get {
                object obj = ResourceManager.GetObject("undo_icon_32", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap undo_icon_48 {
            get {
                object obj = ResourceManager.GetObject("undo_icon_48", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Byte[].
        /// </summary>
        public static byte[] undo_icon_svg {
            get {
                object obj = ResourceManager.GetObject("undo_icon_svg", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap ViewerBackground_calnera {
            get {
                object obj = ResourceManager.GetObject("ViewerBackground_calnera", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap Intersect_16x {
            get {
                object obj = ResourceManager.GetObject("Intersect_16x", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap Label_16x {
            get {
                object obj = ResourceManager.GetObject("Label_16x", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap Number_16x {
            get {
                object obj = ResourceManager.GetObject("Number_16x", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap Search_16xMD {
            get {
                object obj = ResourceManager.GetObject("Search_16xMD", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap Union_16x {
            get {
                object obj = ResourceManager.GetObject("Union_16x", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Ressource vom Typ System.Drawing.Bitmap.
        /// </summary>
        public static global::System.Drawing.Bitmap clear_filter_icon_16 {
            get {
                object obj = ResourceManager.GetObject("clear_filter_icon_16", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
