/*
 * Rewrites a storage object's tags and name as a step of IObjectTransform. It first removes tags
 * by name, then adds the configured tags after resolving them through the store commands, and
 * finally appends NameSuffix to the name after a space. The resolved tag objects are cached
 * together with the scope they were resolved in. As a result, one instance applied to a run of
 * objects in the same scope resolves the tags only once, and it resolves them again whenever the
 * scope changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.objectstore;
using calnera.objectstore.track;
using calnera.objectstore.trace;

namespace calnera.objectstore.features
{
public class ObjectTagsTransform : IObjectTransform

{
	/// <summary>
	/// This suffix is appended after a space to the name of every object passed to Apply, even when
	/// no tags change.
	/// </summary>
	public string NameSuffix = "clone";
	public string[] TagsToAdd;
	public string[] TagsToRemove;

    private ObjectTag[] m_tagsToAdd;
    private object m_tagsToAddScopeID;

	void IObjectTransform.Apply(ObjectStoreUpdater objectStoreUpdater, StorageObject storageObject)
	{
		if (TagsToRemove != null && TagsToRemove.Length > 0)
		{
			RemoveTags(storageObject, TagsToRemove);
		}
		if (TagsToAdd != null && TagsToAdd.Length > 0)
		{
            if (m_tagsToAdd == null || !Equals(m_tagsToAddScopeID, storageObject.ScopeID))
            {
                // Tags are resolved in the scope of the object applied, and reused for later
                // objects in the same scope.
                m_tagsToAdd = TagsToAdd.Select(tag => ObjectStoreCommandsExtensions.FindCreateTag(objectStoreUpdater.Commands, tag, storageObject.ScopeID)).ToArray();
                m_tagsToAddScopeID = storageObject.ScopeID;
            }
    		AddTags(storageObject, m_tagsToAdd);
		}
		//Append Name Suffix
		storageObject.Name = storageObject.Name + " " + NameSuffix;
	}

    internal static void AddTag(StorageObject storageObject, ObjectTag tag)
    {
        // Null entries are ignored, and a missing tag list is created on the first add.
        if (tag != null)
        {
            if (storageObject.Tags == null)
            {
                storageObject.Tags = new List<ObjectTag>();
            }
            // Tags are matched by name only, so when a tag with the same name is already present,
            // it is kept and the new one is skipped.
            if (!storageObject.Tags.Any(t => t.Name.Equals(tag.Name)))
            {
                storageObject.Tags.Add(tag);
            }
        }
    }

    internal static void AddTags(StorageObject storageObject, ObjectTag[] tags)
    {
        foreach (var tag in tags)
        {
            AddTag(storageObject, tag);
        }
    }

	internal static void RemoveTags(StorageObject storageObject, String[] tags)
	{
		// Objects without a tag list are left untouched; otherwise each tag whose name appears in
		// the given names is filtered out into a new list.
		if (storageObject.Tags == null)
		{
			return;
		}
		foreach (var tagName in tags)
		{
			storageObject.Tags = storageObject.Tags.Where(tag => !tags.Contains(tag.Name)).ToList();
		}
	}
}
}
