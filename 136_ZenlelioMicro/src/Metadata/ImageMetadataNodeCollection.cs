/*
 * Keeps image metadata nodes keyed by their subset bounds and persists them as a list of
 * "MetadataNode" elements. Lookups walk the list in order and compare each node's bounds: Open
 * returns the first match or appends a new node, the subset methods gather matching nodes into a
 * new collection, and Clone copies every node. LoadFromXml and SaveToXml replace the collection or
 * the storage contents rather than extending them.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
	public class ImageMetadataNodeCollection : FreezableObservableCollection<ImageMetadataNode>, IXPersistable
	{
		/// <summary>
		/// Builds the XML text of the whole collection with "MetadataNodes" as the root name.
		/// </summary>
		public string Xml => this.GetXmlString("MetadataNodes");

		/// <summary>
		/// Accepts any node whose bounds match, so this returns the first matching node or a newly
		/// appended one, and never null.
		/// </summary>
		public ImageMetadataNode Open(SubsetBounds bounds)
		{
			return Open(bounds, (ImageMetadataNode t) => true);
		}

		/// <summary>
		/// The search stops at the first node in list order that passes both the bounds test and
		/// the predicate. On a miss the node is built from the given bounds, which its constructor
		/// clones, so later changes to the caller's bounds do not reach the stored node.
		/// </summary>
		public ImageMetadataNode Open(SubsetBounds bounds, Predicate<ImageMetadataNode> match)
		{
			foreach (ImageMetadataNode item in this)
			{
				if (item.Bounds.Matches(bounds) && match(item))
				{
					return item;
				}
			}

			ImageMetadataNode imageMetadataNode = new ImageMetadataNode(bounds);
			Add(imageMetadataNode);
			return imageMetadataNode;
		}

		/// <summary>
		/// Uses the ExcludeInvalidDimensions comparison mode, unlike Open and GetExactSubset, which
		/// call the one-argument Matches.
		/// </summary>
		public bool Contains(SubsetBounds bounds)
		{
			foreach (ImageMetadataNode item in this)
			{
				if (item.Bounds.Matches(bounds, SubsetComparisonMode.ExcludeInvalidDimensions))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Takes nodes whose bounds merely intersect, a looser test than GetExactSubset. The result
		/// holds the same node instances, not copies, so edits made through it change this
		/// collection's nodes.
		/// </summary>
		public ImageMetadataNodeCollection GetSubset(SubsetBounds bounds)
		{
			ImageMetadataNodeCollection imageMetadataNodeCollection = new ImageMetadataNodeCollection();
			foreach (ImageMetadataNode item in this)
			{
				if (item.Bounds.IntersectsWith(bounds))
				{
					imageMetadataNodeCollection.Add(item);
				}
			}

			return imageMetadataNodeCollection;
		}

		public ImageMetadataNodeCollection GetExactSubset(SubsetBounds bounds)
		{
			ImageMetadataNodeCollection imageMetadataNodeCollection = new ImageMetadataNodeCollection();
			foreach (ImageMetadataNode item in this)
			{
				if (item.Bounds.Matches(bounds))
				{
					imageMetadataNodeCollection.Add(item);
				}
			}

			return imageMetadataNodeCollection;
		}

		/// <summary>
		/// A null predicate accepts every intersecting node.
		/// </summary>
		public ImageMetadataNodeCollection GetSubset(SubsetBounds bounds, Predicate<ImageMetadataNode> match)
		{
			ImageMetadataNodeCollection imageMetadataNodeCollection = new ImageMetadataNodeCollection();
			foreach (ImageMetadataNode item in this)
			{
				if (item.Bounds.IntersectsWith(bounds))
				{
					if (match == null || match(item))
					{
						imageMetadataNodeCollection.Add(item);
					}
				}
			}

			return imageMetadataNodeCollection;
		}

		/// <summary>
		/// Each node is cloned, so the copy can be changed without touching this collection.
		/// </summary>
		public ImageMetadataNodeCollection Clone()
		{
			ImageMetadataNodeCollection imageMetadataNodeCollection = new ImageMetadataNodeCollection();
			foreach (ImageMetadataNode item in this)
			{
				imageMetadataNodeCollection.Add(item.Clone());
			}

			return imageMetadataNodeCollection;
		}

		public bool[] CompactAndAlign(Func<ImageDimension, bool> shouldAlign)
		{
			return ImageSubBlockCollection.CompactAndAlign(this.Select((ImageMetadataNode x) => x.Bounds), shouldAlign);
		}

		/// <summary>
		/// Builds the per-dimension decision from ShouldAlign with the two flags; alignS is false
		/// unless given.
		/// </summary>
		public bool[] CompactAndAlign(bool alignXY, bool alignS = false)
		{
			return CompactAndAlign((ImageDimension d) => ImageSubBlockCollection.ShouldAlign(d, alignXY, alignS));
		}

		public void LoadFromXml(IXStorage st)
		{
			// Existing nodes are dropped first, so loading replaces the collection.
			Clear();
			foreach (IXStorage element in st.GetElements("MetadataNode"))
			{
				ImageMetadataNode imageMetadataNode = new ImageMetadataNode();
				element.LoadElementData(imageMetadataNode);
				Add(imageMetadataNode);
			}
		}

		public void SaveToXml(IXStorage st)
		{
			// Clearing the storage first keeps stale nodes out; each node then gets its own
			// element, in collection order.
			st.RemoveNodes();
			foreach (ImageMetadataNode item in this)
			{
				st.AddElement("MetadataNode").SaveElementData(item);
			}
		}
	}
}
