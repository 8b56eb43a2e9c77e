/*
 * Keeps an in-memory list of bookmarks for the current scope in step with the document's metadata
 * store. Loading queries the entries tagged MetadataTag for the scope id, in id order, and
 * deserialises each one; an unreadable entry becomes a placeholder with no Value. Create, refresh,
 * remove and import run command objects through Browser.ExecuteCommand and then update the list.
 * Failures reach the user through DialogErrorHandler as warnings or errors. Applying a bookmark
 * turns it into model changes and raises them on the internal model.
 */
using calnera.browser;
using calnera.browser.executioncontexts;
using calnera.ImageAbstraction;
using calnera.eve.model;
using imagecore.license;
using imagecore.metadata;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace calnera.eveviewer.bookmarks
{
    internal class BookmarkHandler
    {
        /// <summary>
        /// This tag is used both to query bookmarks and to tag new entries in BookmarkCommand, so
        /// changing it hides previously stored bookmarks.
        /// </summary>
        public const string MetadataTag = "EveViewerBookmark";

        internal static readonly ILogger Log = LogManager.GetLogger<BookmarkHandler>();

        /// <summary>
        /// Used by both CreateBookmark and RefreshBookmark. It is a public static field, so
        /// changing it affects every handler.
        /// </summary>
        public static Size DefaultThumbSize = new Size(156, 83);

        /// <summary>
        /// Loaded entries are sorted by ascending id, and later additions are appended. The int
        /// indices taken by RemoveBookmark and ApplyBookmark refer to this order.
        /// </summary>
        private readonly List<BookmarkMetadata> bookmarks;

        private readonly EveViewerModel viewModel;

        private readonly DialogErrorHandler errorHandler;

        public int BookmarkCount
        {
            get { return bookmarks.Count; }
        }

        public BookmarkHandler(EveViewerModel viewModel)
        {
            bookmarks = new List<BookmarkMetadata>();
            this.viewModel = viewModel;

            errorHandler = new DialogErrorHandler();
        }

        public BookmarkMetadata[] GetBookmarks()
        {
            return bookmarks.ToArray();
        }

        public bool HasBookmark(long metadataId)
        {
            return bookmarks.Any(x => x.Id == metadataId);
        }

        /// <summary>
        /// The event is fired when the bookmark list is refreshed.
        /// </summary>
        public event EventHandler BookmarksChanged;

        /// <summary>
        /// The list is cleared first. If the store fails partway, it keeps whatever loaded before
        /// the failure, and BookmarksChanged fires in every case.
        /// </summary>
        public void LoadBookmarksForScope()
        {
            bookmarks.Clear();

            MetadataQuery query = new MetadataQuery
            {
                Tag = MetadataTag,
                Parts = MetadataEntryParts.Basic,
                ScopeId = viewModel.getScope().Id,
            };

            try
            {
                using (var store = viewModel.getDocument().CreateMetadataStore())
                {
                    // The query fetched only the Basic parts, so each entry's Value part is loaded
                    // separately before deserialising.
                    foreach (MetadataEntry entry in store.Query(query).OrderBy(x => x.Id))
                    {
                        try
                        {
                            store.LoadParts(entry, MetadataEntryParts.Value);
                            Bookmark eveBookmark = BookmarkSerializer.Instance.LoadBookmark(entry.StringValue);
                            // A null result from LoadBookmark is skipped, while an exception
                            // produces the placeholder below.
                            if (eveBookmark != null)
                            {
                                BookmarkMetadata bookmark = new BookmarkMetadata
                                {
                                    Id = entry.Id,
                                    Name = entry.Name,
                                    Value = eveBookmark,
                                };

                                this.bookmarks.Add(bookmark);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The placeholder keeps the entry's id so it can still be removed. Its
                            // null Value keeps it out of ExportBookmarks, and ApplyBookmark
                            // rejects it.
                            BookmarkMetadata invalidBookmark = new BookmarkMetadata { Id = entry.Id, Name = "Invalid bookmark" };
                            this.bookmarks.Add(invalidBookmark);

                            // Prevent application from crashing due to malformed bookmark in metadata
                            Log.Error($"Error loading bookmark {entry.Id}, can not read bookmark metadata", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Prevent application from crashing due to malformed metadata file.
                Log.Error("Error loading bookmarks, possibly corrupted metadata file", ex);
            }

            OnBookmarksChanged(EventArgs.Empty);
        }

        public void ClearBookmarks()
        {
            bookmarks.Clear();

            OnBookmarksChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Indices at or beyond Count are ignored.
        /// </summary>
        public void RemoveBookmark(int index)
        {
            if (index >= bookmarks.Count)
            {
                return;
            }
            Remove(bookmarks[index]);
        }

        public void Remove(BookmarkMetadata bookmarkMetadata)
        {
            if (bookmarkMetadata == null)
            {
                return;
            }

            if (bookmarkMetadata.Id != -1)
            {
                // The bookmark leaves the list only if the store removal succeeds. On failure it
                // stays, and an error dialog is shown.
                if (Browser.ExecuteCommand(new RemoveBookmarkCommand(viewModel.getDocument(), bookmarkMetadata)))
                {
                    bookmarks.Remove(bookmarkMetadata);
                }
                else
                {
                    HandleError("The selected bookmark can not be removed. Updating the document metadata was not possible.");
                }
            }

            OnBookmarksChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Momentum is stopped and the interactive operation ended before the scene is captured.
        /// </summary>
        public void CreateBookmark()
        {
            if (viewModel.InternalModel.RenderSettings.MomentumModeActive)
            {
                viewModel.InternalModel.RenderSettings.resetMomentum();
                viewModel.InternalModel.EndInteractiveOperation();
            }

            BookmarkMetadata bookmark = new BookmarkMetadata
            {
                Id = -1,
                Name = "Bookmark",
                Value = Bookmark.CreateBookmarkThumbnail(viewModel, DefaultThumbSize),
            };

            // The bookmark is added to the list even if saving fails. Its Id then stays -1,
            // because CreatedId changes only after a successful redo.
            CreateBookmarkCommand cmd = new CreateBookmarkCommand(viewModel.getDocument(), viewModel.getScope(), bookmark);
            // Saving the bookmark data can not be executed undone.
            if (!Browser.ExecuteCommand(cmd))
            {
                HandleWarning("The selected bookmark could not be saved in the document. However, you can use the bookmark until you close the document.");
            }
            bookmark.Id = cmd.CreatedId;
            bookmarks.Add(bookmark);

            OnBookmarksChanged(EventArgs.Empty);
        }

        /// <summary>
        /// The bookmark's Value is replaced with a fresh capture and thumbnail. The store is
        /// written only for bookmarks that have a stored id.
        /// </summary>
        public void RefreshBookmark(BookmarkMetadata bookmarkMetadata)
        {
            bookmarkMetadata.Value = Bookmark.CreateBookmarkThumbnail(viewModel, DefaultThumbSize);
            if (bookmarkMetadata.Id != -1)
            {
                UpdateBookmarkCommand cmd = new UpdateBookmarkCommand(viewModel.getDocument(), viewModel.getScope(), bookmarkMetadata);
                if (!Browser.ExecuteCommand(cmd))
                {
                    HandleWarning("The selected bookmark can not be replaced in the document.However, you can use the updated bookmark until you close the document.");
                }
            }

            OnBookmarksChanged(EventArgs.Empty);
        }
        
        protected void OnBookmarksChanged(EventArgs e)
        {
            BookmarksChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Null entries from the import are skipped. The ExecuteCommand result is not checked, so
        /// an entry whose save failed is still listed, with Id -1.
        /// </summary>
        public void ImportBookmarks(string filename)
        {
            NamedBookmark[] namedBookmarks = BookmarkSerializer.Instance.Import(filename);
            if (namedBookmarks == null)
            {
                return;
            }

            foreach (var namedBookmark in namedBookmarks)
            {
                if (namedBookmark != null)
                {
                    BookmarkMetadata bookmarkMetadata = new BookmarkMetadata
                    {
                        Name = namedBookmark.Name,
                        Value = namedBookmark.Value
                    };

                    CreateBookmarkCommand cmd = new CreateBookmarkCommand(viewModel.getDocument(), viewModel.getScope(), bookmarkMetadata);
                    Browser.ExecuteCommand(cmd);
                    bookmarkMetadata.Id = cmd.CreatedId;
                    bookmarks.Add(bookmarkMetadata);
                }
            }
        }

        public void ExportBookmarks(string filename)
        {
            // Entries without a Value, such as placeholders for unreadable bookmarks, are left out
            // of the export.
            BookmarkSerializer.Instance.Export(bookmarks.Where(b => b.Value != null).ToArray(), filename);
        }

        /// <summary>
        /// This index overload throws on a bad index or an empty bookmark, whereas the object
        /// overload shows an error dialog instead.
        /// </summary>
        public void ApplyBookmark(int index)
        {
            if (index >= bookmarks.Count)
            {
                throw new IndexOutOfRangeException("The requested bookmark was not found.");
            }

            var bookmark = bookmarks[index];
            if (bookmark == null || bookmark.Value == null)
            {
                throw new InvalidOperationException("The requested bookmark is empty or corrupted.");
            }

            ApplyBookmark(bookmark);
        }

        public void ApplyBookmark(BookmarkMetadata bookmark)
        {
            if (bookmark == null || bookmark.Value == null)
            {
                HandleError("The selected bookmark is corrupted and can not be restored.");
                return;
            }

            // ApplyTo only writes the settings. The combined change flags are raised on the
            // internal model afterwards, as one notification.
            EveModelChanges changes = bookmark.Value.ApplyTo(viewModel);

            viewModel.InternalModel.RaiseModelChanges(changes);
        }

        /// <summary>
        /// Returns true only when object loading for the current time point is finished and no mesh
        /// is loading.
        /// </summary>
        public bool IsLoadingFinished()
        {
            bool isObjectLoaded =      viewModel.ViewerStatus.IsObjectLoadingCurrentTimepointFinished;
            bool isMeshLoaded = !viewModel.ViewerStatus.MeshLoadingStatus.IsLoading;

            return isObjectLoaded && isMeshLoaded;
        }

        private void HandleWarning(string message)
        {
            HandleError(message, true); // as warning
        }

        /// <summary>
        /// Every message gets the same hint text and ErrorSolution.Continue. Only the error type
        /// differs between warning and error.
        /// </summary>
        private void HandleError(string message, bool isWarning = false)
        {
            ErrorDescription ed = new ErrorDescription(message,
                    "This could be due to a corrupted metadata file. Check the error log for more information.",
                    ErrorSolution.Continue
                );

            ed.ErrorType = isWarning ? ErrorDescriptionType.Warning : ErrorDescriptionType.Error;

            errorHandler.HandleError(ed);
        }
    }
}
