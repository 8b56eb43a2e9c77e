/*
 * Turns bookmarks into JSON and back through one shared instance. Single bookmarks are saved and
 * loaded as strings, and errors become null. Files hold an array of name/bookmark pairs. Export
 * writes indented JSON and lets IO errors propagate. Import returns an empty array on any failure.
 * The saving paths add MVectorConverter, so vectors appear as X/Y/Z objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace calnera.eveviewer.bookmarks
{
    internal class BookmarkSerializer
    {
        #region Constructor

        public static BookmarkSerializer Instance = new BookmarkSerializer();

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Serializes bookmark to json string.
        /// </summary>
        /// <param name="bookmark"></param>
        /// <returns>Json string or null in case of errors.</returns>
        public string SaveBookmark(Bookmark bookmark)
        {
            try
            {
                // Any serialization exception is swallowed and reported as a null result.
                string serialized = JsonConvert.SerializeObject(bookmark, MVectorConverter.Instance);
                return serialized;
            }
            catch (Exception e)
            {
                return null;
            }

        }

        /// <summary>
        /// Deserializes a bookmark from a json string.
        /// </summary>
        /// <param name="json"></param>
        /// <returns>Bookmark or null in case of error.</returns>
        public Bookmark LoadBookmark(string json)
        {
            try
            {
                // Uses Json.NET's default settings with no extra converters; any exception yields
                // null.
                Bookmark bookmark = JsonConvert.DeserializeObject<Bookmark>(json);
                return bookmark;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// A missing file, unreadable file or malformed JSON gives an empty array. A file that
        /// holds JSON null gives null.
        /// </summary>
        public NamedBookmark[] Import(string filename)
        {
            try
            {
                var serializer = new JsonSerializer();
                NamedBookmark[] bookmarks;
                using (StreamReader file = File.OpenText(filename))
                {
                    using (JsonTextReader reader = new JsonTextReader(file))
                    {
                        bookmarks = serializer.Deserialize<NamedBookmark[]>(reader);
                    }
                }
                return bookmarks;
            }
            catch
            {
                return Array.Empty<NamedBookmark>();
            }
            
        }

        public void Export(BookmarkMetadata[] bookmarks, string filename)
        {
            // File.CreateText overwrites an existing file. Exceptions are not caught here.
            using (StreamWriter file = File.CreateText(filename))
            {
                // Only the name and bookmark are exported, so the id and cached thumbnail are left
                // out. The projection is enumerated lazily during Serialize, while the file is
                // still open.
                IEnumerable<NamedBookmark> namedBookmarks = bookmarks.Select(x => new NamedBookmark() { Name = x.Name, Value = x.Value });

                JsonSerializer serializer = JsonSerializer.CreateDefault();
                serializer.Formatting = Formatting.Indented;
                serializer.Converters.Add(MVectorConverter.Instance);

                serializer.Serialize(file, namedBookmarks);
            }
        } 

        #endregion Methods
    }
}
