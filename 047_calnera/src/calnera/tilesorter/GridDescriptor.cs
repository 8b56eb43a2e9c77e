/*
 * Holds the layout of a grid of equally sized items: item count, rows and columns, overlaps, row
 * and column displacements, rotation and scan order. Public setters route through protected set
 * methods that clamp values, keep linked pairs in step and, unless silent, call
 * onGridParameterChanged once. That call marks the cached grid points stale under m_gridMutex,
 * rebuilds the scan symbol and raises GridParameterChangedEvent. The cache is rebuilt lazily by
 * the next getItemPosition, and calculateItemPosition turns a grid cell into a pixel offset.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace calnera.tilesorter;

public partial class GridDescriptor
{
	/// <summary>
	/// Raised with the descriptor itself after a parameter change, once the cache is flagged stale
	/// and the symbol refreshed.
	/// </summary>
	public delegate void GridParameterChangedEventHandler(GridDescriptor sender);

	private GridParameterChangedEventHandler m_event_GridParameterChanged;

	private int m_itemCount;

	private Size m_itemSize;

	private int m_columns;

	private int m_rows;

	/// <summary>
	/// Upper bound for both overlaps; 0 turns the clamp in setOverlapX and setOverlapY off.
	/// </summary>
	private int m_overlapMax;

	private int m_overlapX;

	private int m_overlapY;

	private bool m_overlapsEqually;

	private int m_rowDisplacement;

	private int m_columnDisplacement;

	/// <summary>
	/// Kept non-negative; both displacements are clamped to plus or minus this value with their
	/// sign kept.
	/// </summary>
	private int m_displacementMax;

	private bool m_displacementsEqually;

	private int m_tileRotation;

	private bool m_useMeanderScan;

	private StartPosition m_startFrom;

	private bool m_iterateColumnsFirst;

	private bool m_firstTileCentered;

	private Image m_symbol;

	private bool m_gridCacheNeedsUpdate;

	private int[,] m_itemGrid;

	/// <summary>
	/// Grid cell per item index, read by getItemPosition and rebuilt by updateGridCache while
	/// m_gridCacheNeedsUpdate is set.
	/// </summary>
	private Point[] m_gridPoints;

	/// <summary>
	/// Guards the dirty flag and the cache reference; the constructor creates it first because
	/// onGridParameterChanged locks it.
	/// </summary>
	private object m_gridMutex;

	public int ItemCount
	{
		get
		{
			return m_itemCount;
		}
		set
		{
			if (m_itemCount != value)
			{
				m_itemCount = value;
				// Starts near square: 10 items give floor(sqrt 10) = 3 columns, and setColumns
				// then derives ceil(10/3) = 4 rows.
				int num = (int)Math.Sqrt(value);
				// Zeroing m_columns keeps setColumns from returning early when the column count is
				// unchanged, so rows are recomputed for the new item count.
				m_columns = 0;
				setColumns(num, silent: true);
				int itemCount = m_itemCount;
				if (m_rows > itemCount)
				{
					setRows(itemCount, silent: true);
				}
				// The inner calls are silent, so this single event covers the whole change.
				onGridParameterChanged();
			}
		}
	}

	public Size ItemSize
	{
		get
		{
			return m_itemSize;
		}
		set
		{
			if (!(m_itemSize != value))
			{
				GC.KeepAlive(this);
				return;
			}
			m_itemSize = value;
			onGridParameterChanged();
		}
	}

	public int Rows
	{
		get
		{
			return m_rows;
		}
		set
		{
			setRows(value, silent: false);
		}
	}

	public int Columns
	{
		get
		{
			return m_columns;
		}
		set
		{
			setColumns(value, silent: false);
		}
	}

	public int OverlapX
	{
		get
		{
			return m_overlapX;
		}
		set
		{
			setOverlapX(value, silent: false);
		}
	}

	public int OverlapY
	{
		get
		{
			return m_overlapY;
		}
		set
		{
			setOverlapY(value, silent: false);
		}
	}

	public bool OverlapsEqually
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_overlapsEqually;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			// Turning the link on copies X into Y; setOverlapY then raises the event itself, and
			// the early return avoids a second one.
			m_overlapsEqually = value;
			if (value)
			{
				int overlapX = m_overlapX;
				if (overlapX != m_overlapY)
				{
					setOverlapY(overlapX, silent: false);
					return;
				}
			}
			onGridParameterChanged();
		}
	}

	public int OverlapMax
	{
		get
		{
			return m_overlapMax;
		}
		set
		{
			// The maximum itself is stored unclamped; only overlaps above it are lowered, and the
			// event fires only if one was.
			m_overlapMax = value;
			bool flag = false;
			if (m_overlapX > value)
			{
				flag = true;
				setOverlapX(value, silent: true);
			}
			int overlapMax = m_overlapMax;
			if (m_overlapY > overlapMax)
			{
				setOverlapY(overlapMax, silent: true);
			}
			else if (!flag)
			{
				return;
			}
			onGridParameterChanged();
		}
	}

	public int RowDisplacement
	{
		get
		{
			return m_rowDisplacement;
		}
		set
		{
			setRowDisplacement(value, silent: false);
		}
	}

	public int ColumnDisplacement
	{
		get
		{
			return m_columnDisplacement;
		}
		set
		{
			setColumnDisplacement(value, silent: false);
		}
	}

	public bool DisplacementsEqually
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_displacementsEqually;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			m_displacementsEqually = value;
			if (value)
			{
				int rowDisplacement = m_rowDisplacement;
				if (rowDisplacement != m_columnDisplacement)
				{
					setColumnDisplacement(rowDisplacement, silent: false);
					return;
				}
			}
			onGridParameterChanged();
		}
	}

	public int DisplacementMax
	{
		get
		{
			return m_displacementMax;
		}
		set
		{
			// A value of -4 is stored as 4, and a row displacement of -7 then becomes -4.
			m_displacementMax = Math.Abs(value);
			bool flag = false;
			int rowDisplacement = m_rowDisplacement;
			int displacementMax = m_displacementMax;
			if (Math.Abs(rowDisplacement) > displacementMax)
			{
				flag = true;
				int displacementMax2 = m_displacementMax;
				setRowDisplacement(Math.Sign(m_rowDisplacement) * displacementMax2, silent: true);
			}
			int displacementMax3 = m_displacementMax;
			int columnDisplacement = m_columnDisplacement;
			if (Math.Abs(columnDisplacement) > displacementMax3)
			{
				int num = Math.Sign(m_columnDisplacement);
				int num2 = m_displacementMax;
				setColumnDisplacement(num * num2, silent: true);
			}
			else if (!flag)
			{
				return;
			}
			onGridParameterChanged();
		}
	}

	public int TileRotation
	{
		get
		{
			return m_tileRotation;
		}
		set
		{
			if (value != m_tileRotation)
			{
				m_tileRotation = value;
				onGridParameterChanged();
			}
		}
	}

	public StartPosition StartFrom
	{
		get
		{
			return m_startFrom;
		}
		set
		{
			if (m_startFrom != value)
			{
				m_startFrom = value;
				onGridParameterChanged();
			}
		}
	}

	public bool StartFromTop
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return (m_startFrom switch
			{
				StartPosition.Top => true, 
				StartPosition.TopLeft => true, 
				_ => false, 
			}) ? true : false;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			// True gives TopLeft or Top and false gives Left or BottomRight, depending on
			// StartFromLeft; the event fires even when the position is unchanged.
			StartPosition startFrom = ((!value) ? ((StartFromLeft ? StartPosition.Left : StartPosition.BottomRight)) : ((!StartFromLeft) ? StartPosition.Top : StartPosition.TopLeft));
			m_startFrom = startFrom;
			onGridParameterChanged();
		}
	}

	public bool StartFromLeft
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return (m_startFrom switch
			{
				StartPosition.Left => true, 
				StartPosition.TopLeft => true, 
				_ => false, 
			}) ? true : false;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			// Chooses TopLeft, Left, Top or BottomRight from the new value and StartFromTop, as
			// the StartFromTop setter does.
			StartPosition startFrom = ((!value) ? ((StartFromTop ? StartPosition.Top : StartPosition.BottomRight)) : ((!StartFromTop) ? StartPosition.Left : StartPosition.TopLeft));
			m_startFrom = startFrom;
			onGridParameterChanged();
		}
	}

	public bool FirstTileCentered
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_firstTileCentered;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			if (m_firstTileCentered != value)
			{
				m_firstTileCentered = value;
				onGridParameterChanged();
			}
		}
	}

	public bool IterateColumnsFirst
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_iterateColumnsFirst;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			if (m_iterateColumnsFirst != value)
			{
				m_iterateColumnsFirst = value;
				onGridParameterChanged();
			}
		}
	}

	public bool UseMeanderScan
	{
		[return: MarshalAs(UnmanagedType.U1)]
		get
		{
			return m_useMeanderScan;
		}
		[param: MarshalAs(UnmanagedType.U1)]
		set
		{
			if (value != m_useMeanderScan)
			{
				m_useMeanderScan = value;
				onGridParameterChanged();
			}
		}
	}

	public Image Symbol
	{
		get
		{
			return m_symbol;
		}
	}

	public event GridParameterChangedEventHandler GridParameterChangedEvent
	{
		[MethodImpl(MethodImplOptions.Synchronized)]
		add
		{
			// Add and remove are serialized on the instance by MethodImplOptions.Synchronized.
			m_event_GridParameterChanged = (GridParameterChangedEventHandler)Delegate.Combine(m_event_GridParameterChanged, value);
			GC.KeepAlive(this);
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		remove
		{
			m_event_GridParameterChanged = (GridParameterChangedEventHandler)Delegate.Remove(m_event_GridParameterChanged, value);
			GC.KeepAlive(this);
		}
	}

	public GridDescriptor(int itemCount, Size itemSize)
	{
		// This must precede the property setters, which reach onGridParameterChanged and lock this
		// object.
		m_gridMutex = new object();
		ItemCount = itemCount;
		ItemSize = itemSize;
		// Overlap may reach the larger item dimension and displacement half of it, so a 64x48 item
		// gives 64 and 32.
		OverlapMax = ((itemSize.Width <= itemSize.Height) ? itemSize.Height : itemSize.Width);
		DisplacementMax = m_overlapMax / 2;
	}

	public void swapRowColumns()
	{
		// With 10 items in 3 columns and 4 rows, setColumns(4) already derives 3 rows. setRows(3)
		// is then a no-op, giving 4 columns by 3 rows and one event.
		int columns = m_columns;
		setColumns(m_rows, silent: true);
		setRows(columns, silent: true);
		onGridParameterChanged();
	}

	/// <param name="itemIdx">Index of the current image.</param>
	/// <returns>Position of the item in the grid.</returns>
	public Point getItemPosition(int itemIdx)
	{
		Point[] array;
		lock (m_gridMutex)
		{
			// The rebuild happens here rather than on each change, so a burst of edits leads to a
			// single rebuild.
			if (m_gridCacheNeedsUpdate)
			{
				updateGridCache();
			}
			array = m_gridPoints;
			if (array == null)
			{
				return Point.Empty;
			}
			if (itemIdx >= array.Length)
			{
				return Point.Empty;
			}
		}
		// Only the array reference is taken under the lock; the pixel position is computed outside
		// it.
		return calculateItemPosition(array[itemIdx]);
	}

	public Point calculateItemPosition(Point gridPoint)
	{
		// The step is tile size minus overlap. Column displacement shifts each row sideways and
		// row displacement shifts each column down. For 100x80 tiles, overlaps 10 and 20, column
		// displacement 5, row displacement 3 and cell (2,1): x = 2*90 + 1*5 = 185 and y = 1*60 +
		// 2*3 = 66.
		int num = m_itemSize.Width - m_overlapX;
		int num2 = m_itemSize.Height - m_overlapY;
		int columnDisplacement = m_columnDisplacement;
		int num3 = gridPoint.Y * columnDisplacement;
		int num4 = gridPoint.X * num + num3;
		int rowDisplacement = m_rowDisplacement;
		int num5 = gridPoint.X * rowDisplacement;
		int num6 = gridPoint.Y * num2 + num5;
		Point result = new Point(num4, num6);
		GC.KeepAlive(this);
		return result;
	}

	/// <summary>
	/// With a horizontal step of 90, x = 130 maps to (130 + 45) / 90 = column 1.
	/// </summary>
	public Point calculateMatchingGridPoint(Point itemPosition)
	{
		int num = m_itemSize.Width - m_overlapX;
		int num2 = m_itemSize.Height - m_overlapY;
		// Adding half a step rounds to the nearest grid cell; the displacement is ignored. When
		// the overlap equals the tile size all cells share one position, so cell 0 is returned.
		int val = (num == 0) ? 0 : (itemPosition.X + num / 2) / num;
		int val2 = (num2 == 0) ? 0 : (itemPosition.Y + num2 / 2) / num2;
		Point result = new Point(val, val2);
		GC.KeepAlive(this);
		return result;
	}

	/// <summary>
	/// Clamps to the item count, then derives columns as ceil(items / rows). setColumns derives
	/// rows back, so the stored rows may differ from the request. With 10 items, 6 rows give 2
	/// columns, which give 5 rows, and setColumns(2) then finds the columns unchanged and stops.
	/// </summary>
	protected void setRows(int val, [MarshalAs(UnmanagedType.U1)] bool silent)
	{
		int itemCount = m_itemCount;
		int num = ((val >= itemCount) ? itemCount : val);
		int num2 = num;
		// An unchanged count raises no event even when not silent; a count of 0 is stored but
		// leaves columns alone and raises none.
		if (num2 == m_rows)
		{
			return;
		}
		m_rows = num2;
		if (num2 == 0)
		{
			return;
		}
		int num3 = ((itemCount % num2 > 0) ? 1 : 0) + itemCount / num2;
		if (num3 <= itemCount)
		{
			setColumns(num3, silent: true);
		}
		if (!silent)
		{
			onGridParameterChanged();
		}
	}

	/// <summary>
	/// Mirrors setRows with the axes swapped; the two call each other until the derived value
	/// matches the stored one.
	/// </summary>
	protected void setColumns(int val, [MarshalAs(UnmanagedType.U1)] bool silent)
	{
		int itemCount = m_itemCount;
		int num = ((val >= itemCount) ? itemCount : val);
		int num2 = num;
		if (num2 == m_columns)
		{
			return;
		}
		m_columns = num2;
		if (num2 == 0)
		{
			return;
		}
		int num3 = ((itemCount % num2 > 0) ? 1 : 0) + itemCount / num2;
		if (num3 <= itemCount)
		{
			setRows(num3, silent: true);
		}
		if (!silent)
		{
			onGridParameterChanged();
		}
	}

	/// <summary>
	/// Caps at m_overlapMax when it is nonzero, with no lower bound. When linked, the mirrored
	/// setOverlapY call returns into setOverlapX, which stops because X already holds the value.
	/// </summary>
	protected void setOverlapX(int val, [MarshalAs(UnmanagedType.U1)] bool silent)
	{
		int num;
		int overlapMax = m_overlapMax;
		if (overlapMax != 0)
		{
			int num2 = ((val >= overlapMax) ? overlapMax : val);
			num = num2;
		}
		else
		{
			num = val;
		}
		int num3 = num;
		if (num3 != m_overlapX)
		{
			m_overlapX = num3;
			if (m_overlapsEqually)
			{
				setOverlapY(num3, silent: true);
			}
			if (!silent)
			{
				onGridParameterChanged();
			}
		}
	}

	protected void setOverlapY(int val, [MarshalAs(UnmanagedType.U1)] bool silent)
	{
		int num;
		int overlapMax = m_overlapMax;
		if (overlapMax != 0)
		{
			int num2 = ((val >= overlapMax) ? overlapMax : val);
			num = num2;
		}
		else
		{
			num = val;
		}
		int num3 = num;
		if (num3 != m_overlapY)
		{
			m_overlapY = num3;
			if (m_overlapsEqually)
			{
				setOverlapX(num3, silent: true);
			}
			if (!silent)
			{
				onGridParameterChanged();
			}
		}
	}

	/// <summary>
	/// Clamps the magnitude and keeps the sign, so with a maximum of 32, -50 becomes -32; when
	/// linked, the column displacement follows silently.
	/// </summary>
	protected void setRowDisplacement(int val, [MarshalAs(UnmanagedType.U1)] bool silent)
	{
		int num = val;
		int displacementMax = m_displacementMax;
		if (Math.Abs(val) > displacementMax)
		{
			int num2 = Math.Sign(val);
			int displacementMax2 = m_displacementMax;
			num = displacementMax2 * num2;
		}
		if (num != m_rowDisplacement)
		{
			m_rowDisplacement = num;
			if (m_displacementsEqually)
			{
				setColumnDisplacement(num, silent: true);
			}
			if (!silent)
			{
				onGridParameterChanged();
			}
		}
	}

	protected void setColumnDisplacement(int val, [MarshalAs(UnmanagedType.U1)] bool silent)
	{
		int num = val;
		int displacementMax = m_displacementMax;
		if (Math.Abs(val) > displacementMax)
		{
			int num2 = Math.Sign(val);
			int displacementMax2 = m_displacementMax;
			num = displacementMax2 * num2;
		}
		if (num != m_columnDisplacement)
		{
			m_columnDisplacement = num;
			if (m_displacementsEqually)
			{
				setRowDisplacement(num, silent: true);
			}
			if (!silent)
			{
				onGridParameterChanged();
			}
		}
	}

	protected void setTileRotation(int val, [MarshalAs(UnmanagedType.U1)] bool silent)
	{
		if (m_tileRotation != val)
		{
			m_tileRotation = val;
			if (!silent)
			{
				onGridParameterChanged();
			}
		}
	}

	protected void onGridParameterChanged()
	{
		// Only the dirty flag is set here; the rebuild waits for getItemPosition.
		lock (m_gridMutex)
		{
			m_gridCacheNeedsUpdate = true;
		}
		updateSymbol();
		// Raised outside the lock, so handlers can call getItemPosition, which takes that lock.
		m_event_GridParameterChanged?.Invoke(this);
	}

	protected void updateSymbol()
	{
		Image image;
		if (m_useMeanderScan)
		{
			image = Resources.MeanderSymbol;
		}
		else
		{
			image = Resources.StraightSymbol;
		}
		// The loaded image stands for a columns-first scan from TopLeft. Row-first order turns it
		// with Rotate90FlipX, and starting from the right or bottom mirrors it; RotateFlip alters
		// the image in place.
		if (!m_iterateColumnsFirst)
		{
			image.RotateFlip(RotateFlipType.Rotate90FlipX);
		}
		if (!StartFromLeft)
		{
			image.RotateFlip(RotateFlipType.RotateNoneFlipX);
		}
		if (!StartFromTop)
		{
			image.RotateFlip(RotateFlipType.RotateNoneFlipY);
		}
		m_symbol = image;
	}
}
