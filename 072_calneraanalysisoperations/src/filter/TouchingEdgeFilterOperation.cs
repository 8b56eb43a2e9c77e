using System;
using System.Collections.Generic;
using System.Xml;

using calnera.ImageAbstraction;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.impl;
using calnera.objectstore;
using calnera.analysis.design;

using Newtonsoft.Json;

namespace calnera.analysisoperations.filter
{
	/// <summary>
	/// Takes the border flags and the cropped input bounds once per run, so each object test only
	/// compares numbers.
	/// </summary>
	internal class TouchingEdgeBorderHelper
	{
		private readonly bool m_checkLeft;
		private readonly bool m_checkRight;
		private readonly bool m_checkTop;
		private readonly bool m_checkBottom;
		private readonly bool m_checkFront;
		private readonly bool m_checkBack;
		private readonly int m_left;
		private readonly int m_right;
		private readonly int m_top;
		private readonly int m_bottom;
		private readonly int m_front;
		private readonly int m_back;

		public TouchingEdgeBorderHelper(TouchingEdgeFilterOperation operation)
		{
			m_checkLeft = operation.IsBorderActive(TouchingEdgeFilterOperation.BorderEdges.Left);
			m_checkRight = operation.IsBorderActive(TouchingEdgeFilterOperation.BorderEdges.Right);
			m_checkTop = operation.IsBorderActive(TouchingEdgeFilterOperation.BorderEdges.Top);
			m_checkBottom = operation.IsBorderActive(TouchingEdgeFilterOperation.BorderEdges.Bottom);
			m_checkFront = operation.IsBorderActive(TouchingEdgeFilterOperation.BorderEdges.FirstPlane);
			m_checkBack = operation.IsBorderActive(TouchingEdgeFilterOperation.BorderEdges.LastPlane);

			// The limits come from the cropped bounds of the first input port, not the full image,
			// so an object touching the crop edge counts as on the border.
			Extent extent = operation.InputPorts[0].Extent;
			var bounds = extent.CroppedBounds;
			m_left = bounds.X1;
			m_right = bounds.X2;
			m_top = bounds.Y1;
			m_bottom = bounds.Y2;
			m_front = bounds.Z1;
			m_back = bounds.Z2;
		}

		/// <summary>
		/// An object is on the border when its bounding box reaches or passes any active edge. For
		/// example, with m_left = 0, an object with Bounds.X1 = 0 matches. With no borders active
		/// this always returns false.
		/// </summary>
		public bool IsOnBorder(StorageObject storageObject)
		{
			if (m_checkLeft && storageObject.Bounds.X1 <= m_left)
			{
				return true;
			}

			if (m_checkRight &&storageObject.Bounds.X2 >= m_right)
			{
				return true;
			}

			if (m_checkTop  && storageObject.Bounds.Y1 <= m_top)
			{
				return true;
			}

			if (m_checkBottom && storageObject.Bounds.Y2 >= m_bottom)
			{
				return true;
			}

			if (m_checkFront && storageObject.Bounds.Z1 <= m_front)
			{
				return true;
			}

			if (m_checkBack && storageObject.Bounds.Z2 >= m_back)
			{
				return true;
			}

			return false;
		}
	}
	
	[Operation("calnera.analysis.volume.TouchingEdgeFilter", Name="Touching Edge Filter", CategoryId="operation.category.volume", HelpId=1061)]
	public class TouchingEdgeFilterOperation : FilterOperationBase
	{
		/// <summary>
		/// Each edge is its own bit so any mix can be stored in one value, e.g. Left | Top = 0b0101
		/// = 5.
		/// </summary>
		[Flags]
		public enum BorderEdges
		{
			None = 0,
			Left = 0b0000_0001,
			Right = 0b0000_0010,
			Top = 0b0000_0100,
			Bottom = 0b0000_1000,
			FirstPlane = 0b0001_0000,
			LastPlane = 0b0010_0000,
		}

		/// <summary>
		/// New operations check the four in-plane sides but not the first or last plane.
		/// </summary>
		private BorderEdges m_borders = BorderEdges.Left | BorderEdges.Right | BorderEdges.Top | BorderEdges.Bottom;

		public TouchingEdgeFilterOperation(OperationDescriptor descriptor)
			: base(descriptor)
		{
			CreateInputPort("Segments", StorageType.Segmentation);
			CreateOutputPort("Segments", StorageType.Segmentation);

			InputPorts[0].SupportedObjectTypes = ObjectTypes.AllSegmentLikeObjects;
		}
		
		public BorderEdges Borders
		{
			get => m_borders;
			// Raises the change event only when the value really differs, so setting the same
			// flags again sends no notification.
			set
			{
				if (m_borders != value)
				{
					m_borders = value;
					OnPropertyChanged("Borders");
				}
			}
		}

		[Scriptable]
		public bool IsLeftActive
		{
			get => IsBorderActive(BorderEdges.Left);
			set => SetBorderActive(BorderEdges.Left, value);
		}

		[Scriptable]
		public bool IsRightActive
		{
			get => IsBorderActive(BorderEdges.Right);
			set => SetBorderActive(BorderEdges.Right, value);
		}
		[Scriptable]
		public bool IsTopActive
		{
			get => IsBorderActive(BorderEdges.Top);
			set => SetBorderActive(BorderEdges.Top, value);
		}

		[Scriptable]
		public bool IsBottomActive
		{
			get => IsBorderActive(BorderEdges.Bottom);
			set => SetBorderActive(BorderEdges.Bottom, value);
		}

		[Scriptable]
		public bool IsFirstPlaneActive
		{
			get => IsBorderActive(BorderEdges.FirstPlane);
			set => SetBorderActive(BorderEdges.FirstPlane, value);
		}
		
		[Scriptable]
		public bool IsLastPlaneActive
		{
			get => IsBorderActive(BorderEdges.LastPlane);
			set => SetBorderActive(BorderEdges.LastPlane, value);
		}

		/// <summary>
		/// True only when every bit in border is set, so a combined value asks whether all of those
		/// edges are active.
		/// </summary>
		public bool IsBorderActive(BorderEdges border)
		{
			return (m_borders & border) == border;
		}

		/// <summary>
		/// Sets or clears just the given bits and leaves the other edges alone; no event fires when
		/// nothing changes.
		/// </summary>
		public void SetBorderActive(BorderEdges border, bool value)
		{
			if (IsBorderActive(border) != value)
			{
				if (value)
				{
					m_borders |= border;
				}
				else
				{
					m_borders &= ~border;
				}
				OnPropertyChanged("Borders");
			}
		}

		protected override OperationResult RunCore(IProgressMonitor monitor)
		{
			var inputObjects = GetInputStorage<ObjectStorage>(0);
			var outputObjects = GetOutputStorage<ObjectStorage>(0);
			// The total of 2 * Count is split across the three sub-monitors below, one Count each.
			monitor.BeginTask("filtering edges", 2 * inputObjects.Count);
			var helper = new TouchingEdgeBorderHelper(this);
			Action<ICollection<StorageObject>, ObjectTagIdentifier, bool, IProgressMonitor> updateObjectsDelegate =
				outputObjects.Update;
			var resHelper = new ObjectStoragePagedHelper(updateObjectsDelegate, m_notResultTag);
			resHelper.Monitor = new SubProgressMonitor(monitor, inputObjects.Count);
			var resHelper1 = new ObjectStoragePagedHelper(updateObjectsDelegate, m_resultTag);
			resHelper1.Monitor = new SubProgressMonitor(monitor, inputObjects.Count);
			// Object updates on the output document are bracketed here, and the finally block
			// always ends them, even when filtering throws.
			AnalysisCore.Site.BeginObjectUpdate(outputObjects.Document, true);

			try
			{
				var selection = new Selection();
				selection.SetParts(ObjectParts.All);
				selection.SetTags(InputPorts[0].GetObjectTags());
				ObjectStorageFilter filter = helper.IsOnBorder;
				// A null tag gives a null action, so objects in that group are not written to the
				// output.
				ObjectStorageAction action0 = m_notResultTag == null ? null : resHelper.Add;
				ObjectStorageAction action1 = m_resultTag == null ? null : resHelper1.Add;
				const string operationName = "filtering edges";
				inputObjects.Filter(new SubProgressMonitor(monitor, inputObjects.Count), selection, filter, action0, action1, operationName);
				// Finish sends objects still held in each paged helper; these calls must follow
				// Filter, or the last objects would be lost.
				resHelper.Finish();
				resHelper1.Finish();
			}
			finally
			{
				AnalysisCore.Site.EndObjectUpdate(outputObjects.Document, true);
			}

			return OperationResult.Ok();
		}
		
		public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
		{
			// Settings that fail to load fall back to a default struct, and since its flags are
			// all false no border is active.
			var settings = LoadJsonSettings(json, errorHandler, () => default(TouchingEdgeSettings));
			m_borders = settings.ToBorderEdges();
		}

		public override void SaveSettings(XmlElement element, SerializationContext context)
		{
			// Borders are saved as JSON text inside the XML element, using the Use* field names
			// instead of the enum bits.
			var settings = new TouchingEdgeSettings(m_borders);
			element.InnerText = JsonConvert.SerializeObject(settings);
		}
	}

	[System.Reflection.Obfuscation]
	struct TouchingEdgeSettings
	{
		/// <summary>
		/// These field names are the JSON keys, so renaming them breaks settings that were already
		/// saved.
		/// </summary>
		public bool UseXMin;
		public bool UseXMax;
		public bool UseYMin;
		public bool UseYMax;
		public bool UseZMin;
		public bool UseZMax;

		public TouchingEdgeSettings(TouchingEdgeFilterOperation.BorderEdges edges)
		{
			UseXMin = edges.HasFlag(TouchingEdgeFilterOperation.BorderEdges.Left);
			UseXMax = edges.HasFlag(TouchingEdgeFilterOperation.BorderEdges.Right);
			UseYMin = edges.HasFlag(TouchingEdgeFilterOperation.BorderEdges.Top);
			UseYMax = edges.HasFlag(TouchingEdgeFilterOperation.BorderEdges.Bottom);
			UseZMin = edges.HasFlag(TouchingEdgeFilterOperation.BorderEdges.FirstPlane);
			UseZMax = edges.HasFlag(TouchingEdgeFilterOperation.BorderEdges.LastPlane);
		}

		public TouchingEdgeFilterOperation.BorderEdges ToBorderEdges()
		{
			TouchingEdgeFilterOperation.BorderEdges edges = TouchingEdgeFilterOperation.BorderEdges.None;
			if (UseXMin)
			{
				edges |= TouchingEdgeFilterOperation.BorderEdges.Left;
			}

			if (UseXMax)
			{
				edges |= TouchingEdgeFilterOperation.BorderEdges.Right;
			}

			if (UseYMin)
			{
				edges |= TouchingEdgeFilterOperation.BorderEdges.Top;
			}

			if (UseYMax)
			{
				edges |= TouchingEdgeFilterOperation.BorderEdges.Bottom;
			}

			if (UseZMin)
			{
				edges |= TouchingEdgeFilterOperation.BorderEdges.FirstPlane;
			}

			if (UseZMax)
			{
				edges |= TouchingEdgeFilterOperation.BorderEdges.LastPlane;
			}

			return edges;
		}
	}
}
