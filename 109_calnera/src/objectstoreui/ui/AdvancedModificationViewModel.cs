/*
 * Backs the advanced object modification dialog. It holds the modifications on offer, the chosen
 * one, and the option values the dialog edits, and each setter raises a change notification only
 * when the value actually changes. The constructor fills a one-entry placeholder list and the
 * inclusion filter choices, so both selections exist from the start. Initialize must then be
 * called with an analyzer to build the full list with statistics text. The text-bound numeric
 * options parse and clamp their input, and ModifyCommand closes the window it is given with a
 * positive dialog result, so the caller can read the chosen values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Vision.Wpf.Controls;
using calnera.objectstore.commands;
using calnera.objectstore.regionmask;
using calnera.objectstoreui;
using calnera.objectstoreui.ui;
using calnera.objectstore.commands.convert;

namespace calnera.objectstoreui.ui;

internal class AdvancedModificationViewModel : PropertyChangedModel
{
	/// <summary>
	/// Names of the three inclusion size filter choices built in the constructor.
	/// </summary>
	public const string INCLUSION_FILTER_ALL = "All";

	public const string INCLUSION_FILTER_SMALLER_EQUALS = "<=";

	public const string INCLUSION_FILTER_LARGER_EQUALS = ">=";

	private string m_header;

	private string m_message;

	private AdvancedModificationOptionItem[] m_modifications;

	private AdvancedModificationOptionItem m_selectedModification;

	private InclusionSizeFilterOptionItem m_selectedInclusionFilter;

	/// <summary>
	/// Inclusion size limit; the InclusionSize setter keeps it at 1 or more.
	/// </summary>
	private long m_inclusionSize = 1L;

	/// <summary>
	/// Pixel count for the morphological options, held between 1 and 255 by the Pixels setter.
	/// </summary>
	private int m_pixels = 1;

	private StructuringElement m_shape;

	/// <summary>
	/// Skeleton lookup table, starting at ThinningK3M until another is chosen.
	/// </summary>
	private SkeletonLUT m_skeleton = SkeletonLUT.ThinningK3M;

	private bool m_performPlaneWise;

	private bool m_createGroups;

	private bool m_mergeOverlappingObjects;

	private bool m_removeOriginalObjects;

	private string m_objectStatisticsString = string.Empty;
	
	/// <summary>
	/// Executed with the dialog window as its parameter; see HandleCloseCommand.
	/// </summary>
	public ICommand ModifyCommand { get; init; }

	/// <summary>
	/// Compared by reference, so assigning a new array always notifies, even if its contents match.
	/// </summary>
	public AdvancedModificationOptionItem[] Modifications
	{
		get
		{
			return m_modifications;
		}
		set
		{
			if (m_modifications != value)
			{
				m_modifications = value;
				OnPropertyChanged("Modifications");
			}
		}
	}

	/// <summary>
	/// Also compared by reference, so picking an item from a rebuilt array counts as a change.
	/// </summary>
	public AdvancedModificationOptionItem SelectedModification
	{
		get
		{
			return m_selectedModification;
		}
		set
		{
			if(m_selectedModification != value)
			{
				m_selectedModification = value;
				OnPropertyChanged("SelectedModification");
			}
		}
	}

	public InclusionSizeFilterOptionItem[] InclusionFilters { get; init; }

	public InclusionSizeFilterOptionItem SelectedInclusionFilter
	{
		get
		{
			return m_selectedInclusionFilter;
		}
		set
		{
			if (m_selectedInclusionFilter != value)
			{
				m_selectedInclusionFilter = value;
				OnPropertyChanged("SelectedInclusionFilter");
			}
		}
	}

	/// <summary>
	/// Numeric form for the caller; InclusionSize is the text-bound form.
	/// </summary>
	public long InclusionSizeAsLong => m_inclusionSize;

	public string InclusionSize
	{
		get
		{
			return m_inclusionSize.ToString();
		}
		// Parsed input is raised to at least 1, e.g. '0' or '-7' become 1 and '40' stays 40. Text
		// that does not parse leaves the value alone but still raises a change, so the bound box
		// re-reads and shows the old number.
		set
		{
			if(long.TryParse(value, out long size))
			{
				// The comparison happens before clamping: with 1 stored, typing '0' differs, so 1
				// is stored again and the notification resets the text to '1'.
				if(m_inclusionSize != size)
				{
					m_inclusionSize = Math.Max(1, size);
					OnPropertyChanged("InclusionSize");
				}
			}
			else
			{
				OnPropertyChanged("InclusionSize");
			}
		}
	}

	public int PixelsAsInt => m_pixels;
	
	public string Pixels
	{
		get
		{
			return m_pixels.ToString();
		}
		// Same pattern as InclusionSize, but clamped to 1..255: '300' gives 255 and '0' gives 1.
		// Text that is not an int, including numbers beyond the int range, keeps the old count and
		// refreshes the box.
		set
		{
			if(int.TryParse(value, out int pixels))
			{
				if(m_pixels != pixels)
				{
					m_pixels = Math.Max(1, Math.Min(255, pixels));
					OnPropertyChanged("Pixels");
				}
			}
			else
			{
				OnPropertyChanged("Pixels");
			}
		}
	}

	public StructuringElement Shape
	{
		get
		{
			return m_shape;
		}
		set
		{
			if (m_shape != value)
			{
				m_shape = value;
				OnPropertyChanged("Shape");
			}
		}
	}

	public SkeletonLUT Skeleton
	{
		get
		{
			return m_skeleton;
		}
		set
		{
			if (m_skeleton != value)
			{
				m_skeleton = value;
				OnPropertyChanged("Skeleton");
			}
		}
	}

	public bool PerformPlaneWise
	{
		get
		{
			return m_performPlaneWise;
		}
		set
		{
			if (m_performPlaneWise != value)
			{
				m_performPlaneWise = value;
				OnPropertyChanged("PerformPlaneWise");
			}
		}
	}

	public bool CreateGroups
	{
		get
		{
			return m_createGroups;
		}
		set
		{
			if (m_createGroups != value)
			{
				m_createGroups = value;
				OnPropertyChanged("CreateGroups");
			}
		}
	}

	public bool MergeOverlappingObjects
	{
		get
		{
			return m_mergeOverlappingObjects;
		}
		set
		{
			if (m_mergeOverlappingObjects != value)
			{
				m_mergeOverlappingObjects = value;
				OnPropertyChanged("MergeOverlappingObjects");
			}
		}
	}

	public bool RemoveOriginalObjects
	{
		get
		{
			return m_removeOriginalObjects;
		}
		set
		{
			if (m_removeOriginalObjects != value)
			{
				m_removeOriginalObjects = value;
				OnPropertyChanged("RemoveOriginalObjects");
			}
		}
	}

	public AdvancedModificationViewModel()
	{
		ModifyCommand = new RelayCommand<System.Windows.Window>(HandleCloseCommand);
		// A single placeholder entry with no header, message or visible options, so that a
		// selection exists before Initialize replaces the list.
		Modifications = new AdvancedModificationOptionItem[]
		{
			new AdvancedModificationOptionItem()
			{
				Name = ResourceStrings.AdvancedModification_FillInclusions_Name,
				Value = AdvancedObjectModification.FillInclusions
			}
		};
		// Assigned through the field, so no change notification is raised during construction.
		this.m_selectedModification = this.Modifications[0];

		// Only the 'All' choice leaves the size entry disabled; the two comparison choices enable
		// it.
		InclusionFilters = new InclusionSizeFilterOptionItem[]
		{
			new InclusionSizeFilterOptionItem()
			{
				Name = INCLUSION_FILTER_ALL,
				IsInclusionSizeEnabled = false,
			},
			new InclusionSizeFilterOptionItem()
			{
				Name = INCLUSION_FILTER_SMALLER_EQUALS,
				IsInclusionSizeEnabled = true
			},
			new InclusionSizeFilterOptionItem()
			{
				Name = INCLUSION_FILTER_LARGER_EQUALS,
				IsInclusionSizeEnabled = true
			}
		};
		// Defaults to the 'All' entry.
		this.m_selectedInclusionFilter = InclusionFilters[0];
	}

	/// <summary>
	/// Replaces the placeholder list with seven modifications and resets the selection and
	/// defaults, using statistics taken from the analyzer.
	/// </summary>
	public void Initialize(ObjectModificationAnalyzer analyzer)
	{
		// Averages the Z extent of every object across all frames. Enumerable.Average throws on an
		// empty sequence, so the analyzer must hold at least one object. Example: sizes 1, 2 and 4
		// give 7/3 ≈ 2.33.
		double averageZPlane = analyzer.ObjectsByFrame.SelectMany((KeyValuePair<int, ObjectWithBounds[]> entry) => entry.Value).Average(bounds => bounds.Bounds.SizeZ);
		// Flat objects default to plane-wise processing: 2.33 is below 3.0, so it is switched on,
		// while an average of exactly 3.0 leaves it off.
		PerformPlaneWise = averageZPlane < 3.0;

		// The resource format string receives, in order, the valid object count, the average Z
		// size and the frame count. The result is appended to each option's message and is the
		// whole message for skeleton extraction.
		string objectStatistics = string.Format(ResourceStrings.AdvancedModification_MessageObjectStatistics, analyzer.ValidObjectCount, averageZPlane, analyzer.FrameCount);
		// Each entry records which controls the dialog shows for it: the inclusion filter for the
		// two inclusion modes, pixels and shape for the four morphological modes, and the skeleton
		// table for skeleton extraction, which alone has no plane-wise option. The create-groups
		// and merge visibility are asked of the modification value itself.
		Modifications = new AdvancedModificationOptionItem[]
		{
			new AdvancedModificationOptionItem()
			{
				Name = ResourceStrings.AdvancedModification_FillInclusions_Name,
				Value = AdvancedObjectModification.FillInclusions,
				Header = ResourceStrings.AdvancedModification_FillInclusions_Header,
				Message = $"{ResourceStrings.AdvancedModification_FillInclusions_Message}\n{objectStatistics}",
				IsInclusionFilterVisible = true,
				IsPerformPlaneWiseVisible = true,
				IsCreateGroupsVisible = AdvancedObjectModification.FillInclusions.ResultsInUnconnectedComponents(),
				IsMergeOverlappingObjectsVisible = AdvancedObjectModification.FillInclusions.ResultsInOverlappingObjects()
			},
			new AdvancedModificationOptionItem()
			{
				Name = ResourceStrings.AdvancedModification_ExtractInclusions_Name,
				Value = AdvancedObjectModification.ExtractInclusions,
				Header = ResourceStrings.AdvancedModification_ExtractInclusions_Header,
				Message = $"{ResourceStrings.AdvancedModification_ExtractInclusions_Message}\n{objectStatistics}",
				IsInclusionFilterVisible = true,
				IsPerformPlaneWiseVisible = true,
				IsCreateGroupsVisible = AdvancedObjectModification.ExtractInclusions.ResultsInUnconnectedComponents(),
				IsMergeOverlappingObjectsVisible = AdvancedObjectModification.ExtractInclusions.ResultsInOverlappingObjects()
			},
			new AdvancedModificationOptionItem()
			{
				Name = ResourceStrings.AdvancedModification_DilateObjects_Name,
				Value = AdvancedObjectModification.DilateObjects,
				Header = ResourceStrings.AdvancedModification_DilateObjects_Header,
				Message = $"{ResourceStrings.AdvancedModification_DilateObjects_Message}\n{objectStatistics}",
				IsPixelsVisible = true,
				IsShapeVisible = true,
				IsPerformPlaneWiseVisible = true,
				IsCreateGroupsVisible = AdvancedObjectModification.DilateObjects.ResultsInUnconnectedComponents(),
				IsMergeOverlappingObjectsVisible = AdvancedObjectModification.DilateObjects.ResultsInOverlappingObjects()
			},
			new AdvancedModificationOptionItem()
			{
				Name = ResourceStrings.AdvancedModification_ErodeObjects_Name,
				Value = AdvancedObjectModification.ErodeObjects,
				Header = ResourceStrings.AdvancedModification_ErodeObjects_Header,
				Message = $"{ResourceStrings.AdvancedModification_ErodeObjects_Message}\n{objectStatistics}",
				IsPixelsVisible = true,
				IsShapeVisible = true,
				IsPerformPlaneWiseVisible = true,
				IsCreateGroupsVisible = AdvancedObjectModification.ErodeObjects.ResultsInUnconnectedComponents(),
				IsMergeOverlappingObjectsVisible = AdvancedObjectModification.ErodeObjects.ResultsInOverlappingObjects()
			},
			new AdvancedModificationOptionItem()
			{
				Name = ResourceStrings.AdvancedModification_CloseObjects_Name,
				Value = AdvancedObjectModification.CloseObjects,
				Header = ResourceStrings.AdvancedModification_CloseObjects_Header,
				Message = $"{ResourceStrings.AdvancedModification_CloseObjects_Message}\n{objectStatistics}",
				IsPixelsVisible = true,
				IsShapeVisible = true,
				IsPerformPlaneWiseVisible = true,
				IsCreateGroupsVisible = AdvancedObjectModification.CloseObjects.ResultsInUnconnectedComponents(),
				IsMergeOverlappingObjectsVisible = AdvancedObjectModification.CloseObjects.ResultsInOverlappingObjects()
			},
			new AdvancedModificationOptionItem()
			{
				Name = ResourceStrings.AdvancedModification_OpenObjects_Name,
				Value = AdvancedObjectModification.OpenObjects,
				Header = ResourceStrings.AdvancedModification_OpenObjects_Header,
				Message = $"{ResourceStrings.AdvancedModification_OpenObjects_Message}\n{objectStatistics}",
				IsPixelsVisible = true,
				IsShapeVisible = true,
				IsPerformPlaneWiseVisible = true,
				IsCreateGroupsVisible = AdvancedObjectModification.OpenObjects.ResultsInUnconnectedComponents(),
				IsMergeOverlappingObjectsVisible = AdvancedObjectModification.OpenObjects.ResultsInOverlappingObjects()
			},
			new AdvancedModificationOptionItem()
			{
				Name = ResourceStrings.AdvancedModification_ExtractSkeleton_Name,
				Value = AdvancedObjectModification.ExtractSkeleton,
				Header = ResourceStrings.AdvancedModification_ExtractSkeleton_Header,
				Message = objectStatistics,
				IsSkeletonVisible = true,
				IsCreateGroupsVisible = AdvancedObjectModification.ExtractSkeleton.ResultsInUnconnectedComponents(),
				IsMergeOverlappingObjectsVisible = AdvancedObjectModification.ExtractSkeleton.ResultsInOverlappingObjects()
			}
		};
		// Goes through the property setter so the view is told of the new first entry, unlike the
		// constructor's direct field assignment.
		this.SelectedModification = this.Modifications[0];
		// Both defaults are switched on each time Initialize runs, overriding any earlier choice.
		this.CreateGroups = true;
		this.RemoveOriginalObjects = true;
	}

	/// <summary>
	/// Setting DialogResult to true makes ShowDialog return true to the caller, and the window is
	/// then closed.
	/// </summary>
	private void HandleCloseCommand(System.Windows.Window window)
	{
		window.DialogResult = true;
		window.Close();
	}
}
