/*
 * Holds the program's shared constants: delimiters, single characters, the default text encoding
 * and language, a date format string and sentinel values.
 */
using System.Text;

namespace com.quararex.common {
    public class SharedConstants {
        /// <summary>
        /// This is a static field rather than a const because an Encoding instance cannot be a
        /// compile-time constant; DEFAULT_ENCODING holds the same choice as a name.
        /// </summary>
        public static Encoding DEFAULT_ENCODING_ENUM = Encoding.UTF8;

        #region Constants

        public const string EMPTY_STRING = "";
        public const string WILDCARD = "*";
        public const string SPACE = " ";
        public const string CURRENT = ".";
        public const string NOT = "!";

        /// <summary>
        /// Forward slash delimiter for file paths.
        /// The current delimiter is also a forward slash as it is the preferred one for multi-platform support.
        /// The backslash is supported for backwards compatibility.
        /// </summary>
        public const string PATH_DELIMITER = "/";
        /// <summary>
        /// Backslash delimiter for file paths.
        /// </summary>
        public const string ALTERNATE_PATH_DELIMITER = @"\";
        public const char SPACE_CHAR = ' ';
        public const char DOT_CHAR = '.';
        public const char DOUBLE_QUOTE = '\"';
        public const char SINGLE_QUOTE = '\'';
        public const char COLON_CHAR = ':';
        public const string UNDERSCORE = "_";
        public const char IDENTIFIER_PREFIX = '*';
        /// <summary>
        /// This is two characters, a backslash and a dot, so used as a regular expression it
        /// matches a literal dot, unlike FIELD_DELIMITER_STRING.
        /// </summary>
        public const string MULTIPART_NAME_DELIMITER = "\\.";
        public const string LIST_ITEM_DELIMITER = ";";
        public const string ALTERNATE_LIST_ITEM_DELIMITER = ",";
        /// <summary>
        /// These three delimiters share ":", so splitting on any one of them also splits on the
        /// others.
        /// </summary>
        public const string SOURCE_DELIMITER = ":";
        public const string NAME_VALUE_DELIMITER = ":";
        public const string SUBENTITY_NAME_DELIMITER = ":";

        /// <summary>
        /// These are char forms of LIST_ITEM_DELIMITER and ALTERNATE_LIST_ITEM_DELIMITER.
        /// </summary>
        public const char LIST_ITEM_SEPARATOR = ';';
        public const char ALTERNATE_LIST_ITEM_SEPARATOR = ',';
        public const string FIELD_DELIMITER_STRING = ".";
        public const char FIELD_DELIMITER_CHAR = '.';
        public const string DEFAULT_ENCODING = "UTF8";
        public const string DEFAULT_LANGUAGE = "en";
        /// <summary>
        /// The quoted 'T' is a literal separator, and HH gives 24-hour time with no fractional
        /// seconds or time zone.
        /// </summary>
        public const string XMLSCHEMA_DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:ss";
        public const string SERIALIZED_VALUE_DELIMITER = ",";
        public const string UNKNOWN_VALUE = "???";
        public const int DEFAULT_AVATAR_SIZE = 48;
        public const long NULL_DATE = -1;
        #endregion Constants

    }
}
