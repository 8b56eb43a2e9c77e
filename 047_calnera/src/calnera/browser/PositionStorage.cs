/*
 * Keeps tile positions and rotations for gallery items, grouped into storages addressed by a
 * StorageKey made of a tag plus an optional frame and plane. PositionStorage maps each key to a
 * dictionary from item index to Attributes. The overloads that take a tag or an item build the key
 * through StorageKey.createPlaneSpecificStorageKey, so an item in a TileItemGroup lands in a
 * per-plane storage and any other item lands in the tag-only one. Construction and
 * removePositions() create a tag-only storage under DefaultStorageTag. Two flags cache whether any
 * rotation is non-zero, and the rotation and removal methods keep them current so
 * containsRotations() rescans only when something may have changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.browser.gallery;
using calnera.browser;
using System.Drawing;

namespace calnera.browser
{
  /// <summary>
  /// Identifies one storage, either by a tag alone or by a tag with a frame and plane. Dictionaries
  /// use Equals(StorageKey) through IEquatable, so two keys match only when tag, frame and plane
  /// all match.
  /// </summary>
  public class StorageKey : IEquatable<StorageKey>
  {
    public StorageKey(String tag)
    {
      m_tag = tag;
      // A frame and plane of -1 mark a tag-only key, and containsPositionsOtherThan relies on
      // Plane < 0 to skip such keys.
      m_frame = -1;
      m_plane = -1;

      if (null == m_tag)
        throw new ArgumentNullException("tag");

      // Only the tag is hashed here, because every key built this way has frame and plane -1, so
      // hashing them would add nothing.
      m_hashCode = m_tag.GetHashCode();
    }

    public StorageKey(String tag, uint frame, uint plane)
    {
      m_tag = tag;
      // In an unchecked context, uint values above int.MaxValue wrap to negative ints in this
      // cast.
      m_frame = (int)frame;
      m_plane = (int)plane;

      if (null == m_tag)
        throw new ArgumentNullException("given tag must be not null");

      // XOR of the three hashes. Since an int hashes to its own value, keys whose frame and plane
      // are swapped, such as frame 1 plane 2 and frame 2 plane 1, get the same hash and are then
      // told apart by the equality check.
      m_hashCode = m_frame.GetHashCode() ^ m_plane.GetHashCode() ^ m_tag.GetHashCode();
    }

    public String Tag { get { return this.m_tag; } }
    public int Frame { get { return this.m_frame; } }
    public int Plane { get { return this.m_plane; } }

    public static bool operator ==(StorageKey a, StorageKey b)
    {
      // Identical references, including two nulls, are equal, and a single null is not; otherwise
      // the tag (by string value), the frame and the plane must all match.
      if (object.ReferenceEquals(a, b))
        return true;

      if (((object)a == null) || ((object)b == null))
        return false;

      String tagB = b.m_tag;
      return a.m_tag.Equals(tagB) && (a.m_frame == b.m_frame) && (a.m_plane == b.m_plane);
    }

    public static bool operator !=(StorageKey a, StorageKey b)
    {
      return !(a == b);
    }

    public virtual bool Equals(StorageKey other)
    {
      return this == other;
    }

    public override int GetHashCode()
    {
      return m_hashCode;
    }

    /// <summary>
    /// Builds the key an item's positions live under: a per-frame-and-plane key when the item
    /// belongs to a TileItemGroup, otherwise a tag-only key. A null tag falls back to
    /// DefaultStorageTag, and item must not be null because its ItemGroup is read.
    /// </summary>
    public static StorageKey createPlaneSpecificStorageKey(String tag, GalleryItemReference item)
    {
      if (null == tag)
        tag = PositionStorage.DefaultStorageTag;

      TileItemGroup itemGroup = item.ItemGroup as TileItemGroup;
      if (null != itemGroup)
        return new StorageKey(tag, itemGroup.Frame, itemGroup.Plane);
      else
        return new StorageKey(tag);
    }

    public static StorageKey createPlaneSpecificStorageKey(String tag, uint frame, uint plane)
    {
      if (null == tag)
        tag = PositionStorage.DefaultStorageTag;

      return new StorageKey(tag, frame, plane);
    }

    private String m_tag;
    private int m_frame;
    private int m_plane;
    private int m_hashCode;
  }

  /// <summary>
  /// Per-item values held in a storage. A new entry starts with rotation 0, and later storePosition
  /// calls replace only Position, so any rotation is kept.
  /// </summary>
  public class Attributes
  {
    public Attributes(Point pos)
    {
      Point boundPos = pos;

      this.m_pos = boundPos;
      this.m_rotation = 0.0f;
    }

    public Point Position
    {
      get { return this.m_pos; }
      set { this.m_pos = value; }
    }

    public float Rotation
    {
      get { return this.m_rotation; }
      set { this.m_rotation = value; }
    }

    private Point m_pos;
    private float m_rotation;
  }


  public class PositionStorage
  {
    public PositionStorage()
    {
      this.m_rotationAttributesModified = false;
      this.m_containsRotationCachedValue = false;

      // Runs the full reset so that the dictionary and the default storage exist before any other
      // method runs; most methods use m_namedAttributeStorage without a null check.
      removePositions();
    }

    public void storePosition(GalleryItemReference item, Point pos, StorageKey storageKey)
    {
      Dictionary<int, Attributes> storage = null;
      Attributes attributes = null;

      if (null == item)
        throw new ArgumentNullException("given GalleryItemReference must be not null");

      if (null == storageKey)
        throw new ArgumentNullException("given StorageKey must be not null");

      storage = null;
      // Storages are created on first write, so storing under a new key makes
      // containsPositions(key) true afterwards.
      if (false == this.m_namedAttributeStorage.TryGetValue(storageKey, out storage))
      {
        storage = new Dictionary<int, Attributes>();
        this.m_namedAttributeStorage[storageKey] = storage;
      }

      attributes = null;
      if (false == storage.TryGetValue(item.Index, out attributes))
        storage[item.Index] = new Attributes(pos);
      else
        attributes.Position = pos;
    }

    public void storePosition(GalleryItemReference item, Point pos, String storageTag)
    {
      this.storePosition(item, pos, StorageKey.createPlaneSpecificStorageKey(storageTag, item));
    }

    public void storePosition(GalleryItemReference item, Point pos)
    {
      String storageTag = PositionStorage.DefaultStorageTag;
      this.storePosition(item, pos, StorageKey.createPlaneSpecificStorageKey(storageTag, item));
    }

    public Point retrievePosition(GalleryItemReference item, String storageTag)
    {
      return this.retrievePosition(item, StorageKey.createPlaneSpecificStorageKey(storageTag, item));
    }

    /// <summary>
    /// Returns Point.Empty (0,0) for a null key or item, an unknown key or an unstored index, so a
    /// stored (0,0) cannot be told apart from a missing position.
    /// </summary>
    public Point retrievePosition(GalleryItemReference item, StorageKey storageKey)
    {
      Attributes attributes = null;
      Dictionary<int, Attributes> storage = null;

      if (null != storageKey && null != item && this.m_namedAttributeStorage.TryGetValue(storageKey, out storage))
      {
        attributes = null;
        if (storage.TryGetValue(item.Index, out attributes))
          return attributes.Position;
      }

      return Point.Empty;
    }

    public Point retrievePosition(GalleryItemReference item)
    {
      String storageTag = PositionStorage.DefaultStorageTag;
      return this.retrievePosition(item, StorageKey.createPlaneSpecificStorageKey(storageTag, item));
    }

    /// <summary>
    /// Matches on the tag only, across every frame and plane variant, and counts a storage even
    /// when it holds no entries; because of the default storage, this is true for DefaultStorageTag
    /// right after construction.
    /// </summary>
    public bool containsPositions(String storageTag)
    {
      if (null == storageTag)
        return false;

      foreach (KeyValuePair<StorageKey, Dictionary<int, Attributes>> pair in this.m_namedAttributeStorage)
      {
        if (pair.Key.Tag.Equals(storageTag))
          return true;
      }

      return false;
    }

    /// <summary>
    /// Unlike the tag overload, this returns false for a storage that exists but is empty.
    /// </summary>
    public bool containsPositions(StorageKey storageKey)
    {
      Dictionary<int, Attributes> storage = null;

      if (null == storageKey)
        return false;

      storage = null;
      if (this.m_namedAttributeStorage.TryGetValue(storageKey, out storage))
        return (storage.Count > 0);

      return false;
    }

    /// <summary>
    /// With a null key, this is true when more than one storage exists. Otherwise only
    /// plane-specific storages under DefaultStorageTag count. For example, with keys (default),
    /// (default,0,1) and (default,0,2), passing (default,0,1) returns true because of
    /// (default,0,2). The tag-only default key never counts, and storages under other tags are
    /// ignored.
    /// </summary>
    public bool containsPositionsOtherThan(StorageKey storageKey)
    {
      if (null == storageKey)
        return (m_namedAttributeStorage.Keys.Count > 1);

      foreach (KeyValuePair<StorageKey, Dictionary<int, Attributes>> pair in this.m_namedAttributeStorage)
      {
        if (pair.Key.Equals(storageKey))
          continue;

        if (pair.Key.Tag.Equals(PositionStorage.DefaultStorageTag) && pair.Key.Plane >= 0)
          return true;
      }

      return false;
    }

    public void removePositions(String storageTag)
    {
      if (null == storageTag)
        return;

      // Keys are collected first because removing from a Dictionary while enumerating it throws
      // InvalidOperationException. Each removal goes through removePositions(StorageKey), which
      // keeps the rotation cache correct.
      List<StorageKey> keyList = new List<StorageKey>();
      foreach (KeyValuePair<StorageKey, Dictionary<int, Attributes>> pair in this.m_namedAttributeStorage)
      {
        if (pair.Key.Tag.Equals(storageTag))
          keyList.Add(pair.Key);
      }

      foreach (var key in keyList)
        removePositions(key);
    }

    public void removePositions(StorageKey storageKey)
    {
      if (null == storageKey)
        return;

      // When the cache says rotations exist and is not already dirty, this marks it dirty if the
      // storage being dropped holds a rotation, so the next containsRotations() rescans. When the
      // cache says there are no rotations, removing a storage cannot change that.
      if (this.m_containsRotationCachedValue && false == this.m_rotationAttributesModified)
        this.m_rotationAttributesModified = this.containsRotations(storageKey);

      this.m_namedAttributeStorage.Remove(storageKey);
    }

    public void removePositions()
    {
      // Full reset: drops every storage and clears both rotation flags, since no rotation remains
      // afterwards.
      this.m_namedAttributeStorage = new Dictionary<StorageKey, Dictionary<int, Attributes>>();

      // create default storage
      m_namedAttributeStorage[new StorageKey(PositionStorage.DefaultStorageTag)] = new Dictionary<int,Attributes>();

      this.m_rotationAttributesModified = false;
      this.m_containsRotationCachedValue = false;
    }

    public void removePositionsExcept(StorageKey storageKey)
    {
      // NULL allowed - equivalent with removePositions
      if (null == storageKey)
        this.removePositions();
      else
      {
        // Removes every other storage one at a time, including the default storage unless it is
        // the kept key.
        List<StorageKey> keyList = new List<StorageKey>();
        foreach (KeyValuePair<StorageKey, Dictionary<int, Attributes>> pair in this.m_namedAttributeStorage)
        {
          if (pair.Key.Equals(storageKey))
            continue;

          keyList.Add(pair.Key);
        }

        foreach (var key in keyList)
          this.removePositions(key);
      }
    }

    public bool isEmpty()
    {
      // True only after every storage, the default one included, has been removed; a freshly reset
      // instance is not empty.
      return (0 == m_namedAttributeStorage.Count);
    }

    public void storeRotationAttribute(GalleryItemReference item, int rotation)
    {
      Dictionary<int, Attributes> storage = null;
      Attributes attributes = null;

      if (null == item)
        throw new ArgumentNullException("given GalleryItemReference must be not null");

      // A rotation always goes to the default-tag storage for the item, which is per-plane for
      // TileItemGroup items.
      StorageKey storageKey = StorageKey.createPlaneSpecificStorageKey(PositionStorage.DefaultStorageTag, item);

      storage = null;
      if (false == this.m_namedAttributeStorage.TryGetValue(storageKey, out storage))
      {
        storage = new Dictionary<int, Attributes>();
        this.m_namedAttributeStorage[storageKey] = storage;
      }


      attributes = null;
      // A rotation is recorded only for an item that already has an Attributes entry; otherwise
      // the call leaves just an empty storage for the key.
      if (storage.TryGetValue(item.Index, out attributes))
      {
        // The flag becomes dirty if it was already dirty, if the cache said rotations exist (this
        // store may have set the last one to 0), or if the new value is non-zero. For example,
        // with the cache false and a rotation of 0, the flag stays false, since no rotation can
        // have appeared.
        attributes.Rotation = rotation;

        // boolean optimization: once the modified flag is set, caching is pointless
        this.m_rotationAttributesModified = (this.m_rotationAttributesModified || this.m_containsRotationCachedValue || (0 != rotation));
      }
    }

    /// <summary>
    /// Returns 0 when the key, storage or entry is missing; the int cast truncates the stored float
    /// toward zero.
    /// </summary>
    public int retrieveRotationAttribute(GalleryItemReference item, StorageKey storageKey)
    {
      Attributes attributes = null;
      Dictionary<int, Attributes> storage = null;

      if (null == item)
        throw new ArgumentNullException("given GalleryItemReference must be not null");

      storage = null;
      if (null != storageKey && null != item && this.m_namedAttributeStorage.TryGetValue(storageKey, out storage))
      {
        attributes = null;
        if (storage.TryGetValue(item.Index, out attributes))
          return (int) attributes.Rotation;
      }

      return 0;
    }

    public int retrieveRotationAttribute(GalleryItemReference item)
    {
      if (null == item)
        throw new ArgumentNullException("given GalleryItemReference must be not null");

      StorageKey storageKey = StorageKey.createPlaneSpecificStorageKey(PositionStorage.DefaultStorageTag, item);
      return this.retrieveRotationAttribute(item, storageKey);
    }

    public bool containsRotations(String storageTag)
    {
      if (null == storageTag)
        return false;

      // Checks only the tag-only storage (frame and plane -1) for that tag, never its per-plane
      // storages.
      return this.containsRotations(new StorageKey(storageTag));
    }

    public bool containsRotations(StorageKey storageKey)
    {
      Dictionary<int, Attributes> storage = null;

      if (null == storageKey)
        return false;

      storage = null;
      if (this.m_namedAttributeStorage.TryGetValue(storageKey, out storage))
      {
        foreach (var item in storage.Values)
        {
          if (0.0f != item.Rotation)
            return true;
        }
      }

      return false;
    }

    public bool containsRotations()
    {
      // Returns the cached answer unless a change has set the dirty flag. In that case it rescans
      // every storage, stops at the first one with a non-zero rotation, and stores the result as
      // clean.
      if (false == this.m_rotationAttributesModified)
        return this.m_containsRotationCachedValue;

      // boolean optimization: once the modified flag is set, caching is pointless

      this.m_rotationAttributesModified = false;
      this.m_containsRotationCachedValue = false;
      
      foreach (var storageKey in this.m_namedAttributeStorage.Keys)
      {
        if (this.containsRotations(storageKey))
        {
          this.m_containsRotationCachedValue = true;
          break;
        }
      }

      return this.m_containsRotationCachedValue;
    }

    public void removeRotations()
    {
      // There is nothing to clear when the cache is clean and says there are no rotations.
      if (false == this.m_rotationAttributesModified)
      {
        // boolean optimization: once the modified flag is set, caching is pointless

        if (false == this.m_containsRotationCachedValue)
          return;
      }

      // Zeroes every rotation in every storage, whatever its tag, then marks the cache clean with
      // no rotations.
      foreach (var dict in this.m_namedAttributeStorage.Values)
      {
        foreach (var values in dict.Values)
        {
          values.Rotation = 0;
        }
      }

      this.m_rotationAttributesModified = false;
      this.m_containsRotationCachedValue = false;
    }

    /// <summary>
    /// Makes secondKey refer to the same inner dictionary object as existingKey, so later stores or
    /// rotation changes through either key show under both, while removing one key leaves the
    /// other's entries in place. Any previous storage of secondKey is dropped, and if existingKey
    /// has no storage, secondKey ends up absent. A null secondKey does nothing.
    /// </summary>
    public void linkPositions(StorageKey existingKey, StorageKey secondKey)
    {
      Dictionary<int, Attributes> dict = null;
      if (null == existingKey)
        throw new ArgumentNullException("given existing StorageKey must be not null");
      
      if (null == secondKey)
        return;

      if (this.m_namedAttributeStorage.ContainsKey(secondKey))
        m_namedAttributeStorage.Remove(secondKey);

      dict = null;
      if (this.m_namedAttributeStorage.TryGetValue(existingKey, out dict))
        this.m_namedAttributeStorage[secondKey] = dict;
    }

    /// <summary>
    /// The tag of the default storage and of every key built when a caller passes a null tag or
    /// none.
    /// </summary>
    public static String DefaultStorageTag = "TilePositions";

    /// <summary>
    /// The outer key selects a storage; the inner key is GalleryItemReference.Index.
    /// </summary>
    private Dictionary<StorageKey, Dictionary<int, Attributes>> m_namedAttributeStorage;
    /// <summary>
    /// Dirty flag: true when the cached value may be stale and containsRotations() must rescan.
    /// </summary>
    private bool m_rotationAttributesModified;
    /// <summary>
    /// The last computed answer to whether any stored rotation is non-zero; it is valid only while
    /// the dirty flag is false.
    /// </summary>
    private bool m_containsRotationCachedValue;
  }
}
