using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Linq;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Metadata;

/// <summary>Base class of metadata (data stored in XML) that supports live objects (extensible at runtime).</summary>
public class RuntimeExtensibleMetadataStore : MetadataStore
{
	/// <summary>
	/// Keyed by XML element name with the storage name comparer, so lookups match how element names
	/// compare elsewhere, and saving walks the objects in sorted name order.
	/// </summary>
	private readonly IDictionary<string, IDeepCloneablePersistable> liveObjectsSortedByName =
		new SortedList<string, IDeepCloneablePersistable>(XStorageExtensions.NameComparer);

	/// <summary>Initializes a new instance of the <see cref="RuntimeExtensibleMetadataStore" /> class.</summary>
	public RuntimeExtensibleMetadataStore()
	{
		// The handler watches the whole storage tree, so any later add or rename of a child that
		// clashes with a live object name is caught.
		var storageElement = (XElement)Storage.StorageElement;
		storageElement.Changed += ValidateChange;
	}

	/// <summary>Gets the live object with the specified XML element name; returns <see langword="null" /> if not
	/// found.</summary>
	/// <param name="xmlElementName">Name of the XML element.</param>
	/// <returns>The <see cref="IDeepCloneablePersistable" /> object.</returns>
	[return: MaybeNull]
	public IDeepCloneablePersistable GetLiveObject(string xmlElementName)
	{
		// An unknown name yields null rather than throwing, which lets loading fall through to
		// other handlers.
		if (liveObjectsSortedByName.TryGetValue(xmlElementName, out var liveObject))
		{
			return liveObject;
		}

		return null;
	}

	/// <summary>Sets the live object.</summary>
	/// <param name="xmlElementName">Name of the XML element.</param>
	/// <param name="liveObject">The live object.</param>
	public void SetLiveObject([NotNull] string xmlElementName, [NotNull] IDeepCloneablePersistable liveObject)
	{
		ArgumentNullException.ThrowIfNull(xmlElementName);
		ArgumentNullException.ThrowIfNull(liveObject);

		// Assigning by key replaces an earlier object of the same name instead of throwing on a
		// duplicate.
		liveObjectsSortedByName[xmlElementName] = liveObject;

		// Any raw XML already stored under a live object name is removed, so the data is never
		// held in both places.
		RemoveStorageElementsOfLiveObjects();
	}

	/// <inheritdoc />
	protected override void AddClonedItems(MetadataStore store)
	{
		base.AddClonedItems(store);

		if (store is RuntimeExtensibleMetadataStore cloneStore)
		{
			// The clone is emptied first so objects it already held do not survive next to the
			// copied ones.
			cloneStore.liveObjectsSortedByName.Clear();

			foreach (KeyValuePair<string, IDeepCloneablePersistable> nameObjectPair in
				this.liveObjectsSortedByName)
			{
				// Each live object is deep cloned so the copy shares no mutable state with this
				// store.
				cloneStore.liveObjectsSortedByName.Add(
					nameObjectPair.Key, nameObjectPair.Value.DeepClone());
			}

			// The base clone copied the raw storage, which may hold elements named like live
			// objects; they are removed so the clone keeps only its live copies.
			cloneStore.RemoveStorageElementsOfLiveObjects();
		}
	}

	/// <inheritdoc />
	protected override bool LoadSingleElement(IXStorage st1)
	{
		if (base.LoadSingleElement(st1))
		{
			return true;
		}

		var elementName = st1.Name;

		// Only elements whose name matches a registered live object are loaded here; others report
		// false so the caller can treat them as unhandled.
		var liveObject = this.GetLiveObject(elementName);
		if (liveObject == null)
		{
			return false;
		}

		// The element data is read into the existing live object rather than kept as raw XML.
		st1.LoadElementData(liveObject);
		return true;
	}

	/// <inheritdoc />
	protected override void SaveToXmlCore(IXStorage st)
	{
		base.SaveToXmlCore(st);

		if (st != null)
		{
			foreach (var liveObjectEntry in this.liveObjectsSortedByName)
			{
				var liveObjectElementName = liveObjectEntry.Key;
				var liveObject = liveObjectEntry.Value;

				// Values inside our XML must be stored in live objects, not in the "Storage" element.
				// So delete the storage element of the live object we want to store.
				RemoveChildElements(st, liveObjectElementName);

				st.SaveElementData(liveObjectElementName, liveObject);
			}
		}
	}

	private void RemoveStorageElementsOfLiveObjects()
	{
		foreach (var liveObjectElementName in liveObjectsSortedByName.Keys)
		{
			RemoveChildElements(Storage, liveObjectElementName);
		}
	}

	/// <summary>
	/// Changes under the storage that would put raw XML under a live object name are undone, and
	/// adds and renames also throw.
	/// </summary>
	private void ValidateChange(object? sender, XObjectChangeEventArgs e)
	{
		if (sender is not XElement xElement)
		{
			return;
		}

		// Only direct children of the storage element are checked; deeper nodes may legitimately
		// reuse a live object name.
		if (xElement.Parent != Storage.StorageElement)
		{
			return;
		}

		var storageChildElementName = xElement.Name.LocalName;

		var liveObject = GetLiveObject(storageChildElementName);
		if (liveObject == null)
		{
			return;
		}

		// The element is removed before throwing so the storage stays free of it even if the
		// exception is caught.
		xElement.Remove();

		if (e.ObjectChange == XObjectChange.Add)
		{
			throw new InvalidOperationException(
				$"Adding a child element '{storageChildElementName}' to the {nameof(Storage)} is not allowed " +
				$"when there is a live object associated with that element name: {liveObject}. " +
				$"Load the storage into the live object instead.");
		}

		if (e.ObjectChange == XObjectChange.Name)
		{
			throw new InvalidOperationException(
				$"Renaming a child element of the {nameof(Storage)} to '{storageChildElementName}' is not allowed " +
				$"when there is a live object associated with that element name: {liveObject}.");
		}
	}

	private static void RemoveChildElements(IXStorage storage, string elementName)
	{
		if (storage.StorageElement is XElement xElement)
		{
			// XStorage uses XML namespaces, but we remove child elements by name only (namespaces are NOT considered).
			// This is required, e.g. when loading old XML data.
			var elementsToDelete = xElement.Elements()
				.Where(child => XStorageExtensions.NameComparer.Compare(child.Name.LocalName, elementName) == 0)
				.ToList();
			foreach (var elementToDelete in elementsToDelete)
			{
				elementToDelete.Remove();
			}
		}
		else if (storage.HasElement(elementName))
		{
			// Storage not backed by an XElement falls back to the storage's own removal by name.
			storage.RemoveElement(elementName);
		}
	}
}
