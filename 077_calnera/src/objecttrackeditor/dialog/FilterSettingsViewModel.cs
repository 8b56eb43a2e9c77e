/*
 * Loads the tags of an image's scope from an object store into a list of TagReference items and
 * keeps a tag filter selection beside it. SetSource replaces the document, image and storage type,
 * moves the ObjectChanged subscription to the new document, picks a store factory only for
 * non-Local storage, and then reloads. Each reload passes its work to BrowserUI.RunUI, builds a
 * new list, marks items whose names appear in Selection.Tags, swaps it into Items and raises
 * ItemsChanged. UpdateSelection changes only Selection and raises SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using calnera.browser;
using calnera.browser.image;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.objectstoreui.data;
using calnera.objecttrackeditor.trackeditormodel;

namespace calnera.objecttrackeditor.dialog
{
    public class FilterSettingsViewModel
    {
        /// <summary>
        /// Null when there is no document or the storage is Local, so LoadItems then yields an
        /// empty list.
        /// </summary>
        private IObjectStoreFactory m_storeFactory;

        public Document Document { get; private set; }
        public IImage5D Image { get; private set; }
        public DocumentStorageType StorageType { get; private set; }
        public List<TagReference> Items { get; private set; } = new List<TagReference>();
        public FreeSpotSelection Selection { get; private set; } = new FreeSpotSelection();

        public event EventHandler ItemsChanged;
        public event EventHandler SelectionChanged;

        protected void OnItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void SetSource(Document document, IImage5D image, DocumentStorageType storageType)
        {
            // Detach from the previous document first so it no longer triggers reloads; passing
            // the same document again removes the handler and adds it back once.
            if (Document != null)
                Document.ObjectChanged -= LoadItems;

            Document = document;
            Image = image;
            StorageType = storageType;

            // Local storage gets neither a subscription nor a store factory, so its tag list stays
            // empty.
            if (Document != null && StorageType != DocumentStorageType.Local)
            {
                // to refresh UI after tagging changed
                Document.ObjectChanged += LoadItems;

                m_storeFactory = objectstore.commands.DocumentObjectStore.GetStore(Document, storageType);
            }
            else
                m_storeFactory = null;

            // Reload now; the null arguments are fine because LoadItems never reads them.
            LoadItems(null, null);
        }

        /// <summary>
        /// Existing items keep their Selected flags until the next LoadItems, which recomputes them
        /// from these tags.
        /// </summary>
        public void UpdateSelection(int? objectType, string[] tags, bool allTags)
        {
            Selection.ObjectType = objectType;
            Selection.Tags = tags;
            Selection.AllTags = allTags;

            OnSelectionChanged();
        }

        private void LoadItems(object sender, ObjectEventArgs args)
        {
            BrowserUI.RunUI(() =>
            {
                List<TagReference> list = new List<TagReference>();
                // Read once into locals so the null check and the store access below see the same
                // factory and image.
                IObjectStoreFactory storeFactory = m_storeFactory;
                IImage5D image = Image;

                if (storeFactory != null && image != null)
                {
                    using (var commands = storeFactory.CreateCommands())
                    {
                        ScopeID scopeId = commands.GetScopeID(image);
                        var items = commands.GetTagsForScope(scopeId).Select(tag => new TagReference()
                        {
                            TagId = tag.Id,
                            TagName = tag.Name
                        });
                        list.AddRange(items);
                    }
                }

                // restore selected state from selection
                string[] selection = Selection.Tags ?? new string[0];
                // Matching is exact string equality on names, e.g. Tags {"cell"} selects only an
                // item named "cell"; null Tags selects nothing.
                foreach (var item in list)
                {
                    item.Selected = selection.Any(str => str == item.TagName);
                }

                // A fresh list is assigned instead of editing the old one, so listeners never see
                // a half-filled Items.
                Items = list;

                OnItemsChanged();
            });
        }
    }
}
