/*
 * Maps between one merged "total t" axis and per-block t indices, where planes from several blocks
 * are laid end to end along total t. The axis is a list of items in total t order. A simple item
 * is a run of one block's planes starting at OffsetT in that block. An iteration item repeats its
 * children's chunks in order until its SizeT is used up. Add grows the list as planes arrive: a
 * private leaf cursor lets it extend a repeating pattern, and a block-size list records each
 * block's plane count. Only BIndex and SizeT are stored in XML; the private constructor rebuilds
 * StartT, OffsetT and iteration counts from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Extensions.Logging;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Top-level items lie end to end from total t 0, so each StartT equals the previous item's
    /// StartT plus SizeT.
    /// </summary>
    public class MultiBlockGroupingMergedTotalT : MultiBlockGrouping, IMultiBlockGroupingMergedTotalT
	{
		#region static variables

		/// <summary>
		/// Logger for this class.
		/// </summary>
		private static readonly ILogger Log = new Logger( typeof( MultiBlockGroupingMergedTotalT ) );

		#endregion

		/// <summary>
		/// a class describing the info of 4-dimensional blocks where t-dimension is already been merged
		/// in these blocks there are two types of elements:
		///     1- simple Block element, which just contains the info of start index related to the original containers, 
		///                              size of original container in t dimension and its own t dimension
		///     2- iteration block, which may contains any kind of iteration or simple block elements if there is an iteration needed in its t dimension
		/// </summary>
		private class MbGrpMergedTotalTInfoItem
		{
			/// <summary>
			/// Holds the chunks of one iteration in order; an item with no children is a simple
			/// block.
			/// </summary>
			private List<MbGrpMergedTotalTInfoItem> children = new List<MbGrpMergedTotalTInfoItem>();

			/// <summary>
			/// The Guid lets a clone keep the same identity, so the copy constructor can find the
			/// cursor again in the cloned tree.
			/// </summary>
			public MbGrpMergedTotalTInfoItem()
			{
				Id = Guid.NewGuid();
			}

			/// <summary>
			/// For an iteration item, this is its first child's block index; EndBlockIndex is its
			/// last child's end block index.
			/// </summary>
			public int StartBlockIndex { get; set; }
			
			public int EndBlockIndex { get; set; }

			/// <summary>
			/// The t index that this block starts in the merged total t.
			/// </summary>
			public int StartT { get; set; }

			/// <summary>
			/// The holding size in total t in this block. 
			/// </summary>
			public int SizeT { get; set; }

			/// <summary>
			/// If this block is a iteration block then this element shows the amount of the offset
			/// from the actual blocktotalt
			/// </summary>
			public int OffsetT { get; set; }

			/// <summary>
			/// If this block is an iteration block then this is the size of that iteration.. 1 for single block
			/// </summary>
			public int IterationSizeT { get; set; }

			/// <summary>
			/// The number of complete iterations along t the original block has in this total t block.
			/// </summary>
			public int FullIterationCount { get; set; }

			/// <summary>
			/// The current iteration index in iteration process. The block is iterating on its children n times where n = FullIterationCount.
			/// </summary>
			public int IterationCounter { get; set; }

			/// <summary>
			/// The identifier of the block.
			/// </summary>
			public Guid Id { get; private set; }

			/// <summary>
			/// IterationSizeT of an iteration item is the sum of these children's SizeT values.
			/// </summary>
			public List<MbGrpMergedTotalTInfoItem> Children
			{
				get { return children; }
			}

			/// <summary>
			/// finds the first item in the children inside its children of this item and will reset the iteration if neccessary
			/// </summary>
			public MbGrpMergedTotalTInfoItem GetFirstChild(bool resetCounter)
			{
				// A reset starts the walk at each level on the path over, so Next counts full
				// iterations from zero again.
				if (resetCounter)
				{
					IterationCounter = 0;
				}

				int count = Children.Count;
				if (count == 0)
				{
					// A simple block is its own first leaf, so the result is always an item
					// without children.
					return this;
				}
				else
				{
					return Children[0].GetFirstChild(resetCounter);
				}
			}

			/// <summary>
			/// Checks if the given item exists in this item or not
			/// </summary>
			public bool HasChild(MbGrpMergedTotalTInfoItem child)
			{
				// Depth-first search by reference, so a clone never matches the item it was cloned
				// from.
				int count = Children.Count;
				for (int i = 0; i < count; i++)
				{
					MbGrpMergedTotalTInfoItem childItem = Children[i];
					if (childItem == child)
					{
						return true;
					}
					else
					{
						if (childItem.HasChild(child))
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Finds the item that follows the current child. When the last child is reached, the iteration
			/// starts over with the first child until all full iterations are done; then null is returned.
			/// </summary>
			public MbGrpMergedTotalTInfoItem Next(MbGrpMergedTotalTInfoItem current)
			{
				// When current is a leaf of this item, its own loop finds nothing and it returns
				// null, which makes the caller move on to the next sibling or wrap around.
				int count = children.Count;
				for (int i = 0; i < count; i++)
				{
					MbGrpMergedTotalTInfoItem item = Children[i];
					if (current == item || item.HasChild(current))
					{
						MbGrpMergedTotalTInfoItem anItem = item.Next(current);
						if (anItem != null)
						{
							return anItem;
						}
						else
						{
							if (i < count - 1)
							{
								return Children[i + 1].GetFirstChild(true);
							}
							// After the last child, the counter decides whether another full pass
							// fits: with FullIterationCount 2, the first wrap returns child 0
							// again and the second returns null, so the parent advances.
							IterationCounter++;
							if (IterationCounter < FullIterationCount)
							{
								return Children[0].GetFirstChild(true);
							}
							return null;
						}
					}
				}
				return null;
			}

			/// <summary>
			/// clones this item
			/// </summary>
			public MbGrpMergedTotalTInfoItem Clone()
			{
				// The Id is copied on purpose, so that FindItemById can match the clone.
				MbGrpMergedTotalTInfoItem newItem = new MbGrpMergedTotalTInfoItem()
				{
					StartBlockIndex = StartBlockIndex,
					EndBlockIndex = EndBlockIndex,
					StartT = StartT,
					SizeT = SizeT,
					IterationSizeT = IterationSizeT,				
					OffsetT = OffsetT,					
					FullIterationCount = FullIterationCount,
					IterationCounter = IterationCounter,
					Id = Id
				};
				foreach (var aItem in Children)
				{
					newItem.Children.Add(aItem.Clone());
				}
				return newItem;
			}
		}

		/// <summary>
		/// The list of child items that make up this multiblock. Each child item represents the blocks of memory
		/// that make up a contiguous region of total t space.
		/// </summary>
		private List<MbGrpMergedTotalTInfoItem> listOfMergedTotalTItems;
		
		/// <summary>
		/// Contains the total t index at which each block starts.
		/// </summary>
		private List<int> cumulativeBlockSizeT;

		/// <summary>
		/// The leaf chunk inside the last item that the most recent Add filled. When it is null,
		/// the next Add cannot continue a repeating pattern and goes through FindExistingBlockInfo
		/// instead.
		/// </summary>
		private MbGrpMergedTotalTInfoItem currentIterationItem;

		/// <summary>
		/// Creates and initializes a new instance of the <see cref="MultiBlockGroupingMergedTotalT" />
		/// class.
		/// </summary>
		public MultiBlockGroupingMergedTotalT()
			: this( new List<MbGrpMergedTotalTInfoItem>() )
		{
		}

		/// <summary>
		/// copy constructor
		/// </summary>
		public MultiBlockGroupingMergedTotalT( MultiBlockGroupingMergedTotalT other )
		{
			// The items are deep-cloned, so Add on the copy changes neither the source tree nor
			// its counters.
			listOfMergedTotalTItems = new List<MbGrpMergedTotalTInfoItem>();
			cumulativeBlockSizeT = new List<int>();
			cumulativeBlockSizeT.AddRange( other.cumulativeBlockSizeT );
			foreach ( var aItem in other.listOfMergedTotalTItems )
			{
				listOfMergedTotalTItems.Add( aItem.Clone() );
			}
			if ( other.currentIterationItem != null )
			{
				// FindItemById only looks at leaves; that is enough here because the cursor is
				// only ever set from GetFirstChild or Next results, and both return leaves.
				this.currentIterationItem = FindItemById( listOfMergedTotalTItems, other.currentIterationItem.Id );
			}
		}

		/// <summary>
		/// Creates and initializes a new instance of the <see cref="MultiBlockGroupingMergedTotalT" />
		/// class using the specified child items.
		/// </summary>
		/// <param name="listOfTBlocks">A <see cref="IList{T}" />, which contains the block items
		/// to be used by this multi container.</param>
		private MultiBlockGroupingMergedTotalT( IList<MbGrpMergedTotalTInfoItem> listOfTBlocks )
		{
			listOfMergedTotalTItems = new List<MbGrpMergedTotalTInfoItem>();
			cumulativeBlockSizeT = new List<int>();
			// updateOffset is true at the top level, so each block's plane count in
			// cumulativeBlockSizeT ends up as the total of its planes across all items.
			UpdateInfo( listOfMergedTotalTItems, listOfTBlocks, cumulativeBlockSizeT, 0, true );
		}

		/// <summary>
		/// Gets the maximum number of planes in the dimensions described by this grouping.
		/// </summary>
		public int TotalTMax
		{
			get
			{
				// An empty grouping still reports 1 plane.
				var count = this.listOfMergedTotalTItems.Count;
				if ( count == 0 )
				{
					return 1;
				}
				// The items are contiguous and sorted, so the last item's end is the total length.
				return this.listOfMergedTotalTItems[count - 1].StartT + this.listOfMergedTotalTItems[count - 1].SizeT;
			}
		}


		public static MultiBlockGroupingMergedTotalT LoadFromXml( IXStorage st )
		{
			var childItems = new List<MbGrpMergedTotalTInfoItem>();
			// Only BIndex, SizeT and nesting are read here; the constructor derives all other
			// fields.
			LoadChildrenFromXml( st, childItems );
			return new MultiBlockGroupingMergedTotalT( childItems );
		}

		/// <summary>
		/// sizeT is the block's new total plane count. Only the growth since the last call is
		/// added: a block holding 4 planes that is updated to 6 gets Add(block, 2). Shrinking or no
		/// change makes a difference of 0 or less, which Add ignores.
		/// </summary>
		public void Update( int blockIndex, int sizeT )
		{
			if ( blockIndex < 0 )
			{
				return;
			}

			if ( blockIndex >= this.cumulativeBlockSizeT.Count )
			{
				this.Add( blockIndex, sizeT );
				return;
			}

			// The block is already within the size list, so only the planes beyond its recorded
			// count are new.
			this.Add( blockIndex, sizeT - this.cumulativeBlockSizeT[blockIndex] );
		}

		public void Add( int blockIndex, int sizeT )
		{
			// Negative block indices and non-positive sizes change nothing.
			if ( blockIndex < 0 || sizeT <= 0 )
			{
				return;
			}

			// Pads with zeros so the block index can be used directly in the size list below.
			EnsureListIsLongEnough( this.cumulativeBlockSizeT, blockIndex );

			var lastItem = (MbGrpMergedTotalTInfoItem)null;
			var listCount = this.listOfMergedTotalTItems.Count;
			if ( listCount > 0 )
			{
				lastItem = this.listOfMergedTotalTItems[ listCount - 1 ];
			}
			if ( lastItem == null )
			{
				AddSingleBlockItem( blockIndex, sizeT, null );
				return;
			}

			// The last item repeats and a cursor exists, so first try to treat these planes as the
			// next chunk of that pattern.
			if ( lastItem.Children.Count > 0 && currentIterationItem != null )
			{
				var expectedChild = GetExpectedIteratedChild( lastItem );
				if ( expectedChild == null )
				{
					Log.WarnFormat( "{0}(): expectedChild is null!", nameof( Add ) );
					AddSingleBlockItem( blockIndex, sizeT, lastItem );
					return;
				}
				// These planes come from another block than the pattern expects, so the pattern
				// ends and a simple item follows it.
				if ( expectedChild.StartBlockIndex != blockIndex )
				{
					AddSingleBlockItem( blockIndex, sizeT, lastItem );
					return;
				}
				// A chunk larger than the pattern's chunk for that block cannot be part of it.
				// With a single child there is no pattern to break, so any size is taken.
				if ( lastItem.Children.Count > 1 && expectedChild.SizeT < sizeT )
				{
					AddSingleBlockItem( blockIndex, sizeT, lastItem );
					return;
				}
				// Only the parent's SizeT grows; the child's SizeT stays the per-iteration chunk
				// size, so the lookups keep dividing by the same IterationSizeT.
				lastItem.SizeT += sizeT;
				this.cumulativeBlockSizeT[blockIndex] += sizeT;
				// A smaller chunk leaves a partial iteration. Clearing the cursor makes the next
				// Add skip this branch, and FindExistingBlockInfo then rejects the item because
				// SizeT is no longer a multiple of IterationSizeT.
				if ( lastItem.Children.Count > 1 && ( expectedChild.SizeT != sizeT ) )
				{
					//After updating the chunk is fully filled do not go to the next iteration item
					this.currentIterationItem = null;
				}
				else
				{
					this.currentIterationItem = expectedChild;
				}
				return;
			}

			// Otherwise, look for an earlier run that started with this block and this chunk size,
			// so the run from there to the end can be folded into a new repeating item.
			int existingFirstItemIndex = FindExistingBlockInfo( blockIndex, sizeT );

			if ( existingFirstItemIndex < 0 )
			{
				AddSingleBlockItem( blockIndex, sizeT, lastItem );
				return;
			}

			// Example: after Add(0,2) and Add(1,3) the items are B0 at total t 0 with size 2 and
			// B1 at total t 2 with size 3. Add(0,2) folds both into one item with IterationSizeT 5
			// and SizeT 7, and the new planes become the first chunk of the second iteration.
			var newItem = new MbGrpMergedTotalTInfoItem();
			newItem.StartBlockIndex = blockIndex;
			// FindExistingBlockInfo has checked that block indices rise along the run, so the last
			// item has the highest end block.
			newItem.EndBlockIndex = lastItem.EndBlockIndex;
			newItem.StartT = this.listOfMergedTotalTItems[existingFirstItemIndex].StartT;
			int totalIterationSize = 0;
			for ( int i = existingFirstItemIndex; i < listCount; i++ )
			{
				var child = this.listOfMergedTotalTItems[i].Clone();
				if ( child.Children.Count > 0 )
				{
					// Nested iteration items are walked again by Next, so their counters restart
					// and their full-iteration count is derived from their current size.
					ResetIterationCounter( child );
					child.FullIterationCount = child.SizeT / child.IterationSizeT;
				}
				// Children's StartT values are relative to the start of one iteration of the new
				// parent, as the lookups expect.
				child.StartT -= newItem.StartT;
				totalIterationSize += child.SizeT;
				newItem.Children.Add( child );
			}

			newItem.IterationSizeT = totalIterationSize;
			newItem.SizeT = totalIterationSize + sizeT;

			// Removed from the back so the indices of items not yet removed stay valid.
			for ( int i = listCount - 1; i >= existingFirstItemIndex; i-- )
			{
				this.listOfMergedTotalTItems.RemoveAt( i );
			}
			// The cursor points at the first leaf, which is the chunk these planes just filled, so
			// the next Add expects the second chunk.
			this.currentIterationItem = newItem.GetFirstChild( true );
			this.cumulativeBlockSizeT[blockIndex] += sizeT;
			this.listOfMergedTotalTItems.Add( newItem );
		}

		public Tuple<int, int> GetBTIndexFromTotalT( int totalTIndex )
		{
			int count = this.listOfMergedTotalTItems.Count;
			// Returns a pair of block index and t within that block, or null when the index lies
			// outside every item.
			for ( int i = 0; i < count; i++ )
			{
				var item = this.listOfMergedTotalTItems[i];
				if ( totalTIndex < item.StartT )
				{
					return null;
				}
				if ( totalTIndex >= item.StartT && totalTIndex < item.StartT + item.SizeT )
				{
					int childCount = item.Children.Count;
					if ( childCount == 0 )
					{
						// Example: an item for block 1 with StartT 2, SizeT 3 and OffsetT 0 maps
						// total t 4 to block 1, t 2.
						return new Tuple<int, int>( item.StartBlockIndex, item.OffsetT + totalTIndex - item.StartT );
					}
					else
					{
						// Splits the position inside the item into full iterations and a position
						// inside one iteration. With the item from Add (IterationSizeT 5) and
						// total t 7, that is 1 iteration and position 2, which falls into the
						// block 1 chunk and gives block 1, t 3.
						int iterationRemains = totalTIndex - item.StartT;
						int iterationRemains1 = iterationRemains % item.IterationSizeT;
						int iterationCount = ( iterationRemains - iterationRemains1 ) / item.IterationSizeT;
						return GetBTIndexFromTotalTInsideChildren( item, iterationRemains1, iterationCount );
					}
				}
			}
			return null;
		}

		public int GetTotalTFromBTIndex( int blockIndex, int timeIndex )
		{
			int count = this.listOfMergedTotalTItems.Count;
			for ( int i = 0; i < count; i++ )
			{
				MbGrpMergedTotalTInfoItem item = this.listOfMergedTotalTItems[i];
				// Only items whose block range covers the block can hold the plane. Items are
				// tried in total t order, and the first match is returned.
				if ( item.StartBlockIndex <= blockIndex && item.EndBlockIndex >= blockIndex )
				{
					int childCount = item.Children.Count;
					if ( childCount == 0 )
					{
						int startIndex = item.OffsetT;
						int endIndex = item.OffsetT + item.SizeT - 1;
						if ( timeIndex >= startIndex && timeIndex <= endIndex )
						{
							return item.StartT + ( timeIndex - item.OffsetT );
						}
					}
					else
					{
						int iterationRemains1 = item.SizeT % item.IterationSizeT;
						int iterationCount = ( item.SizeT - iterationRemains1 ) / item.IterationSizeT;
						// The whole item is offered as available (StartT plus SizeT minus StartT
						// is SizeT), so all of its iterations, including a partial last one,
						// count.
						Pair<int, int> result = GetParentNeededIteration( item, blockIndex, timeIndex, 0, item.StartT + item.SizeT );
						if ( result != null )
						{
							return result.First;
						}
					}
				}
			}
			return -1;
		}

		public MultiBlockGroupingMergedTotalT CreateSubset( IList<int> blockIndices )
		{
			var childrenElements = new List<MbGrpMergedTotalTInfoItem>();
			var listCount = this.listOfMergedTotalTItems.Count;
			for ( int i = 0; i < listCount; ++i )
			{
				var item = this.listOfMergedTotalTItems[i];
				var childrenCount = item.Children.Count;
				if ( childrenCount <= 0 )
				{
					// The block is renumbered to its position in blockIndices; blocks not listed
					// are dropped.
					int newBlockIndex = blockIndices.IndexOf( item.StartBlockIndex );
					if ( newBlockIndex >= 0 )
					{
						childrenElements.Add( new MbGrpMergedTotalTInfoItem()
						{
							StartBlockIndex = newBlockIndex,
							SizeT = item.SizeT
						} );
					}
				}
				else
				{
					// An iteration item with no kept block comes back with SizeT 0 and is skipped.
					var newIterationItem = CreateSubsetIterationBlock( item, blockIndices );
					if ( newIterationItem.SizeT > 0 )
					{
						childrenElements.Add( newIterationItem );
					}
				}
			}
			// The subset items are in stored form, so the constructor recomputes StartT and
			// offsets for the new, shorter axis.
			return new MultiBlockGroupingMergedTotalT( childrenElements );
		}

		public void WriteToXml( XmlWriter xmlWriter )
		{
			// The format is MergedTBlock elements carrying BIndex and SizeT attributes, with
			// iteration chunks nested under Children; LoadChildrenFromXml reads the same shape.
			xmlWriter.WriteStartElement( "MergedTotalT" );
			WriteElementsToXml( xmlWriter, this.listOfMergedTotalTItems );
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Returns the number of planes recorded for the block so far, or -1 for an unknown block.
		/// </summary>
		public int GetCummulativeSizeT( int blockIndex )
		{
			if ( blockIndex >= 0 && blockIndex < this.cumulativeBlockSizeT.Count )
			{
				return this.cumulativeBlockSizeT[blockIndex];
			}
			return -1;
		}

		private static void WriteElementsToXml( XmlWriter xmlWriter, List<MbGrpMergedTotalTInfoItem> elements )
		{
			foreach ( var element in elements )
			{
				xmlWriter.WriteStartElement( "MergedTBlock" );
				xmlWriter.WriteAttributeString( "BIndex", element.StartBlockIndex.ToString() );
				xmlWriter.WriteAttributeString( "SizeT", element.SizeT.ToString() );
				if ( element.Children.Count > 0 )
				{
					xmlWriter.WriteStartElement( "Children" );
					WriteElementsToXml( xmlWriter, element.Children );
					xmlWriter.WriteEndElement();
				}
				xmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// Builds the stored form of an iteration item with only the kept blocks. Each kept chunk
		/// is multiplied by the number of full iterations, and its share of the partial last
		/// iteration is added. A result with no children has SizeT 0.
		/// </summary>
		private static MbGrpMergedTotalTInfoItem CreateSubsetIterationBlock( MbGrpMergedTotalTInfoItem originalBlock, IList<int> blockIndices )
		{

			var iterationItem = new MbGrpMergedTotalTInfoItem();

			int childrenCount = originalBlock.Children.Count;
			int addedChildrenIterationSize = 0;
			int addedChildrenTotalSize = 0;

			// remainsFromIteration is how much of the last, partial iteration is still to hand out
			// to the children in order.
			int remainsFromIteration = originalBlock.SizeT % originalBlock.IterationSizeT;
			int iterationCount = ( originalBlock.SizeT - remainsFromIteration ) / originalBlock.IterationSizeT;
			for ( int i = 0; i < childrenCount; ++i )
			{
				var child = originalBlock.Children[i];
				var childrenCount1 = child.Children.Count;
				if ( childrenCount1 <= 0 )
				{
					int newBlockIndex = blockIndices.IndexOf( child.StartBlockIndex );
					if ( newBlockIndex >= 0 )
					{
						addedChildrenTotalSize += child.SizeT;
						iterationItem.Children.Add( new MbGrpMergedTotalTInfoItem()
						{
							StartBlockIndex = newBlockIndex,
							SizeT = child.SizeT
						} );
						// A kept child gets the part of the partial iteration that reaches it,
						// capped at its own chunk size.
						if ( remainsFromIteration > 0 )
						{
							if ( child.SizeT >= remainsFromIteration )
							{
								addedChildrenIterationSize += remainsFromIteration;
							}
							else
							{
								addedChildrenIterationSize += child.SizeT;
							}
						}
					}
				}
				else
				{
					var newChild = CreateSubsetIterationBlock( child, blockIndices );
					if ( newChild.SizeT > 0 )
					{
						addedChildrenTotalSize += newChild.SizeT;
						if ( remainsFromIteration > 0 )
						{
							if ( newChild.SizeT >= remainsFromIteration )
							{
								addedChildrenIterationSize += remainsFromIteration;
							}
							else
							{
								addedChildrenIterationSize += newChild.SizeT;
							}
						}
						iterationItem.Children.Add( newChild );
					}
				}
				// Decreased for kept and dropped children alike, because the partial iteration
				// passes through dropped chunks too. Example: chunks B0 of 2 and B1 of 3 with
				// SizeT 12 have a remainder of 2, which B0 uses up, so keeping only B1 gives 2
				// times 3 plus 0, which is 6 planes.
				remainsFromIteration -= child.SizeT;
			}

			// No kept blocks: the empty item signals the caller to drop it.
			if ( iterationItem.Children.Count == 0 )
			{
				return iterationItem;
			}

			iterationItem.StartBlockIndex = iterationItem.Children[0].StartBlockIndex;
			iterationItem.SizeT = iterationCount * addedChildrenTotalSize + addedChildrenIterationSize;

			// With one kept chunk there is nothing left to alternate with, so the chunk becomes a
			// simple block that holds all of its planes.
			if ( iterationItem.Children.Count == 1 )
			{
				iterationItem.Children[0].SizeT = iterationItem.SizeT;
				return iterationItem.Children[0];
			}

			return iterationItem;
		}

		/// <summary>
		/// calculates the needed iteration count and the needed t inside the iteration in the subset blocks
		/// </summary>
		/// <param name="item">subset block</param>
		/// <param name="blockIndex">B index of the image</param>
		/// <param name="timeIndex">required t index of the image in its own t space</param>
		/// <param name="fullIterationCountParent">the number of complete iteration in the upper scope</param>
		/// <param name="iterationRemainsParent">the iteration remains in the upper scope iteration</param>
		/// <returns>the iteration remains and the total iteration count in this scope. if the item is not in this scope it returns null</returns>
		private static Pair<int, int> GetParentNeededIteration( 
			MbGrpMergedTotalTInfoItem item,
			int blockIndex,
			int timeIndex,
			int fullIterationCountParent,
			int iterationRemainsParent )		
		{
			int childrenCount = item.Children.Count;
			// iterationRemains is how much of this item's extent the parent's partial pass covers,
			// clamped to 0 through SizeT below.
			int iterationRemains = iterationRemainsParent - item.StartT;

			if ( iterationRemains < 0 )
			{
				// make the iteration point the beginning of the iteration
				iterationRemains = 0;
			}
			else if ( iterationRemains > item.SizeT )
			{
				// make iteration point the end of the iteration
				iterationRemains = item.SizeT;
			}

			if ( childrenCount == 0 )
			{
				//a non iteration block item
				if ( item.StartBlockIndex != blockIndex )
				{
					return null;
				}

				// The block's planes here span the parent's full passes of this chunk plus the
				// partial pass; the time index must fall inside that span.
				int containerStart = item.OffsetT;
				int containerEnd = item.OffsetT + fullIterationCountParent * item.SizeT + iterationRemains - 1;
				if ( timeIndex < containerStart || timeIndex > containerEnd )
				{
					return null;
				}

				// The result is a position relative to the parent iteration and how many parent
				// iterations come before it. Example: chunk B1 with StartT 2 and size 3 and time
				// index 3 gives position 2 and 1 iteration.
				int iterationRemains1 = ( timeIndex - item.OffsetT ) % item.SizeT;
				int iterationCount = ( timeIndex - item.OffsetT - iterationRemains1 ) / item.SizeT;
				return new Pair<int, int>( item.StartT + iterationRemains1, iterationCount );
			}

			// remainFromIteration is nonzero when this item ends part way through an iteration.
			int remainFromIteration = item.SizeT % item.IterationSizeT;
			int iterationCount1 = ( item.SizeT - remainFromIteration ) / item.IterationSizeT;

			// The available extent is split into full iterations of this item, which are passed
			// down as extra full passes, and a remainder, which is passed down as the partial
			// pass.
			int parentLastFullIterationRemains = iterationRemains % item.IterationSizeT;
			int parentLastFullIterationCount = ( iterationRemains - parentLastFullIterationRemains ) / item.IterationSizeT;

			for ( int i = 0; i < childrenCount; ++i )
			{
				var child = item.Children[i];
				// Each child is searched with the combined number of full passes, counting the
				// outer passes multiplied by this item's iterations.
				var result = GetParentNeededIteration( 
					child,
					blockIndex,
					timeIndex,
					fullIterationCountParent * iterationCount1 + parentLastFullIterationCount,
					parentLastFullIterationRemains );
				if ( result != null )
				{
					// The child's iteration count is split into iterations of this item and
					// iterations left over for the level above. Example: a count of 1 with 2 full
					// iterations gives position 2 plus 1 times 5, which is total t 7.
					if ( remainFromIteration == 0 )
					{
						int itemIterationRemains1 = result.Second % iterationCount1;
						int itemIterationCount = ( result.Second - itemIterationRemains1 ) / iterationCount1;
						return new Pair<int, int>( result.First + itemIterationRemains1 * item.IterationSizeT + item.StartT, itemIterationCount );
					}
					else
					{
						// A partial last iteration means this item is not repeated again from the
						// outside, so all of the child's iterations fall inside it and nothing is
						// passed up.
						return new Pair<int, int>( result.First + result.Second * item.IterationSizeT + item.StartT, 0 );
					}
				}
			}
			return null;
		}

		private static Tuple<int, int> GetBTIndexFromTotalTInsideChildren( MbGrpMergedTotalTInfoItem item, int iterationRemains, int iterationCount )
		{
			int childrenCount = item.Children.Count;
			for ( int i = 0; i < childrenCount; i++ )
			{
				var child = item.Children[i];
				// Children are sorted by StartT within one iteration, so a position before the
				// current child cannot lie in any later child.
				if ( iterationRemains < child.StartT )
				{
					return null;
				}
				if ( iterationRemains >= child.StartT && iterationRemains < child.StartT + child.SizeT )
				{
					int childCount = child.Children.Count;
					if ( childCount == 0 )
					{
						// A block's t is its offset plus one chunk for each earlier iteration plus
						// the position inside the chunk.
						return new Tuple<int, int>( child.StartBlockIndex, child.OffsetT + iterationCount * child.SizeT + iterationRemains - child.StartT );
					}
					else
					{
						int iterationRemains1 = iterationRemains - child.StartT;
						int iterationRemains2 = iterationRemains1 % child.IterationSizeT;
						int itIndex = ( iterationRemains1 - iterationRemains2 ) / child.IterationSizeT;
						// The nested item's own iterations multiply the outer iteration count,
						// using the FullIterationCount set by UpdateInfo or Add.
						return GetBTIndexFromTotalTInsideChildren( child, iterationRemains2, iterationCount * child.FullIterationCount + itIndex );
					}
				}
			}
			return null;
		}

		private static void LoadChildrenFromXml( IXStorage st, List<MbGrpMergedTotalTInfoItem> parentList )
		{
			// Every MergedTBlock at this level is loaded in document order; a present but empty
			// Children element makes a simple block.
			var elements = st.GetElements( "MergedTBlock" );
			foreach ( var element in elements )
			{
				var item = new MbGrpMergedTotalTInfoItem();
				item.StartBlockIndex = element.GetAttributeValue( "BIndex", 0 );
				item.SizeT = element.GetAttributeValue( "SizeT", 1 );
				var childrenStorage = element.GetElement( "Children" );
				if ( childrenStorage != null && !childrenStorage.IsEmpty )
				{
					LoadChildrenFromXml( childrenStorage, item.Children );
				}
				parentList.Add( item );
			}
		}

		/// <summary>
		/// Recurses through the whole subtree so no nested level keeps a stale count from an
		/// earlier walk.
		/// </summary>
		private static void ResetIterationCounter( MbGrpMergedTotalTInfoItem block )
		{
			block.IterationCounter = 0;
			foreach ( var child in block.Children )
			{
				ResetIterationCounter( child );
			}
		}

		/// <summary>
		/// Only leaves are matched by Id; iteration items are searched through but never returned.
		/// </summary>
		private static MbGrpMergedTotalTInfoItem FindItemById( List<MbGrpMergedTotalTInfoItem> items, Guid id )
		{
			foreach ( var item in items )
			{
				if ( item.Children.Count <= 0 )
				{
					if ( item.Id == id )
					{
						return item;
					}
					continue;
				}
				var childItem = FindItemById( item.Children, id );
				if ( childItem != null )
				{
					return childItem;
				}
			}
			return null;
		}

		/// <summary>
		/// Turns stored items into runtime items. StartT counts up from initialTotalT, and the
		/// return value is the summed SizeT of this level, which the caller uses as IterationSizeT.
		/// Offsets are only advanced at the top level, because planes inside iterations are counted
		/// by UpdateOffset over all repeats.
		/// </summary>
		private static int UpdateInfo( IList<MbGrpMergedTotalTInfoItem> parentList, IList<MbGrpMergedTotalTInfoItem> listOfChildTBlocks, List<int> cumulativeBlockSizeT, int initialTotalT, bool updateOffset )
		{
			int initialTotalT1 = 0;
			int listCount = listOfChildTBlocks.Count;
			for ( int i = 0; i < listCount;  i++ )
			{
				var element = listOfChildTBlocks[i];
				var childrenCount = element.Children.Count;
				if ( childrenCount <= 0 )
				{
					//if it is a simple block add it as it is, simple blocks does not have iteration
					var newItem = new MbGrpMergedTotalTInfoItem()
					{
						EndBlockIndex = element.StartBlockIndex,
						StartBlockIndex = element.StartBlockIndex,
						SizeT = element.SizeT,
						IterationSizeT = element.SizeT,
						FullIterationCount = 1,
						IterationCounter = 0,
						StartT = initialTotalT
					};
					initialTotalT += element.SizeT;
					initialTotalT1 += element.SizeT;
					EnsureListIsLongEnough( cumulativeBlockSizeT, element.StartBlockIndex );
					// A chunk starts where the block's planes recorded so far end. Inside an
					// iteration, this is the block's offset at the start of the whole iteration,
					// because updateOffset is false there.
					newItem.OffsetT = cumulativeBlockSizeT[element.StartBlockIndex];
					if ( updateOffset )
					{
						cumulativeBlockSizeT[element.StartBlockIndex] += element.SizeT;
					}
					parentList.Add( newItem );
				}
				else
				{
					//if the block is a iteration block, update info according to the iteration
					//iteration respects the ordering of its items when calculating next item or the previous item
					var newItem = new MbGrpMergedTotalTInfoItem();
					// Children get StartT relative to one iteration, starting at 0, and their
					// summed sizes become the iteration size.
					newItem.IterationSizeT = UpdateInfo( newItem.Children, element.Children, cumulativeBlockSizeT, 0, false );
					newItem.StartBlockIndex = newItem.Children[0].StartBlockIndex;
					newItem.EndBlockIndex = newItem.Children[childrenCount - 1].EndBlockIndex;
					newItem.StartT = initialTotalT;
					initialTotalT += element.SizeT;
					initialTotalT1 += element.SizeT;
					newItem.SizeT = element.SizeT;					
					newItem.IterationCounter = 0;
					// Example: chunks of 2 and 3 with SizeT 12 give IterationSizeT 5,
					// FullIterationCount 2 and a remainder of 2 for the partial last iteration.
					int remainFromIteration = newItem.SizeT % newItem.IterationSizeT;
					newItem.FullIterationCount = ( newItem.SizeT - remainFromIteration ) / newItem.IterationSizeT;
					if ( updateOffset )
					{
						// Advances each block's recorded count by the planes it holds across all
						// iterations, so later items start at the right offset.
						UpdateOffset( newItem, newItem.FullIterationCount, ref remainFromIteration, cumulativeBlockSizeT );
					}
					parentList.Add( newItem );
				}
			}
			return initialTotalT1;
		}

		/// <summary>
		/// Adds to each leaf block the planes it holds across fullIterationsCount full passes plus
		/// its share of the partial pass, which is handed out to the children in order.
		/// iterationRemains is passed by reference so that a nested call can use up the remainder.
		/// </summary>
		private static void UpdateOffset( MbGrpMergedTotalTInfoItem block, int fullIterationsCount, ref int iterationRemains, List<int> offsetBlockSizeT )
		{
			int childrenCount = block.Children.Count;
			for ( int i = 0; i < childrenCount; ++i )
			{
				var child = block.Children[i];
				var childrenCount1 = child.Children.Count;
				if ( childrenCount1 <= 0 )
				{
					// Example: chunks of 2 and 3, 2 full passes and a remainder of 2 add 4 plus 2
					// to the first block and 6 plus 0 to the second, 12 in all.
					int size = fullIterationsCount * child.SizeT;
					if ( iterationRemains > 0 )
					{
						if ( child.SizeT >= iterationRemains )
						{
							size += iterationRemains;
						}
						else
						{
							size += child.SizeT;
						}
					}
					offsetBlockSizeT[child.StartBlockIndex] += size;
					// Whatever this chunk did not take moves on to the next chunk; once it reaches
					// 0 or less, later chunks get only full passes.
					iterationRemains = iterationRemains - child.SizeT;
				}
				else
				{
					// A nested item's own iterations multiply the outer full passes.
					int childFullIterationCount = child.SizeT / child.IterationSizeT;
					int childFullIterationCount1 = fullIterationsCount * childFullIterationCount;
					int childRemain = iterationRemains;
					// No remainder reaches this child, so it only gets the outer full passes, each
					// made of its own iterations.
					if ( iterationRemains <= 0 )
					{
						UpdateOffset( child, childFullIterationCount1, ref childRemain, offsetBlockSizeT );
						iterationRemains = iterationRemains - child.SizeT;
						//done
					}
					else if ( child.SizeT < iterationRemains )
					{
						UpdateOffset( child, childFullIterationCount1 + childFullIterationCount, ref childRemain, offsetBlockSizeT );
						iterationRemains = iterationRemains - child.SizeT;
						//done
					}
					else
					{
						// The remainder ends inside this child, so it is split into the child's
						// full iterations and its own remainder, and nothing is left for later
						// siblings.
						int childIterationRemains = iterationRemains % child.IterationSizeT;
						int childFullIterationCount2 = ( iterationRemains - childIterationRemains ) / child.IterationSizeT;
						UpdateOffset( child, childFullIterationCount1 + childFullIterationCount2, ref childIterationRemains, offsetBlockSizeT );
						iterationRemains = 0;//done						
					}
				}
			}
		}

		/// <summary>
		/// Pads with zeros until index is a valid position, and does nothing if it already is.
		/// </summary>
		private static void EnsureListIsLongEnough( IList<int> list, int index )
		{
			while ( index >= list.Count )
			{
				list.Add( 0 );
			}
		}

		/// <summary>
		/// Appends a simple item right after previousItem, or at total t 0 when there is none. The
		/// offset is the block's planes so far, the block's count grows by sizeT, and the cursor is
		/// cleared because a simple item has no pattern to continue.
		/// </summary>
		private void AddSingleBlockItem( int blockIndex, int sizeT, MbGrpMergedTotalTInfoItem previousItem )
		{
			var newItem = new MbGrpMergedTotalTInfoItem()
			{
				StartBlockIndex = blockIndex,
				EndBlockIndex = blockIndex,
				SizeT = sizeT,
				IterationSizeT = sizeT,
				FullIterationCount = 1,
				IterationCounter = 0,
				OffsetT = this.cumulativeBlockSizeT[blockIndex]
			};
			if ( previousItem != null )
			{
				newItem.StartT = previousItem.StartT + previousItem.SizeT;
			}
			this.cumulativeBlockSizeT[blockIndex] += sizeT;
			this.listOfMergedTotalTItems.Add( newItem );
			this.currentIterationItem = null;
		}

		/// <summary>
		/// Returns the leaf that should follow the cursor in the last item's pattern. At this top
		/// level it always wraps back to the first child, because the last item can keep growing
		/// without limit.
		/// </summary>
		private MbGrpMergedTotalTInfoItem GetExpectedIteratedChild( MbGrpMergedTotalTInfoItem parentItem )
		{
			int childrenCount = parentItem.Children.Count;
			for ( int i = 0; i < childrenCount; i++ )
			{
				var child = parentItem.Children[i];
				if ( ( child == this.currentIterationItem ) || ( child.HasChild( this.currentIterationItem ) ) )
				{
					var next = child.Next( this.currentIterationItem );
					if ( next != null )
					{
						return next;
					}
					// Once the cursor's child is used up, the next sibling's first leaf is
					// expected, or the first child's after the last sibling.
					if ( i == childrenCount - 1 )
					{
						next = parentItem.Children[0];
					}
					else
					{
						next = parentItem.Children[i + 1];
					}
					return next.GetFirstChild( true );
				}
			}
			return null;
		}

		/// <summary>
		/// Scans back from the end for an item that starts at blockIndex and whose first chunk has
		/// sizeT planes. All items after it must have rising, non-overlapping block ranges. Returns
		/// its index, or -1 if no item qualifies.
		/// </summary>
		private int FindExistingBlockInfo( int blockIndex, int sizeT )
		{
			int listCount = this.listOfMergedTotalTItems.Count;
			int firstBlockItem = -1;
			int previousEndBlockIndex;
			int previousStartBlockIndex;
			for ( int i = listCount - 1; i >= 0; --i )
			{
				// An item ending in a partial iteration cannot be repeated as a whole, so no
				// folding is possible.
				if ( this.listOfMergedTotalTItems[i].SizeT % this.listOfMergedTotalTItems[i].IterationSizeT != 0 )
				{
					// There is a possibility, that the last sub-chunk is not a full iteration chunk to support wrapping
					return -1;
				}

				// The first chunk size must match, so that these planes can act as the start of
				// the next iteration.
				if ( this.listOfMergedTotalTItems[i].StartBlockIndex == blockIndex )
				{
					var firstSubBlock = this.listOfMergedTotalTItems[i].GetFirstChild( false );
					if ( firstSubBlock.SizeT != sizeT )
					{
						return -1;
					}
					//search found the starting index of the continous block.. we will expand it..
					firstBlockItem = i;
					break;
				}
				else if ( this.listOfMergedTotalTItems[i].StartBlockIndex < blockIndex )
				{
					return -1;
				}
			}
			if ( firstBlockItem < 0 )
			{
				return -1;
			}

			// Each item after the match must start at a higher block than the previous item ends,
			// or the repeated run would not follow a clear block order.
			previousEndBlockIndex = this.listOfMergedTotalTItems[firstBlockItem].EndBlockIndex;
			for ( int i = firstBlockItem + 1; i < listCount; ++i )
			{
				previousStartBlockIndex = this.listOfMergedTotalTItems[i].StartBlockIndex;
				if ( previousStartBlockIndex <= previousEndBlockIndex )
				{
					// The following items must start behind the block indices of the previous item.
					return -1;
				}
				previousEndBlockIndex = this.listOfMergedTotalTItems[i].EndBlockIndex;
			}
			return firstBlockItem;
		}
	}
}
