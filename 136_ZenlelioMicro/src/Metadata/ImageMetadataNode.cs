using System.Diagnostics;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
	/// definition <summary>
	/// 
	///   The metadata node is a container for imaging metadata. The metadata can also contain the
	///   information about the bounds that applies to the node.
	/// 
	/// </summary>
	/// definition
	[DebuggerDisplay("ImageMetadataNode: {Bounds}")]
	public class ImageMetadataNode : ImageMetadataNodeStore
	{
		/// definition <summary>
		/// 
		///   The current bounds.
		/// 
		/// </summary>
		/// definition
		private SubsetBounds bounds;

		/// definition <summary>
		/// 
		/// Initializes a new instance of the <see cref="ImageMetadataNode"/> class.
		/// 
		/// </summary>
		/// definition
		public ImageMetadataNode()
		{
		}

		/// definition <summary>
		/// 
		/// Initializes a new instance of the <see cref="ImageMetadataNode"/> class.
		/// 
		/// </summary>
		/// 
		/// <param name="bounds">The bounds.</param>
		/// definition
		public ImageMetadataNode(SubsetBounds bounds)
		{
			// The bounds are copied so that later changes to the caller's object do not move this
			// node.
			this.bounds = bounds.Clone();
		}

		/// definition <summary>
		/// 
		///   Gets the bounds.
		/// 
		/// </summary>
		/// definition
		public SubsetBounds Bounds
		{
			get
			{
				if (bounds == null)
				{
					bounds = new SubsetBounds();
				}

				return bounds;
			}
		}

		/// <summary>
		/// sets the bounds to a new value.
		/// </summary>
		/// <param name="bounds">The bounds.</param>
		public void SetNewBounds(SubsetBounds bounds)
		{
			// Stored by reference with no copy, unlike the constructor.
			this.bounds = bounds;
		}

		/// definition <summary>
		/// 
		/// Clones this instance
		/// 
		/// </summary>
		/// 
		/// <returns>
		/// Returns a cloned instance of <see cref="ImageMetadataNode"/>
		/// </returns>
		/// definition
		public ImageMetadataNode Clone()
		{
			ImageMetadataNode imageMetadataNode = new ImageMetadataNode();
			AddClonedItems(imageMetadataNode);
			return imageMetadataNode;
		}

		/// <summary>
		/// Called when adding the cloned items of this instance to the clone.
		/// </summary>
		/// <param name="store">The clone instance, which these items should be added to.</param>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);
			if (store is ImageMetadataNode imageMetadataNode)
			{
				// A null stays null in the clone instead of being replaced by default bounds.
				imageMetadataNode.bounds = bounds?.Clone();
			}
		}

		/// definition <summary>
		/// 
		///   Stores the required element in the given <b>IXStorage</b>.
		/// 
		///   If some of the no-nullable data has not been set when implementing this class,
		///   we suggest to implement this Save-method storing a null for the not stored data.
		/// 
		/// </summary>
		/// 
		/// <param name="st">The <b>IXStorage</b> in which this element should
		///                  be stored.</param>
		/// definition
		protected override void SaveToXmlCore(IXStorage st)
		{
			base.SaveToXmlCore(st);
			// Goes through the Bounds getter, so default bounds are written even when none were
			// set.
			Bounds.SaveToXml(st);
		}

		/// definition <summary>
		/// 
		///   Loads all required data from the the given <c>IXStorage</c>.
		/// 
		///   If some of the no-nullable data is missing in the storage
		///   when implementing this class, we would suggest to use
		///   the empty constructors of the corresponding type.
		/// 
		/// </summary>
		/// 
		/// <param name="st">The <c>IXStorage</c> where this element should
		///                  be loade from.</param>
		/// 
		/// <remarks>
		/// In addition to load the data of this instance, this
		/// method have to load the data of all base classes too.
		/// </remarks>
		protected override void LoadFromXmlCore(IXStorage st)
		{
			base.LoadFromXmlCore(st);
			st.LoadElementData(Bounds);
		}
	}
}
