namespace calnera.objectstoreui.traces.Properties
{
	[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
	[System.Diagnostics.DebuggerNonUserCode]
	internal class Resources
	{
		static System.Resources.ResourceManager resourceMan;
		static System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
				{
					resourceMan = new System.Resources.ResourceManager("calnera.objectstoreui.traces.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static System.Globalization.CultureInfo Culture
		{
			get => resourceCulture;
			set => resourceCulture = value;
		}

		static System.Drawing.Bitmap GetBitmap(string name) => (System.Drawing.Bitmap)ResourceManager.GetObject(name, resourceCulture);
		static byte[] GetBytes(string name) => (byte[])ResourceManager.GetObject(name, resourceCulture);

		internal static System.Drawing.Bitmap add_soma_icon_16 => GetBitmap("add_soma_icon_16");
		internal static System.Drawing.Bitmap add_soma_icon_32 => GetBitmap("add_soma_icon_32");
		internal static System.Drawing.Bitmap clear_selection_icon_16 => GetBitmap("clear_selection_icon_16");
		internal static System.Drawing.Bitmap clear_selection_icon_32 => GetBitmap("clear_selection_icon_32");
		internal static System.Drawing.Bitmap connect_points_icon_16 => GetBitmap("connect_points_icon_16");
		internal static System.Drawing.Bitmap connect_points_icon_32 => GetBitmap("connect_points_icon_32");
		internal static byte[] cursor_add => GetBytes("cursor_add");
		internal static byte[] cursor_cross => GetBytes("cursor_cross");
		internal static byte[] cursor_default => GetBytes("cursor_default");
		internal static byte[] cursor_draw => GetBytes("cursor_draw");
		internal static byte[] cursor_forbidden => GetBytes("cursor_forbidden");
		internal static byte[] cursor_move => GetBytes("cursor_move");
		internal static byte[] cursor_new => GetBytes("cursor_new");
		internal static byte[] cursor_point => GetBytes("cursor_point");
		internal static byte[] cursor_segment => GetBytes("cursor_segment");
		internal static byte[] cursor_target => GetBytes("cursor_target");
		internal static byte[] cursor_wait => GetBytes("cursor_wait");
		internal static System.Drawing.Bitmap delete_points_icon_16 => GetBitmap("delete_points_icon_16");
		internal static System.Drawing.Bitmap delete_points_icon_32 => GetBitmap("delete_points_icon_32");
		internal static System.Drawing.Bitmap draw_trace_icon_16 => GetBitmap("draw_trace_icon_16");
		internal static System.Drawing.Bitmap draw_trace_icon_32 => GetBitmap("draw_trace_icon_32");
		internal static System.Drawing.Bitmap insert_point_icon_16 => GetBitmap("insert_point_icon_16");
		internal static System.Drawing.Bitmap insert_point_icon_32 => GetBitmap("insert_point_icon_32");
		internal static System.Drawing.Bitmap make_primary_icon_16 => GetBitmap("make_primary_icon_16");
		internal static System.Drawing.Bitmap make_primary_icon_32 => GetBitmap("make_primary_icon_32");
		internal static System.Drawing.Bitmap make_root_icon_16 => GetBitmap("make_root_icon_16");
		internal static System.Drawing.Bitmap make_root_icon_32 => GetBitmap("make_root_icon_32");
		internal static System.Drawing.Bitmap new_trace_icon_16 => GetBitmap("new_trace_icon_16");
		internal static System.Drawing.Bitmap new_trace_icon_32 => GetBitmap("new_trace_icon_32");
		internal static System.Drawing.Bitmap pick_point_icon_16 => GetBitmap("pick_point_icon_16");
		internal static System.Drawing.Bitmap pick_point_icon_32 => GetBitmap("pick_point_icon_32");
		internal static System.Drawing.Bitmap redo_edit_icon_16 => GetBitmap("redo_edit_icon_16");
		internal static System.Drawing.Bitmap redo_edit_icon_32 => GetBitmap("redo_edit_icon_32");
		internal static System.Drawing.Bitmap refine_trace_icon_16 => GetBitmap("refine_trace_icon_16");
		internal static System.Drawing.Bitmap refine_trace_icon_32 => GetBitmap("refine_trace_icon_32");
		internal static System.Drawing.Bitmap remove_branch_icon_16 => GetBitmap("remove_branch_icon_16");
		internal static System.Drawing.Bitmap remove_branch_icon_32 => GetBitmap("remove_branch_icon_32");
		internal static System.Drawing.Bitmap remove_point_icon_16 => GetBitmap("remove_point_icon_16");
		internal static System.Drawing.Bitmap remove_point_icon_32 => GetBitmap("remove_point_icon_32");
		internal static System.Drawing.Bitmap remove_point_split_icon_16 => GetBitmap("remove_point_split_icon_16");
		internal static System.Drawing.Bitmap remove_point_split_icon_32 => GetBitmap("remove_point_split_icon_32");
		internal static System.Drawing.Bitmap remove_points_icon_16 => GetBitmap("remove_points_icon_16");
		internal static System.Drawing.Bitmap remove_points_icon_32 => GetBitmap("remove_points_icon_32");
		internal static System.Drawing.Bitmap select_edge_icon_16 => GetBitmap("select_edge_icon_16");
		internal static System.Drawing.Bitmap select_edge_icon_32 => GetBitmap("select_edge_icon_32");
		internal static System.Drawing.Bitmap selected_objects_icon_16 => GetBitmap("selected_objects_icon_16");
		internal static System.Drawing.Bitmap selected_objects_icon_32 => GetBitmap("selected_objects_icon_32");
		internal static System.Drawing.Bitmap semantic_type_icon_16 => GetBitmap("semantic_type_icon_16");
		internal static System.Drawing.Bitmap semantic_type_icon_32 => GetBitmap("semantic_type_icon_32");
		internal static System.Drawing.Bitmap simplify_trace_icon_16 => GetBitmap("simplify_trace_icon_16");
		internal static System.Drawing.Bitmap simplify_trace_icon_32 => GetBitmap("simplify_trace_icon_32");
		internal static System.Drawing.Bitmap smart_draw_icon_16 => GetBitmap("smart_draw_icon_16");
		internal static System.Drawing.Bitmap smart_draw_icon_32 => GetBitmap("smart_draw_icon_32");
		internal static System.Drawing.Bitmap split_trace_icon_16 => GetBitmap("split_trace_icon_16");
		internal static System.Drawing.Bitmap split_trace_icon_32 => GetBitmap("split_trace_icon_32");
		internal static System.Drawing.Bitmap trace_tool_icon_16 => GetBitmap("trace_tool_icon_16");
		internal static System.Drawing.Bitmap trace_tool_icon_24 => GetBitmap("trace_tool_icon_24");
		internal static System.Drawing.Bitmap trace_tool_icon_32 => GetBitmap("trace_tool_icon_32");
		internal static System.Drawing.Bitmap trace_tool_icon_48 => GetBitmap("trace_tool_icon_48");
		internal static byte[] trace_tool_icon_svg => GetBytes("trace_tool_icon_svg");
		internal static System.Drawing.Bitmap undo_edit_icon_16 => GetBitmap("undo_edit_icon_16");
		internal static System.Drawing.Bitmap undo_edit_icon_32 => GetBitmap("undo_edit_icon_32");
	}
}
