/*
 * Decodes a grid traversal mode: clear bits 1, 2, 4 and 8 mean fromLeft, fromTop, columnsFirst and
 * meander, so the value 0 sets all four to true.
 */
namespace importhandler
{
	class GridMode
	{
		public bool fromTop;
		public bool fromLeft;
		public bool columnsFirst;
		public bool meander;

		public GridMode(int value)
		{
			meander = !((value & 8) == 8);
			columnsFirst = !((value & 4) == 4);
			fromTop = !((value & 2) == 2);
			fromLeft = !((value & 1) == 1);
		}

		public GridMode(bool _fromTop, bool _fromLeft, bool _columnsFirst, bool _meander)
		{
			fromTop = _fromTop;
			fromLeft = _fromLeft;
			meander = _meander;
			columnsFirst = _columnsFirst;
			columnsFirst = _columnsFirst;
		}
	}
}
