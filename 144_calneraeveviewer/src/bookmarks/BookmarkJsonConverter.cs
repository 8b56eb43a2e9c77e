using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.eveviewer.bookmarks
{
    /// <summary>
    /// Converts all previously written and supported <see cref="Bookmark"/> JSON versions to <see cref="Bookmark"/>.
    /// </summary>
    internal class BookmarkJsonConverter : JsonConverter
    {
        #region Constants
        /// <summary>
        /// Property names are taken from the Bookmark members, so renaming a member renames the
        /// JSON key that is probed here.
        /// </summary>
        internal const string Property_ReadVersion = nameof(Bookmark.ReadVersion);
        internal const string Property_WriteVersion = nameof(Bookmark.WriteVersion);

        /// <summary>
        /// Minimum supported read version.
        /// Ideally, this should never happen, as it would mean that the oldest bookmarks can not be loaded anymore.
        /// But implementing this is no problem if we keep the old classes.
        /// </summary>
        internal static int SupportedReadMin = 21205;

        /// <summary>
        /// Maximum supported read version.
        /// This needs to be increased as soon as the classes change and thus require an update of the read version.
        /// </summary>
        internal static int SupportedReadMax = 30100; 
        #endregion Constants

        #region Methods

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Bookmark));
        }

        /// <summary>
        /// Only reading is customised; with CanWrite false, Newtonsoft writes Bookmark with its
        /// default serialization.
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// Returns null for JSON null, unsupported versions or any exception, so callers never see
        /// a parse failure.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                JToken jObject = JToken.ReadFrom(reader);
                if (jObject == null)
                {
                    return null;
                }

                int? readVersion = (int?)jObject[Property_ReadVersion];
                int? writeVersion = (int?)jObject[Property_WriteVersion];

                //Handle where there is no version property at all.
                if (readVersion == null)
                {
                    // JSON without ReadVersion is treated as the oldest format and upgraded
                    // through BookmarkConverter.
                    Bookmark_021204 bookmarkv210300 = jObject.ToObject<Bookmark_021204>(serializer);
                    return BookmarkConverter.Convert(bookmarkv210300);
                }

                //Some known bookmarks but read version is too old or too new
                if (readVersion.Value < SupportedReadMin || readVersion > SupportedReadMax)
                {
                    return null;
                }

                // The token was already consumed from the original reader, so it is replayed
                // through a token reader.
                using (var jsonReader = new JTokenReader(jObject))
                {
                    Bookmark bookmark = new Bookmark();
                    // Populate fills this instance without asking converters for the root type;
                    // ToObject<Bookmark> would re-enter this converter.
                    serializer.Populate(jsonReader, bookmark);

                    // If WriteVersion is absent, the cast throws and the catch turns the result
                    // into null.
                    VerifyBookmark(bookmark, (int)writeVersion);

                    return bookmark;
                }

            }
            catch (Exception e)
            {
                return null;
            }

        }

        /// <summary>
        /// Fills Camera0301 for write versions that predate it; other versions keep whatever was
        /// read.
        /// </summary>
        private void VerifyBookmark(Bookmark bookmark, int writeVersion)
        {
            if (writeVersion == 21205)
            {
                bookmark.Camera0301 = new CameraProperties0301();
                bookmark.Camera0301.ModelTransformation = SharpDX.Matrix.Identity;
            }
            else if (writeVersion == 30000)
            {
                //Old bookmarks where followed from origin in reverse direction
                bookmark.Camera0301 = new CameraProperties0301(bookmark.Camera);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        } 
        #endregion Methods
    }
}
