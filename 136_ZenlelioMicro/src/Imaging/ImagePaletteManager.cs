/*
 * Keeps one shared registry of palettes by name: those opened from embedded resources or files,
 * and a short most-recent-first list of palettes used lately. TryOpen caches each palette it loads
 * and each name it could not find, all under a lock on the open collection, so a found or missing
 * name is not looked up again. FromLookupTable builds a standalone palette from a lookup table
 * without registering it. The recently used list is guarded by its own separate lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.SharedPatterns.Collections;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging
{
    public class ImagePaletteManager
    {
        /// <summary>
        /// Upper bound on the length of the recently used list.
        /// </summary>
        private const int MaxRecentlyUsed = 5;

        /// <summary>
        /// Lazy creates the single instance on the first read of Instance, and its default mode
        /// lets only one thread run the factory.
        /// </summary>
        private static readonly Lazy<ImagePaletteManager> lazy = new Lazy<ImagePaletteManager>(() => new ImagePaletteManager());

        /// <summary>
        /// Names with no resource or file; the list is created on the first miss.
        /// </summary>
        private List<string> noResource;
        private OpenImagePaletteCollection openItems = new OpenImagePaletteCollection();
        private OpenImagePaletteCollection recentlyUsedItems = new OpenImagePaletteCollection();
        private object lockRecentlyUsed = new object();

        private ImagePaletteManager()
        {
        }

        public static ImagePaletteManager Instance => lazy.Value;

        /// <summary>
        /// Returns null when the table has no entry of that name; otherwise samples every 16th
        /// lookup index and divides each value by 16, so entry 255 reads index 4080 and a value of
        /// 4095 becomes 255.
        /// </summary>
        public ImagePalette FromLookupTable(LookupTableCollection lookupTables, string name)
        {
            Stopwatch sw = Stopwatch.StartNew();

            LookupTable lookup = lookupTables.Find(name);
            if (lookup == null)
            {
                return null;
            }

            var result = new ImagePalette();

            ImagePalette.PaletteEntry[] entries = new ImagePalette.PaletteEntry[256];
            const int mult = 16;
            const float scale = 1f / mult;

            for (int i = 0; i < 256; i++)
            {
                int index = i * mult;
                entries[i].Red = (byte)(lookup.GetRed(index) * scale);
                entries[i].Green = (byte)(lookup.GetGreen(index) * scale);
                entries[i].Blue = (byte)(lookup.GetBlue(index) * scale);
            }

            // The setter also marks the new palette as initialized.
            result.Items = entries;

            sw.Stop();

            return result;
        }

        /// <summary>
        /// The palette of the name: an opened one, else one loaded from the palette file of that name
        /// among this library's resources or on disk; null when there is none. Names that were not
        /// found are remembered and not looked up again.
        /// </summary>
        public ImagePalette TryOpen(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // One lock covers the cache check, the load and the insert, so two callers asking for
            // the same name do not both load it.
            lock (this.openItems)
            {
                if (this.openItems.Contains(name))
                {
                    return this.openItems[name];
                }

                // Misses are compared ignoring case.
                if (this.noResource != null && this.noResource.Contains(name, StringComparer.OrdinalIgnoreCase))
                {
                    return null;
                }

                var assembly = typeof(ImagePaletteManager).Assembly;
                // The embedded resource with ".lut" appended is tried first, then the name as
                // given, then the name as a file path.
                var stream = ResourceHelper.TryGetResourceStream(assembly, name + ".lut") ?? ResourceHelper.TryGetResourceStream(assembly, name);
                if (stream == null && System.IO.File.Exists(name))
                {
                    stream = System.IO.File.OpenRead(name);
                }

                if (stream == null)
                {
                    (this.noResource ??= new List<string>()).Add(name);
                    return null;
                }

                var palette = new ImagePalette { Name = name };
                // Load disposes the stream through its reader; if parsing throws, the name is
                // neither cached nor recorded as missing.
                palette.Load(stream);
                this.openItems.Add(palette);
                return palette;
            }
        }

        public ImagePalette[] GetRecentlyUsedItems()
        {
            lock (this.lockRecentlyUsed)
            {
                return recentlyUsedItems.GetArray();
            }
        }

        public void AddToRecentlyUsedItems(ImagePalette palette)
        {
            lock (this.lockRecentlyUsed)
            {
                // Trims from the end to at most four items first, so the insert below leaves no
                // more than five.
                while (this.recentlyUsedItems.Count >= MaxRecentlyUsed)
                {
                    this.recentlyUsedItems.RemoveAt(this.recentlyUsedItems.Count - 1);
                }

                // Removing the same instance first moves a reused palette to the front instead of
                // listing it twice.
                if (this.recentlyUsedItems.Contains(palette))
                {
                    this.recentlyUsedItems.Remove(palette);
                }

                if (this.recentlyUsedItems.Count == 0)
                {
                    this.recentlyUsedItems.Add(palette);
                    return;
                }

                // A different palette with the same name already in the list blocks the insert,
                // leaving the list as it was.
                if (!this.recentlyUsedItems.Contains(palette.Name))
                {
                    this.recentlyUsedItems.Insert(0, palette);
                }
            }
        }

        private sealed class OpenImagePaletteCollection : CaseInsensitiveObservableKeyedCollection<ImagePalette>
        {
            /// <summary>
            /// Copies into a new array so callers can use it after the lock is released.
            /// </summary>
            public ImagePalette[] GetArray()
            {
                ImagePalette[] result = new ImagePalette[this.Count];
                for (int i = 0; i < this.Count; i++)
                {
                    result[i] = this[i];
                }

                return result;
            }

            /// <summary>
            /// Items are keyed by palette name, which is what the name lookups in TryOpen and
            /// AddToRecentlyUsedItems use.
            /// </summary>
            protected override string GetKeyForItem(ImagePalette item)
            {
                return item.Name;
            }
        }
    }
}
