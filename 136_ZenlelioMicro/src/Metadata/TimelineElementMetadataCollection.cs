using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// A Collection of <see cref="TimelineElementMetadata"/>.
	/// </summary>
	public class TimelineElementMetadataCollection : Collection<TimelineElementMetadata>, IXPersistable
	{
		#region Public methods

		/// <summary>
		/// Saves the items to xml.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="st">The <see cref="IXStorage"/>.</param>
		public static void SaveToXml(IEnumerable<TimelineElementMetadata> source, IXStorage st)
		{
			if (source == null)
			{
				throw new ArgumentNullException(nameof(source));
			}
			if (st == null)
			{
				throw new ArgumentNullException(nameof(st));
			}
			// Existing child nodes are removed first, so the storage holds only the given elements
			// afterwards.
			st.RemoveNodes();
			foreach (var tlem in source)
			{
				st.SaveAddElementData("TimelineElement", tlem);
			}
		}


		/// <summary>
		/// Loads items from xml.
		/// </summary>
		/// <param name="target">The target.</param>
		/// <param name="st">The <see cref="IXStorage"/>.</param>
		public static void LoadFromXml(IList<TimelineElementMetadata> target, IXStorage st)
		{
			if (target == null)
			{
				throw new ArgumentNullException(nameof(target));
			}
			if (st == null)
			{
				throw new ArgumentNullException(nameof(st));
			}
			// The target is emptied before loading; on failure it can be left partly filled.
			target.Clear();
			foreach (var tlemStorage in st.GetElements("TimelineElement"))
			{
				var tlem = new TimelineElementMetadata();
				tlem.LoadFromXml(tlemStorage);
				target.Add(tlem);
			}
		}


		/// <summary>
		/// Creates a new collection containing <see cref="TimelineElementMetadata"/> objects chosen by the given <see cref="SubsetBounds"/>.
		/// </summary>
		/// <param name="source">The source.</param>
		/// <param name="bounds">The <see cref="SubsetBounds"/>.</param>
		/// <returns>A new <see cref="IReadOnlyList{TimelineElementMetadata}"/> containing all <see cref="TimelineElementMetadata"/> objects which are included within the given <see cref="SubsetBounds"/>.</returns>
		public static IReadOnlyList<TimelineElementMetadata> CreateSubset(IEnumerable<TimelineElementMetadata> source, SubsetBounds bounds)
		{
			// Reading Bounds creates empty bounds on elements that had none, so this filter
			// changes the source elements.
			return source.Where(x => x.Bounds.IntersectsWith(bounds)).ToArray();
		}


		/// <summary>
		/// Creates a new collection containing Timelinelements describing a subrange of time.
		/// </summary>
		/// <param name="source">The collection to be subsetted.</param>
		/// <param name="startTime">The start time of the subrange.</param>
		/// <param name="duration">The duration of the subrange.</param>
		/// <param name="withLeftNeighbor">Specifies whether to include the Timelineelement closest to the beginning of the subrange.
		/// There will be no left neighbor if there exists a Timelineelement covering the beginning of the range completely.</param>
		/// <param name="withRightNeighbor">Specifies whether to include the Timelineelement closest to the end of the subrange.
		/// There will be no right neighbor if there exists a Timelineelement covering the end of the range completely.</param>
		/// <returns>A new collection describing Timelineelements in a subrange of time.</returns>
		public static List<TimelineElementMetadata> CreateSubset(IEnumerable<TimelineElementMetadata> source, DateTime startTime, TimeSpan duration, bool withLeftNeighbor, bool withRightNeighbor)
		{
			if (source == null) { throw new ArgumentNullException(nameof(source)); }

			// The range is closed at both ends; an element touching only startTime or endTime
			// still counts as in range.
			var endTime = startTime + duration;

			TimelineElementMetadata? leftmostNeighbor = null;
			bool headFits = true;
			TimelineElementMetadata? rightmostNeighbor = null;
			bool tailFits = true;
			// Read only once rightmostNeighbor is set, so the default value is never compared.
			DateTime rightmostNeighborEndTime = default!;

			var result = new List<TimelineElementMetadata>();

			// The source is turned into a list once, so it is enumerated a single time and OrderBy
			// can look up positions.
			var sourceList = source as IReadOnlyList<TimelineElementMetadata> ?? source.ToArray();
			foreach (var timelineElement in sourceList)
			{
				var timelineElementStart = timelineElement.Time;
				var timelineElementEnd = timelineElement.EndTime;

				bool isInRange = timelineElementStart <= endTime && startTime <= timelineElementEnd;

				if (withLeftNeighbor && timelineElementStart <= startTime)
				{
					// The left neighbour is the latest starting element at or before startTime; on
					// equal start times the first one wins.
					if (leftmostNeighbor == null || timelineElementStart > leftmostNeighbor.Time)
					{
						leftmostNeighbor = timelineElement;

						// headFits follows whichever element is chosen now; if the chosen
						// neighbour is already in range it is not added again.
						headFits = isInRange;
					}
				}

				if (withRightNeighbor && timelineElementEnd >= endTime)
				{
					// The right neighbour is the element ending at or after endTime that ends
					// soonest; on equal end times the first one wins.
					if (rightmostNeighbor == null || timelineElementEnd < rightmostNeighborEndTime)
					{
						rightmostNeighbor = timelineElement;
						rightmostNeighborEndTime = timelineElement.EndTime;

						tailFits = isInRange;
					}
				}

				if (isInRange)
				{
					result.Add(timelineElement);
				}
			}

			int count = result.Count;
			// A neighbour is appended only when it is not already in the result, which avoids
			// duplicates; with no candidate the flag stays true.
			if (withLeftNeighbor && !headFits)
			{
				result.Add(leftmostNeighbor!);
			}
			if (withRightNeighbor && !tailFits)
			{
				result.Add(rightmostNeighbor!);
			}

			// Sorting is needed only when neighbours were appended; otherwise the result is
			// already in source order.
			if (result.Count > count)
			{
				OrderBy(result, sourceList);
			}

			return result;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Makes a deep copy of the instance.
		/// </summary>
		/// <returns>Collection containing cloned <see cref="TimelineElementMetadata" />.</returns>
		public TimelineElementMetadataCollection Clone()
		{
			var clone = new TimelineElementMetadataCollection();
			// Each element is cloned, so changes to the copy do not reach this collection.
			foreach (var tlem in this)
			{
				clone.Add(tlem.Clone());
			}
			return clone;
		}


		/// <summary>
		/// Creates a new collection containing <see cref="TimelineElementMetadata"/> objects chosen by the given <see cref="SubsetBounds"/>.
		/// </summary>
		/// <param name="bounds">The <see cref="SubsetBounds"/>.</param>
		/// <returns>A new <see cref="IReadOnlyList{TimelineElementMetadata}"/> containing all <see cref="TimelineElementMetadata"/> objects which are included within the given <see cref="SubsetBounds"/>.</returns>
		public IReadOnlyList<TimelineElementMetadata> CreateSubset(SubsetBounds bounds)
		{
			return CreateSubset(this, bounds);
		}


		/// <summary>
		/// Creates a new collection containing Timelinelements describing a subrange of time.
		/// </summary>
		/// <param name="startTime">The start time of the subrange.</param>
		/// <param name="duration">The duration of the subrange.</param>
		/// <param name="withLeftNeighbor">Specifies whether to include the Timelineelement closest to the beginning of the subrange.
		/// There will be no left neighbor if there exists a Timelineelement covering the beginning of the range completely.</param>
		/// <param name="withRightNeighbor">Specifies whether to include the Timelineelement closest to the end of the subrange.
		/// There will be no right neighbor if there exists a Timelineelement covering the end of the range completely.</param>
		/// <returns>A new collection describing Timelineelements in a subrange of time.</returns>
		public List<TimelineElementMetadata> CreateSubset(DateTime startTime, TimeSpan duration, bool withLeftNeighbor, bool withRightNeighbor)
		{
			return CreateSubset(this, startTime, duration, withLeftNeighbor, withRightNeighbor);
		}


		/// <summary>
		/// Loads items from xml.
		/// </summary>
		/// <param name="st">The <see cref="IXStorage"/>.</param>
		public void LoadFromXml(IXStorage st)
		{
			LoadFromXml(this, st);
		}


		/// <summary>
		/// Saves the items to xml.
		/// </summary>
		/// <param name="st">The <see cref="IXStorage"/>.</param>
		public void SaveToXml(IXStorage st)
		{
			SaveToXml(this, st);
		}

		#endregion

		#region Private methods

		private static void OrderBy<T>(List<T> subList, IReadOnlyList<T> superList)
		{
			// Keys use the type's equality; an object that appears twice keeps its last index.
			var indexOf = new Dictionary<T, int>();
			for (int i = 0; i < superList.Count; i++)
			{
				indexOf[superList[i]] = i;
			}

			subList.Sort((a, b) => indexOf[a].CompareTo(indexOf[b]));
		}

		#endregion
	}
}
