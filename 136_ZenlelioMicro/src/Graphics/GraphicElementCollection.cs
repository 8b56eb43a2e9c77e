using System;
using System.Collections.Generic;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Zenlelio.Micro.Graphics
{
	/// <summary>Defines a collection of <see cref="GraphicElement"/> objects.</summary>
	public sealed class GraphicElementCollection : WeakFreezableObservableCollection<GraphicElement>, IXPersistable, IParameterDescriptions
	{
		private Action<GraphicElementCollection> onCollectionClear;
		/// <summary>
		/// Holds the stored data of elements whose type could not be created on load, so that
		/// SaveToXml can write them back unchanged.
		/// </summary>
		private readonly IXStorage storage = new XStorage("tmp");

		/// <summary>Initializes a new instance of the <see cref="GraphicElementCollection"/> class.</summary>
		public GraphicElementCollection()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphicElementCollection"/> class.
		/// </summary>
		/// <param name="elements">The elements to add to the collection.</param>
		public GraphicElementCollection(IEnumerable<GraphicElement> elements)
		{
			foreach (GraphicElement element in elements)
			{
				Add(element);
			}
		}

		/// <summary>
		/// Returns if storage contains elements. THis could have been a graphicElement when the one could not be loaded.
		/// </summary>
		public bool HasStorageElements
		{
			get
			{
				return storage.HasElements;
			}
		}

		/// <summary>Loads the properties of this object from the input <see cref="IXStorage" /> object.</summary>
		/// <param name="st">The XStorage object that is to be written from.</param>
		public void LoadFromXml(IXStorage st)
		{
			try
			{
				// Events stay frozen while the list is rebuilt; the finally block raises one Reset
				// instead, even if loading throws part way.
				FreezeEvents(true);

				Lockable.PerformAction(this, () =>
					{
						// Display ids count only created elements, so they run 1, 2, 3 with no
						// gaps where an unknown type was skipped.
						int id = 1;
						// Clear goes through ClearItems, which also empties the kept unknown-type
						// data and calls the clear delegate before new data is read.
						Clear();  // can not use ClearItems here, since it checks freeze state

						IEnumerable<IXStorage> elements = st.GetElements();
						foreach (IXStorage storageElement in elements)
						{
							GraphicElement element = GraphicElementManager.CreateInstance(storageElement.Name);
							if (element != null)
							{
								element.LoadFromXml(storageElement);
								element.DisplayId = id;
								id++;
								Add(element);
							}
							else
							{
								// Unknown types are copied into the kept storage under their own
								// name rather than dropped.
								IXStorage s = storage.AddElement(storageElement.Name);
								s.MergeAddXmlContent(storageElement);
							}
						}
					},
					Access.Write);
			}
			finally
			{
				FreezeEvents(false);
				// A single Reset tells observers to re-read the whole list.
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}
		}

		/// <summary>Saves the properties of this object to the input <see cref="IXStorage" /> object.</summary>
		/// <param name="st">The XStorage object that is to be written to.</param>
		public void SaveToXml(IXStorage st)
		{
			// Existing nodes are removed first, so saving twice into the same storage does not
			// duplicate elements.
			st.RemoveNodes();
			Lockable.PerformAction(this, () =>
				{
					foreach (GraphicElement element in this)
					{
						// The element name written is the category with "Graphics" removed, e.g.
						// "GraphicsLine" is saved as "Line".
						st.SaveAddElementData(element.Category.Replace("Graphics", string.Empty), element);
					}
				});

			// Kept unknown-type elements are written after the known ones, outside the lock, so a
			// save and reload keeps them.
			IEnumerable<IXStorage> elements = storage.GetElements();
			foreach (IXStorage storageElement in elements)
			{
				IXStorage s = st.AddElement(storageElement.Name);
				s.MergeAddXmlContent(storageElement);
			}
		}

		/// <summary>Gets the parameter descriptions.</summary>
		/// <param name="context">The context.</param>
		/// <returns>Enumerable parameter descriptions</returns>
		public IEnumerable<ParameterDescription> GetParameterDescriptions(string context)
		{
			var descriptions = new List<ParameterDescription>();

			Lockable.PerformAction(this, () =>
				{
					// The foreach casts each element to IParameterDescriptions; the null check
					// skips null entries.
					foreach (IParameterDescriptions obj in this)
					{
						if (obj != null)
						{
							var desc = obj.GetParameterDescriptions(context);
							descriptions.AddRange(desc);
						}
					}
				});

			return descriptions;
		}

		/// <summary>Finds the graphic element with name specified</summary>
		/// <param name="name">The name.</param>
		/// <returns>Graphic element object</returns>
		public GraphicElement FindName(string name)
		{
			// Returns the first match, or null when no element has this name; later duplicates are
			// not found.
			return Lockable.PerformAction(this, () => this.FirstOrDefault((element) => element.Name == name));
		}

		/// <summary>Finds the graphic element with id specified</summary>
		/// <param name="id">The id.</param>
		/// <returns>Graphic element object</returns>
		public GraphicElement FindById(int id)
		{
			return Lockable.PerformAction(this, () => this.FirstOrDefault((element) => element.Id == id));
		}


		public GraphicElement FindCategory(string cateogry)
		{
			return Lockable.PerformAction(this, () => this.FirstOrDefault((element) => element.Category == cateogry));
		}

		public bool ContainsUniqueName(String name)
		{
			return Lockable.PerformAction(this, () => this.Any((element) => element.UniqueName == name));
		}
		/// <summary>Finds the graphic element type with classId specified</summary>
		/// <param name="classId">Id of the class.</param>
		/// <returns>Graphic element collection</returns>
		public GraphicElementCollection FindElements(int classId)
		{
			// The result is a new collection holding the same element instances, not copies.
			GraphicElementCollection elements = new GraphicElementCollection();
			Lockable.PerformAction(this, () =>
				{
					foreach (GraphicElement element in this)
					{
						if (element.ClassId == classId)
						{
							elements.Add(element);
						}
					}
				});
			return elements;
		}

		/// <summary>Copies the content of the current collection to the <paramref name="newCollection"/></summary>
		/// <param name="newCollection">The new collection.</param>
		public void CopyTo(GraphicElementCollection newCollection)
		{
			if (newCollection != null)
			{
				// copy collection content underneath a multilock operation
				MultiLock.PerformAction(
					() =>
					{
						foreach (GraphicElement element in this)
						{
							// Elements are appended, not replaced; anything already in the target
							// stays.
							newCollection.Add(element);
						}
					},
					new ILockable[]
						{
							this,
							newCollection
						},
					Access.Write);
			}
		}

		/// <summary>
		/// The delegate runs inside the write lock before every clear, while the elements are still
		/// present.
		/// </summary>
		public void SetClearCollectionDelegate(Action<GraphicElementCollection> onCollectionClear)
		{
			this.onCollectionClear = onCollectionClear;
		}

		/// <summary>Clears the collection and also the storage items</summary>
		protected override void ClearItems()
		{
			Lockable.PerformAction(this, () =>
				{
					if (onCollectionClear != null)
					{
						onCollectionClear(this);
					}

					base.ClearItems();
					storage.RemoveNodes();
				},
				Access.Write);
		}

		/// <summary>Overrides the base classes OnCollectionChanged method to buffer calls (due to frozen collection) and raise the changed events after being released.</summary>
		/// <param name="e">Collection events arguments.</param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Notify observers asynchronously for the case that it is not called on the GUI-Thread
			DispatchedAction.InvokeAsync(() => base.OnCollectionChanged(e));
		}
	}
}
