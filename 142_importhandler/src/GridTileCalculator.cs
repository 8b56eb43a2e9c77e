/*
 * Places the tiles of a multi-file import on a grid, adding one pixel mapping per import item to
 * the import definition. Run first calls Prepare, which sets up the target scope, the pixel type
 * and an identity channel map. It then walks the grid in the order set by gridMode. Each offset
 * comes from the first item's size minus the overlap, so every tile is treated as that size.
 */
using System.Collections.Generic;

using importexportcore.util;
using calnera.MediaHandler;
using System.Drawing;
using calnera.browser.importexport;

using IEC = calnera.browser.importexport.ImportExportCore;

namespace importhandler
{
	class GridTileCalculator
	{
		public int hTiles;
		public int vTiles;
		public int hOverlap;
		public int vOverlap;
		public GridMode gridMode;

		public ImportProblem importProblem;

		private ImportExportDefinition m_ied;
		private OutputImageLocator m_outputLocator;
		private int[] m_channels;

		/// <summary>
		/// Tracks one grid axis: the current index moves by delta from start towards stop, and both
		/// ends are inclusive.
		/// </summary>
		class Accessor
		{
			public int start;
			public int stop;
			public int delta;
			public int current;
		};

		public void Run()
		{
			Prepare();

			var importList = importProblem.ImportInfoList;
			if (importList == null || importList.Count == 0)
				return;


			// init values
			int width = importList[0].width;
			int height = importList[0].height;
			// The overlap shrinks the step between tiles: with width 512 and hOverlap 32 the x
			// step is 480, so index 2 lands at x 960.
			int deltaX = hOverlap * -1;
			int deltaY = vOverlap * -1;
			int xCount = vTiles;
			int yCount = hTiles;

			Accessor xAccessor = new Accessor();
			Accessor yAccessor = new Accessor();

			bool fromTop = gridMode.fromTop;
			bool fromLeft = gridMode.fromLeft;
			bool columnsFirst = gridMode.columnsFirst;
			bool meander = gridMode.meander;

			// The x index spans hTiles positions and the y index spans vTiles positions; a false
			// fromLeft or fromTop reverses that axis.
			xAccessor.start = fromLeft ? 0 : yCount - 1;
			xAccessor.stop = fromLeft ? yCount - 1 : 0;
			xAccessor.delta = fromLeft ? 1 : -1;
			xAccessor.current = xAccessor.start;

			yAccessor.start = fromTop ? 0 : xCount - 1;
			yAccessor.stop = fromTop ? xCount - 1 : 0;
			yAccessor.delta = fromTop ? 1 : -1;
			yAccessor.current = yAccessor.start;

			// c advances for every item; r advances once c reaches its end.
			Accessor c = (columnsFirst) ? xAccessor : yAccessor;
			Accessor r = (columnsFirst) ? yAccessor : xAccessor;

            foreach (var item in importList) {
                int x = xAccessor.current * (width + deltaX);
                int y = yAccessor.current * (height + deltaY);
                CreatePixelMapping(item, x, y, importProblem.TargetFile.Translation);

				// did we reach the end of current column?
				if ((c.delta > 0 && c.current < c.stop) || (c.delta < 0 && c.current > c.stop)) {
					c.current += c.delta;
				} else {
					// With meander, the inner axis keeps its position and runs back the other way.
					// A 2 by 2 grid from the top left with columnsFirst visits x,y (0,0), (1,0),
					// (1,1), (0,1). Without meander, the inner axis jumps back to start, giving
					// (0,0), (1,0), (0,1), (1,1).
					if (meander) {
						c.delta = c.delta * -1;
						int tmp = c.stop;
						c.stop = c.start;
						c.start = tmp;
					} else {
						c.current = c.start;
					}

					// When the outer axis is also at its end the loop stops, so items beyond
					// hTiles times vTiles get no mapping.
					if ((r.delta > 0 && r.current < r.stop) || (r.delta < 0 && r.current > r.stop))
						r.current += r.delta;
					else
						break;
				}
			}
		}

		private void Prepare()
		{
			m_ied = importProblem.ImportDefinition;
			m_outputLocator = m_ied.Outputs[0];

			if (m_outputLocator.AllScopes.Count == 0) {
				m_outputLocator.AllScopes.Clear();
				MultiFileImport.initDefaultTargetScope(importProblem);
			}

			int targetScope = importProblem.TargetFile.DefaultTargetScope;
			if (importProblem.TargetFile.PixelType == PixelType.Unknown)
				importProblem.TargetFile.PixelType = MultiFileImport.maximumPixelType(importProblem);
			MultiFileImport.overwriteScopeAttributes(importProblem, targetScope);

			//
			// init channel array
			//
			IList<ImportScopeInfo> importList = importProblem.ImportInfoList;
			// Channels map one to one as 0..n-1, using the first item's channel count; an empty
			// list gives no channels.
			ImportScopeInfo firstItem = (importList.Count == 0) ? null : importList[0];
			if (firstItem == null)
				m_channels = new int[0];
			else
				m_channels = new int[firstItem.channels];

			for (int i = 0; i < m_channels.Length; ++i)
				m_channels[i] = i;
		}

		private void CreatePixelMapping(ImportScopeInfo item, int x, int y, Point translation)
		{
			PixelMapping mapping = SingleFileImport.CreateMapping(
				SingleFileImport.GetImageLocator(m_ied, item), item,
				m_outputLocator, 0, 0, m_channels, 0, 0, m_channels,
				importProblem.TargetFile.DefaultTargetScope, translation);

			// The output position is overwritten with the grid offset, shifted by the target
			// translation.
			mapping.Output.X = x + translation.X;
			mapping.Output.Y = y + translation.Y;

			m_ied.Root.Mappings.Add(mapping);
		}
	}
}
