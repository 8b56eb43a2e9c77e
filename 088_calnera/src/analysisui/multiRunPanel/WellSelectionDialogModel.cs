/*
 * Backs a dialog for choosing which wells and fields of a well plate to use, limited to one image
 * type and projection. OnSelectedImageTypeChanged rebuilds the well grid and the field list from
 * the plate's descriptors and carries the previous selection over by name. GetSelectedImageSetIds
 * turns the chosen wells and fields into image ids. IsValid, OkButtonString and InfoText are
 * derived from those ids and the selection lists, which is why the selection setters raise
 * notifications for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.util;
using calnera.ImageAbstraction;
using Vision.Wpf.Controls;

namespace calnera.analysisui.multiRunPanel
{
	class WellSelectionDialogModel : PropertyChangedModel
	{
		private readonly IWellPlateDescriptor m_wellPlateDescriptor;
		private readonly WellImageType[] m_imageTypes;
		private WellImageType m_selectedImageType;
		private string m_pipelineName;
		private List<NamedItem> m_selectedFields = new List<NamedItem>();
		private List<NamedItem> m_selectedWells = new List<NamedItem>();
		private IReadOnlyList<NamedItem> m_fields = Array.Empty<NamedItem>();
		private string m_infoText;
		private IReadOnlyList<WellItem> m_wells = Array.Empty<WellItem>();

		/// <summary>
		/// Fields are assigned before OnSelectedImageTypeChanged because it reads the descriptor
		/// and the selected type; with nothing selected yet, that call ends by selecting only the
		/// first field.
		/// </summary>
		public WellSelectionDialogModel(IWellPlateDescriptor wellPlateDescriptor, WellImageType[] imageTypes, WellImageType selectedImageType)
		{
			m_wellPlateDescriptor = wellPlateDescriptor;
			m_imageTypes = imageTypes;
			m_selectedImageType = selectedImageType;
			WellPlateSize = new DimensionSize(wellPlateDescriptor.Size.Columns, wellPlateDescriptor.Size.Rows);
			OnSelectedImageTypeChanged();
		}

		/// <summary>
		/// The setter compares by reference and also notifies HasFields, which is derived from the
		/// list.
		/// </summary>
		public IReadOnlyList<NamedItem> Fields
		{
			get => m_fields;
			private set
			{
				if (m_fields != value)
				{
					m_fields = value;
					OnPropertyChanged(nameof(Fields));
					OnPropertyChanged(nameof(HasFields));
				}
			}
		}

		public WellImageType[] ImageTypes => m_imageTypes;
		/// <summary>
		/// True only when there is more than one image type to choose from.
		/// </summary>
		public bool HasImagesTypes => m_imageTypes.Length > 1;
		public DimensionSize WellPlateSize { get; }

		public string PipelineName
		{
			get => m_pipelineName;
			set => SetProperty(ref m_pipelineName, value, nameof(PipelineName));
		}

		/// <summary>
		/// Row-major grid of Columns × Rows slots; a slot without an image of the selected type
		/// holds null, which HasEmptyWells reports.
		/// </summary>
		public IReadOnlyList<WellItem> Wells
		{
			get => m_wells;
			private set
			{
				if (m_wells != value)
				{
					m_wells = value;
					OnPropertyChanged(nameof(Wells));
					OnPropertyChanged(nameof(HasEmptyWells));
				}
			}
		}

		/// <summary>
		/// There is no equality check: each assignment notifies and recomputes InfoText, since
		/// IsValid and the OK button text depend on the selection.
		/// </summary>
		public List<NamedItem> SelectedWells
		{
			get => m_selectedWells;
			set
			{
				m_selectedWells = value;
				OnPropertyChanged(nameof(SelectedWells));
				OnPropertyChanged(nameof(IsValid));
				OnPropertyChanged(nameof(OkButtonString));
				UpdateInfoText();
			}
		}

		public List<NamedItem> SelectedFields
		{
			get => m_selectedFields;
			set
			{
				m_selectedFields = value;
				OnPropertyChanged(nameof(SelectedFields));
				OnPropertyChanged(nameof(IsValid));
				OnPropertyChanged(nameof(OkButtonString));
				UpdateInfoText();
			}
		}
		public bool HasEmptyWells => Wells.Any(w => w == null);
		/// <summary>
		/// True only when there is more than one field to choose between.
		/// </summary>
		public bool HasFields => Fields.Count > 1;
		public string InfoText
		{
			get => m_infoText;
			private set => SetProperty(ref m_infoText, value, nameof(InfoText));
		}

		public string OkButtonString => string.Format(Resources.ResourceStrings.WellSelectionDialog_OkButtonString, GetSelectedImageSetIds().Length);
		public bool IsValid => GetSelectedImageSetIds().Length > 0;

		/// <summary>
		/// Backed by WellPreferences.HideEmptyWells rather than by a field of this model.
		/// </summary>
		public bool HideEmptyRowsAndColumns
		{
			get => WellPreferences.HideEmptyWells;
			set
			{
				if (WellPreferences.HideEmptyWells != value)
				{
					WellPreferences.HideEmptyWells = value;

					OnPropertyChanged(nameof(HideEmptyRowsAndColumns));
				}
			}
		}

		public WellImageType SelectedImageType
		{
			get => m_selectedImageType;
			set
			{
				// The grid and the selection are rebuilt before SelectedImageType is notified.
				if (m_selectedImageType != value)
				{
					m_selectedImageType = value;
					OnSelectedImageTypeChanged();
					OnPropertyChanged(nameof(SelectedImageType));
				}
			}
		}

		/// <summary>
		/// Keeps images of the selected type whose well and field are both selected. For example,
		/// wells A1 and B1 with fields 1 and 2 give at most four ids, and fewer when a combination
		/// has no image.
		/// </summary>
		public string[] GetSelectedImageSetIds()
		{
			var wellNames = SelectedWells.Select(well => well.Name).ToHashSet();
			var fieldNames = SelectedFields.Select(field => field.Name).ToHashSet();

			return GetWellsForSelectedImageTypes()
				.Where(well => wellNames.Contains(well.Position.WellName) && fieldNames.Contains(GetFieldName(well)))
				.Select(well => well.ImageId)
				.ToArray();
		}
		private void OnSelectedImageTypeChanged()
		{
			// The selected names are captured first because the setters below replace the
			// selection lists.
			var fieldSelection = m_selectedFields.Select(x => x.Name).ToHashSet();
			var wellSelection = m_selectedWells.Select(x => x.Name).ToHashSet();
			var columns = m_wellPlateDescriptor.Size.Columns;
			var rows = m_wellPlateDescriptor.Size.Rows;
			var numWells = columns * rows;
			var newWells = Enumerable.Repeat<WellItem>(null, numWells).ToList();
			var fieldNumbers = new SortedSet<int>();

			foreach (var well in GetWellsForSelectedImageTypes())
			{
				// The slot index is row-major: with 12 columns, row 1 column 2 maps to 14.
				// Descriptors for other fields of the same well reuse that slot's first WellItem.
				var i = well.Position.Row * columns + well.Position.Column;
				if (newWells[i] == null)
				{
					newWells[i] = new WellItem(well.Position.WellName)
					{
						Color = WellItem.DefaultColor
					};
				}

				var field = GetFieldName(well);
				// Field names are parsed back to numbers so the SortedSet orders them numerically,
				// for example 2 before 10.
				fieldNumbers.Add(int.Parse(field));
			}

			// The selections are emptied before the new Wells and Fields are published, then
			// rebuilt from the new items by name.
			SelectedWells = new();
			Wells = newWells;
			SelectedFields = new();
			Fields = fieldNumbers.Select(f => new NamedItem { Name = f.ToString() }).ToList();

			SelectedWells = Wells
				.Where(x => x != null && wellSelection.Contains(x.Name))
				.ToList<NamedItem>();

			SelectedFields = Fields
				.Where(x => fieldSelection.Contains(x.Name))
				.ToList();

			// When no field carried over, the first field is selected by default; wells get no
			// default.
			if (SelectedFields.Count == 0)
			{
				SelectedFields = Fields
					.Take(1)
					.ToList();
			}
		}

		/// <summary>
		/// Chooses one of four messages by whether exactly one well and/or exactly one field is
		/// selected, using the counts of the selection lists rather than of image ids.
		/// </summary>
		private void UpdateInfoText()
		{
			if (IsValid)
			{
				var singleField = SelectedFields.Count == 1;
				var singleWell = SelectedWells.Count == 1;
				if (singleField && singleWell)
				{
					InfoText = Resources.ResourceStrings.WellSelectionDialog_InfoTextSingleFieldAndWell;
				}
				else if (singleWell)
				{
					InfoText = string.Format(Resources.ResourceStrings.WellSelectionDialog_InfoTextSingleWell, SelectedFields.Count);
				}
				else if (singleField)
				{
					InfoText = string.Format(Resources.ResourceStrings.WellSelectionDialog_InfoTextSingleField, SelectedWells.Count);
				}
				else
				{
					InfoText = string.Format(Resources.ResourceStrings.WellSelectionDialog_InfoText, SelectedWells.Count, SelectedFields.Count);
				}
			}
			else
			{
				InfoText = Resources.ResourceStrings.WellSelectinoDialog_NoValidSelection;
			}
		}


		private IEnumerable<WellDescriptor> GetWellsForSelectedImageTypes()
		{
			// A null type means no filter, so all wells of the plate are used.
			if (m_selectedImageType == null)
				return m_wellPlateDescriptor.Wells;

			return m_wellPlateDescriptor.Wells.Where(well =>
			{
				var pos = well.Position;
				return (pos.ImageType == m_selectedImageType.ImageType && pos.ProjectionType == m_selectedImageType.ProjectionType);
			}
			);
		}

		/// <summary>
		/// Adds one to Position.Field, so Field 0 is named "1"; the factory uses the same names to
		/// match saved fields.
		/// </summary>
		internal static string GetFieldName(WellDescriptor desc)
		{
			return (desc.Position.Field + 1).ToString();
		}
	}
}
