/*
 * Draws a grid cell as a color swatch from the row's string content for the cell's column, or
 * leaves the content undrawn otherwise.
 */
using calnera.gridview;
using calnera.objectstore.features;
using calnera.units;

namespace calnera.objectstoreui.dialog
{
	// a cell renderer for color features
	internal class ColorFeatureCellRenderer : ColorCellRenderer, IFeatureColumnCellRenderer
	{
		private int m_valueIndex;

		public ColorFeatureCellRenderer(int valueIndex)
		{
			m_valueIndex = valueIndex;
		}

		/// <summary>
		/// Color cells have no unit or decimal formatting: the getters report null and -1, and the
		/// setters discard any value.
		/// </summary>
		public UnitItem UnitItem { get => null; set { } }
		public int FixedDecimals { get => -1; set { } }

		public override void RenderContent(CellRenderArgs args)
		{
			var text = args.Row.GetContent(args.Column.Id) as string;

			if (text != null)
			{
				RenderColor(args, text);
			}
		}
	}
}
