/*
 * Range holds an inclusive integer interval, and ProjectionInfo is a value-type bundle of
 * everything one projection needs: document, source scope and channels, target storage, axis and
 * per-axis ranges. Its bounds properties turn pairs of ranges into rectangles for the plane being
 * projected. Because ProjectionInfo is a struct, every copy is independent.
 */
using calnera.browser;
using calnera.ImageAbstraction;
using System;
using System.Drawing;

namespace projection;

public struct Range
{
	public int Start;

	public int End;

	public Range(int start, int end)
	{
		Start = start;
		End = end;
	}

	/// <summary>
	/// Both ends count, so Start 3 and End 7 give 5.
	/// </summary>
	public uint Size => (uint)(1 + End - Start);
}
public struct ProjectionInfo
{
	private Document m_document;

	private IImage5D m_sourceScope;

	private uint[] m_sourceChannels;

	private ProjectionStorage m_targetStorage;

	private Size m_previewSize;

	private ProjectionAxis m_projectionAxis;

	private Range m_rangeX;

	private Range m_rangeY;

	private Range m_rangeZ;

	private Range m_rangeT;

	private bool m_useMinimumProjection;

	private bool m_fullResolution;

	public Document Document
	{
		get
		{
			return m_document;
		}
		set
		{
			m_document = value;
		}
	}

	public IImage5D SourceScope
	{
		get
		{
			return m_sourceScope;
		}
		set
		{
			m_sourceScope = value;
		}
	}

	public uint[] SourceChannels
	{
		get
		{
			return m_sourceChannels;
		}
		set
		{
			m_sourceChannels = value;
		}
	}

	public ProjectionStorage TargetStorage
	{
		get
		{
			return m_targetStorage;
		}
		set
		{
			m_targetStorage = value;
		}
	}

	public Size PreviewSize
	{
		get
		{
			return m_previewSize;
		}
		set
		{
			m_previewSize = value;
		}
	}

	public ProjectionAxis ProjectionAxis
	{
		get
		{
			return m_projectionAxis;
		}
		set
		{
			m_projectionAxis = value;
		}
	}

	public string ProjectionName
	{
		get
		{
			switch (m_projectionAxis)
			{
			case ProjectionAxis.XYoverZ:
				return "XY over Z";
			case ProjectionAxis.XZoverY:
				return "XZ over Y";
			case ProjectionAxis.YZoverX:
				return "YZ over X";
			case ProjectionAxis.XYoverT:
				return "XY over T";
			case ProjectionAxis.XZoverT:
				return "XZ over T";
			case ProjectionAxis.YZoverT:
				return "YZ over T";
			// Axis values not listed here yield an empty name.
			default:
				return string.Empty;
			}
		}
	}

	public Range RangeX
	{
		get
		{
			return m_rangeX;
		}
		set
		{
			m_rangeX = value;
		}
	}

	public Range RangeY
	{
		get
		{
			return m_rangeY;
		}
		set
		{
			m_rangeY = value;
		}
	}

	public Range RangeZ
	{
		get
		{
			return m_rangeZ;
		}
		set
		{
			m_rangeZ = value;
		}
	}

	public Range RangeT
	{
		get
		{
			return m_rangeT;
		}
		set
		{
			m_rangeT = value;
		}
	}

	public bool UseMinimumProjection
	{
		get
		{
			return m_useMinimumProjection;
		}
		set
		{
			m_useMinimumProjection = value;
		}
	}

	public bool FullResolution
	{
		get
		{
			return m_fullResolution;
		}
		set
		{
			m_fullResolution = value;
		}
	}

	public Rectangle XYBounds
	{
		get
		{
			Range rangeY = m_rangeY;
			Range rangeX = m_rangeX;
			Range rangeY2 = m_rangeY;
			Range rangeX2 = m_rangeX;
			// Inclusive ranges become a width and height; X 10..19 and Y 5..14 give Rectangle(10,
			// 5, 10, 10).
			return new Rectangle(rangeX2.Start, rangeY2.Start, 1 + rangeX.End - rangeX2.Start, 1 + rangeY.End - rangeY2.Start);
		}
	}

	public Rectangle XZBounds
	{
		get
		{
			Range rangeZ = m_rangeZ;
			Range rangeX = m_rangeX;
			Range rangeZ2 = m_rangeZ;
			Range rangeX2 = m_rangeX;
			// Z.Start - 1 turns Z into a zero-based top edge; X 10..19 with Z 1..4 gives left 10,
			// top 0, right 20, bottom 4, a 10x4 rectangle.
			return Rectangle.FromLTRB(rangeX2.Start, rangeZ2.Start - 1, rangeX.End + 1, rangeZ.End);
		}
	}

	public Rectangle YZBounds
	{
		get
		{
			Range rangeZ = m_rangeZ;
			Range rangeY = m_rangeY;
			Range rangeZ2 = m_rangeZ;
			Range rangeY2 = m_rangeY;
			// Same conversion as XZBounds, with the Y range on the horizontal axis.
			return Rectangle.FromLTRB(rangeY2.Start, rangeZ2.Start - 1, rangeY.End + 1, rangeZ.End);
		}
	}
}
