// The cursor files (.cur) of the tools, as their callers name them (TeltaTec.Resources.Cursors). The cursor
// images are not in this code base: every entry of Cursors.resx is the same blank placeholder cursor.
namespace TeltaTec.Resources
{
    public class Cursors
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal Cursors()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("TeltaTec.Resources.Cursors", typeof(Cursors).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture { get; set; }

        public static byte[] arrows_move_diagonal_up_cursor => (byte[])ResourceManager.GetObject("arrows_move_diagonal_up_cursor", Culture);

        public static byte[] hand_closed_cursor => (byte[])ResourceManager.GetObject("hand_closed_cursor", Culture);

        public static byte[] hand_open_cursor => (byte[])ResourceManager.GetObject("hand_open_cursor", Culture);

        public static byte[] rotate_free_cursor => (byte[])ResourceManager.GetObject("rotate_free_cursor", Culture);

        public static byte[] rotate_x_cursor => (byte[])ResourceManager.GetObject("rotate_x_cursor", Culture);

        public static byte[] rotate_y_cursor => (byte[])ResourceManager.GetObject("rotate_y_cursor", Culture);

        public static byte[] rotate_z_cursor => (byte[])ResourceManager.GetObject("rotate_z_cursor", Culture);

        public static byte[] select_add_cursor => (byte[])ResourceManager.GetObject("select_add_cursor", Culture);

        public static byte[] select_default_cursor => (byte[])ResourceManager.GetObject("select_default_cursor", Culture);

        public static byte[] select_invert_cursor => (byte[])ResourceManager.GetObject("select_invert_cursor", Culture);
    }
}
