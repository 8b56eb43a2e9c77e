/*
 * Converts between JSON text, Newtonsoft JObject/JArray trees, streams, and the InfoTable and
 * ValueCollection types. readJSON peeks at the first character to choose array or object parsing,
 * wraps arrays under ARRAY_PROPERTY, and logs failures while returning an empty object instead of
 * throwing. Writers either serialise whole tokens with ToString or drive a JsonWriter by hand:
 * writeJSONValueToGenerator dispatches on runtime type and recurses, and writeInfoTableToGenerator
 * emits a data shape followed by rows. The string helpers build a generator over a MemoryStream,
 * flush it, rewind it and read the text back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using log4net;

namespace com.quararex.common.utils {
    /// <summary>
    /// This class contains static helper methods for creating, parsing, and writing JSON to and from streams and strings,
    /// as well as utility methods to check to fields, and convert json to ValueCollections.
    /// </summary>
    public class JSONUtilities {
        // Logger
        protected static ILog LOG = LogManager.GetLogger(typeof(JSONUtilities));

        protected static readonly char JSON_START_OBJECT = '{';
        protected static readonly char JSON_END_OBJECT = '{';
        protected static readonly char JSON_FIELD_DELIMITER = ':';
        protected static readonly char JSON_FIELDNAME_DELIMITER = '"';
        protected static readonly char JSON_STRING_DELIMITER = '"';

        /// <summary>
        /// If the JSONObject contains an array, the JSON_content will be wrapped in a JSONObject
        /// This member is the key into the JSONObject
        /// </summary>
        public static readonly string ARRAY_PROPERTY = "array";

        /// <summary>
        /// Create a new empty JSONObject
        /// </summary>
        /// <returns>Returns the JSONObject</returns>
        public static JObject createJSON() {
            return new JObject();
        }

        /// <summary>
        /// Create a JSONArray
        /// </summary>
        /// <returns>Returns the JSONArray</returns>
        public static JArray createJSONArray() {
            return new JArray();
        }

        /// <summary>
        /// Examines the string to see if the JSON is an array
        /// </summary>
        /// <param name="content">A json object(what we care about) or array in String form</param>
        /// <returns>True if it is an array. False, otherwise.</returns>
        public static bool isJSONArray(String content) {
            // Only the very first character counts. "[1,2]" is an array, but " [1,2]" with leading
            // whitespace is not, so readJSON then tries JObject.Parse on it.
            if (StringUtilities.isNonEmpty(content) && content.IndexOf('[') == 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Examines the stream to see if the JSON is an array
        /// </summary>
        /// <param name="stream">A json object(what we care about) or array in stream form</param>
        /// <returns>True if it is an array. False, otherwise.</returns>
        public static bool isJSONArray(Stream stream) {
            // A non-seekable stream cannot be rewound after peeking, so it is reported as not an
            // array and is left untouched.
            if (stream.CanSeek) {
                // Grab the first character of the Stream and reset the position to where it was.
                // If the first character is a '[', the root of the JSON is an array
                // rather than a regular JSON object
                try {
                    long current = stream.Position;
                    // ReadByte returns -1 at end of stream, which never equals '['. The test is on
                    // the raw first byte, so a UTF-8 byte-order mark or leading whitespace makes
                    // the result false.
                    int ch = stream.ReadByte();
                    // Seeking back to the saved position leaves the stream where the caller had
                    // it, so a later parser starts from the same byte.
                    stream.Seek(current, SeekOrigin.Begin);
                    if (ch == '[') {
                        return true;
                    }
                } catch (IOException) {
                    // Do nothing, just exit
                }
            }
            return false;
        }

        /// <summary>
        /// Examines the stream to see if the JSON is an array
        /// </summary>
        /// <param name="reader">A json object(what we care about) or array in BinaryReader form</param>
        /// <returns>True if it is an array. False, otherwise.</returns>
        public static bool isJSONArray(NetworkBinaryReader reader) {
            // Same peek-and-rewind as the Stream overload, done on the reader's BaseStream.
            if (reader.BaseStream.CanSeek) {
                // Grab the first character of the Stream and reset the position to where it was.
                // If the first character is a '[', the root of the JSON is an array
                // rather than a regular JSON object
                try {
                    long current = reader.BaseStream.Position;
                    int ch = reader.BaseStream.ReadByte();
                    reader.BaseStream.Seek(current, SeekOrigin.Begin);
                    if (ch == '[') {
                        return true;
                    }
                } catch (IOException) {
                    // Do nothing, just exit
                }
            }
            return false;
        }

        /// <summary>
        /// Parses a JSON string into an object
        /// </summary>
        /// <param name="content">A json object(what we care about) or array in String form</param>
        /// <returns>Returns a JSONObject. If it is a JSONArray, the JSON_content will be wrapped in a JSONObject</returns>
        public static JObject readJSON(String content) {
            try {
                // An array root is parsed as a JArray and wrapped, so "[1,2]" becomes
                // {"array":[1,2]}. Anything else has to parse as an object root.
                if (isJSONArray(content)) {
                    JArray jsonArray = JArray.Parse(content);
                    JObject wrapper = createJSON();
                    wrapper.Add(ARRAY_PROPERTY, jsonArray);
                    return wrapper;
                } else {
                    return JObject.Parse(content);
                }
            } catch (Exception exc) {
                // Any failure, including an empty string, null, or a root that is neither object
                // nor recognised array, is logged at Info level and gives an empty object. Callers
                // therefore cannot tell "{}" apart from invalid input.
                LOG.InfoFormat("Error reading JSON: {0}", exc.Message);
                return createJSON();
            }
        }

        /// <summary>
        /// Parses a JSONArray from from a string
        /// </summary>
        /// <param name="content">A json JSONArray object in String form</param>
        /// <returns>A JSONArray</returns>
        public static JArray readJSONArray(String content) {
            try {
                // Unlike readJSON, failures here are not logged, and an object root such as "{}"
                // also ends in an empty array.
                return JArray.Parse(content);
            } catch (Exception) {
                return createJSONArray();
            }
        }

        /// <summary>
        /// Parses a JSON Array from the provided stream
        /// 
        /// Returns a empty JSON Array if there are any problems parsing the stream or otherwise
        /// </summary>
        /// <param name="input">An input stream</param>
        /// <returns>JSON Array either empty or the result if successful</returns>
        public static JArray readJSONArray(Stream input) {
            try {
                // One array is loaded from the stream's current position. If loading fails, the
                // empty array is returned after the stream may already have been partly read.
                return JArray.Load(new JsonTextReader(new StreamReader(input)));
            } catch (Exception) {
                return createJSONArray();
            }
        }

        /// <summary>
        /// Wraps a JSONArray to create a JSONObject
        /// </summary>
        /// <param name="jsonArray">An input JSONArray</param>
        /// <returns>A JSONObject with the JSONArray in the "array" property</returns>
        public static JObject wrapJSONArray(JArray jsonArray) {
            // Produces the same {"array": [...]} shape that readJSON builds for array input, so
            // both can be handled alike.
            JObject wrapper = createJSON();
            wrapper.Add(ARRAY_PROPERTY, jsonArray);
            return wrapper;
        }

        /// <summary>
        /// Writes a JSON field (key, value) pair to a JsonWriter
        /// </summary>
        /// <param name="name">The name of the field</param>
        /// <param name="value">The value of the field</param>
        /// <param name="generator">A JsonWriter</param>
        public static void writeJSONFieldToGenerator(String name, Object value, JsonWriter generator) {
            generator.WritePropertyName(name);
            writeJSONValueToGenerator(value, generator);
        }

        /// <summary>
        /// Writes a Value to the given JsonWriter
        /// </summary>
        /// <param name="value">The value object</param>
        /// <param name="generator">A JsonWriter</param>
        public static void writeJSONValueToGenerator(Object value, JsonWriter generator) {
            // A C# null becomes JSON null. A JValue that holds null is not null here, so it goes
            // through its own WriteTo.
            if (value == null) {
                generator.WriteNull();
            } else {
                // Objects and arrays are walked by hand, and every member and element comes back
                // through this method, so nesting of any depth uses the same type dispatch.
                if (value is JObject) {
                    writeJSONObjectToGenerator((JObject)value, generator);
                } else if (value is JArray) {
                    writeJSONArrayToGenerator((JArray)value, generator);
                } else if (value is JValue) {
                    ((JValue)value).WriteTo(generator);
                } else if (value is String) {
                    // Checks are on the boxed runtime type, so an int boxed as object matches int
                    // but not long, while byte, float, decimal or uint fall through to the console
                    // message.
                    generator.WriteValue((String)value);
                } else if (value is int) {
                    generator.WriteValue((int)value);
                } else if (value is short) {
                    generator.WriteValue((short)value);
                } else if (value is long) {
                    generator.WriteValue((long)value);
                } else if (value is bool) {
                    generator.WriteValue((bool)value);
                } else if (value is double) {
                    generator.WriteValue((double)value);
                } else if (value is InfoTable) {
                    // An InfoTable is written as a nested object with dataShape and rows, as built
                    // by writeInfoTableToGenerator.
                    writeInfoTableToGenerator(generator, (InfoTable)value);
                } else if (value is short) {
                    generator.WriteValue((short)value);
                } else {
                    // For unsupported types the type name is printed to the console and no token
                    // is written.
                    Console.WriteLine("Unable to serialize JSONObject field - unsupported type : " + value.GetType().ToString());
                }
            }
        }

        /// <summary>
        /// Write a JSONObject into the given JsonWriter
        /// </summary>
        /// <param name="jsonObject">The JSONObject to write out</param>
        /// <param name="generator">The JsonWriter to write into</param>
        public static void writeJSONObjectToGenerator(JObject jsonObject, JsonWriter generator) {
            generator.WriteStartObject();
            // Properties are written in the JObject's own order, each through
            // writeJSONFieldToGenerator.
            foreach (KeyValuePair<String, JToken> item in jsonObject) {
                writeJSONFieldToGenerator(item.Key, item.Value, generator);
            }
            generator.WriteEndObject();
        }

        /// <summary>
        /// Write a JSONArray into the given JsonWriter
        /// </summary>
        /// <param name="jsonArray">The JSONArray to write out</param>
        /// <param name="generator">The JsonWriter to write into</param>
        public static void writeJSONArrayToGenerator(JArray jsonArray, JsonWriter generator) {
            generator.WriteStartArray();
            int jsonArrayLength = jsonArray.Count;
            // The count is read once before the loop, and elements are written by index through
            // the same value dispatch.
            for (int i = 0; i < jsonArrayLength; i++) {
                writeJSONValueToGenerator(jsonArray[i], generator);
            }
            generator.WriteEndArray();
        }

        /// <summary>
        /// Write a JSONObject to string with new lines
        /// </summary>
        /// <param name="jsonObject">The JSONObject to serialize</param>
        /// <returns>The serialized string</returns>
        public static string writeJSONFormatted(JObject jsonObject) {
            try {
                // Exceptions are swallowed and null is returned, so callers get null rather than
                // an error on failure.
                return JsonConvert.SerializeObject(jsonObject, Formatting.Indented);
            } catch (Exception) {
            }
            return null;
        }

        /// <summary>
        /// Write a JSONObject to a string
        /// </summary>
        /// <param name="jsonObject">The JSONObject to serialize</param>
        /// <returns>The serialized string</returns>
        public static string writeJSON(JObject jsonObject) {
            try {
                // JToken.ToString with no arguments already gives indented output. A null
                // jsonObject throws inside the try, and the method returns null.
                return jsonObject.ToString();
            } catch (Exception) {
            }
            return null;
        }

        /// <summary>
        /// Write a JSONArray to a string
        /// </summary>
        /// <param name="jsonArray">The JSONArray to serialize</param>
        /// <returns>The serialized string</returns>
        public static string writeJSONArray(JArray jsonArray) {
            try {
                return jsonArray.ToString();
            } catch (Exception) {
            }
            return null;
        }

        /// <summary>
        /// Write a JSONObject to an OutputStreamWriter
        /// </summary>
        /// <param name="jsonObject">The serializable JSONObject</param>
        /// <param name="writer">An OutputStreamWriter</param>
        public static void writeJSON(JObject jsonObject, StreamWriter writer) {
            // There is no try block here, so a null object or a write error propagates, and the
            // writer is neither flushed nor closed.
            writer.Write(jsonObject.ToString());
        }

        /// <summary>
        /// Write a JSONObject to an OutputStreamWriter with tabbed lines
        /// </summary>
        /// <param name="jsonObject">The serializable JSONObject</param>
        /// <param name="writer">An OutputStreamWriter</param>
        public static void writeJSONFormatted(JObject jsonObject, StreamWriter writer) {
            // Output is indented. As in the unformatted overload, flushing and closing are left to
            // the caller.
            writer.Write(jsonObject.ToString(Newtonsoft.Json.Formatting.Indented));
        }

        /// <summary>
        /// Create a JsonWriter for a Stream
        /// </summary>
        /// <param name="stream">The Stream to use for the Json Generator</param>
        /// <returns>A JsonWriter</returns>
        public static JsonWriter createGenerator(Stream stream) {
            // Encoding.UTF8 makes the StreamWriter write a byte-order mark at the start of an
            // empty stream. Closing the returned JsonTextWriter also closes the underlying stream
            // by default.
            return new JsonTextWriter(new StreamWriter(stream, Encoding.UTF8));
        }

        /// <summary>
        /// Write an infotable to a Json Generator
        /// </summary>
        /// <param name="writer">The JsonWriter to use to write the JSON object to</param>
        /// <param name="it">The InfoTable to write</param>
        public static void writeInfoTableToWriter(JsonWriter writer, InfoTable it) {
            writeInfoTableToGenerator(writer, it);
            writer.Flush();
            // Close ends the writer and, through its StreamWriter, closes the caller's stream as
            // well, so the stream cannot be used afterwards.
            writer.Close();
        }

        public static string writeInfoTableToString(InfoTable it) {
            MemoryStream writer = new MemoryStream();
            JsonWriter generator = createGenerator(writer);
            writeInfoTableToGenerator(generator, it);
            // The generator is flushed but not closed, because closing would also close the
            // MemoryStream and the Seek below would then fail.
            generator.Flush();
            writer.Seek(0, SeekOrigin.Begin);
            // StreamReader detects and drops the byte-order mark that createGenerator wrote, so
            // the text starts at the opening brace.
            using (StreamReader reader = new StreamReader(writer)) {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Write an InfoTable to a JsonWriter
        /// </summary>
        /// <param name="generator">The JsonWriter</param>
        /// <param name="it">The InfoTable to write</param>
        public static void writeInfoTableToGenerator(JsonWriter generator, InfoTable it) {
            // Start with an object
            generator.WriteStartObject();

            // write the datashape
            generator.WritePropertyName("dataShape");
            // Stat the datashape object
            generator.WriteStartObject();
            // write the field definitions
            generator.WritePropertyName("fieldDefinitions");
            // Write out the fields
            generator.WriteStartObject();

            // Loop through the fields
            foreach (var fd in it.getDataShape().getFields().Values) {
                // Start writing an object that represents the field name
                generator.WritePropertyName(fd.getName());
                // Each field becomes a property keyed by its name, and its object repeats the name
                // and adds description, baseType, ordinal and whatever the aspects write. The
                // overall shape is
                // {"dataShape":{"fieldDefinitions":{"a":{"name":"a",...}}},"rows":[...]}.
                generator.WriteStartObject();

                // field name
                generator.WritePropertyName("name");
                generator.WriteValue(fd.getName());

                // Description (if any)
                generator.WritePropertyName("description");
                generator.WriteValue(fd.getDescription());

                // Type
                generator.WritePropertyName("baseType");
                generator.WriteValue(fd.getBaseType().name());

                // Position
                generator.WritePropertyName("ordinal");
                generator.WriteValue(fd.getOrdinal());

                // Aspects
                fd.getAspects().writeToGenerator(generator);

                // All done, end the field object
                generator.WriteEndObject();
            }

            // Close the field definitions
            generator.WriteEndObject();
            // Close the data shape
            generator.WriteEndObject();

            // Write out the row data
            generator.WritePropertyName("rows");
            // and start the array
            generator.WriteStartArray();

            // Figure out the number of rows
            int rows = it.getRowCount();

            // Loop and create an object per row
            int fieldCount = it.getDataShape().getFields().Count;
            // Field names are copied once, in the same enumeration order as the definitions above,
            // so each row's properties follow that column order.
            string[] fieldNames = new string[fieldCount];
            int i = 0;
            foreach (var fd in it.getDataShape().getFields().Values) {
                // Save the field name off
                fieldNames[i++] = fd.getName();
            }

            // Now loop through the rows
            ValueCollectionList values = it.getRows();
            // Rows are indexed from 0 to getRowCount()-1, so a table with no rows still writes an
            // empty rows array.
            for (int r = 0; r < rows; r++) {
                // get a reference to the row
                ValueCollection row = values[r];

                // create an object for that row
                generator.WriteStartObject();

                // Loop for the fields
                for (i = 0; i < fieldCount; i++) {
                    // A missing value comes back as null and is skipped: with columns a and b, a
                    // row holding only a is written as {"a":...}. Values stored under names
                    // outside the data shape are never written.
                    IPrimitiveType pValue = row.getPrimitive(fieldNames[i]);
                    if (pValue != null) {
                        // Write the field name and content
                        generator.WritePropertyName(fieldNames[i]);
                        // There are some types that we cannot stringify (infotables, etc..) so we call
                        // a local function to handle all that....
                        pValue.writeToGenerator(generator);
                    }
                }

                // End this object
                generator.WriteEndObject();
            }

            // Close the rows array
            generator.WriteEndArray();

            // Close out the main object
            generator.WriteEndObject();
        }

        /// <summary>
        /// Write a values collection to a string
        /// </summary>
        /// <param name="values">The {@link ValueCollection} to convert to a json string</param>
        /// <param name="dataShape">The {@link DataShapeDefinition}</param>
        public static string writeValueCollectionToString(ValueCollection values, DataShapeDefinition dataShape) {
            MemoryStream writer = new MemoryStream();
            JsonWriter generator = createGenerator(writer);
            writeValueCollectionToGenerator(generator, values, dataShape);
            generator.Flush();
            writer.Seek(0, SeekOrigin.Begin);
            // Same flush, rewind and read pattern as writeInfoTableToString. The byte-order mark
            // is stripped by the reader, and the MemoryStream stays open until the reader is
            // disposed.
            using (StreamReader reader = new StreamReader(writer)) {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Write a value collection to a JsonWriter
        /// </summary>
        /// <param name="generator">The JsonWriter(generator) to write the value collection to</param>
        /// <param name="values">The {@link ValueCollection} to convert to json</param>
        /// <param name="dataShape">The {@link DataShapeDefinition}</param>
        public static void writeValueCollectionToGenerator(JsonWriter generator, ValueCollection values, DataShapeDefinition dataShape) {
            // Start with an object
            generator.WriteStartObject();

            // Write out the field/value pairs
            using (var iterator = dataShape.getFields().Values.GetEnumerator()) {
                String name;
                IPrimitiveType pValue;
                // The data shape decides which keys are written and in what order, and entries in
                // values with no matching field are left out.
                while (iterator.MoveNext()) {
                    // Find the name of the field being used as the key
                    name = iterator.Current.getName();
                    // Retrieve the value for the field
                    pValue = values.getPrimitive(name);
                    // There is no value, ignore
                    if (pValue != null) {
                        // Write the field name and content
                        generator.WritePropertyName(name);
                        // There are some types that we cannot stringify (infotables, etc..) so we call
                        // a local function to handle all that....
                        pValue.writeToGenerator(generator);
                    }
                }
            }

            // Record complete, emit a close object
            generator.WriteEndObject();
        }

        /// <summary>
        /// Read a json string into a ValueCollection and does not apply default values.
        /// </summary>
        /// <param name="jsonString">The json to convert to a ValueCollection</param>
        /// <param name="dataShape">The DataShapeDefinition of the ValueCollection</param>
        /// <returns><see cref="ValueCollection"/> The JSON string as a ValueCollection</returns>
        public static ValueCollection readValueCollectionFromString(String jsonString, DataShapeDefinition dataShape) {
            // JObject.Parse throws for malformed input or a root array, so unlike readJSON, errors
            // reach the caller. The conversion itself is done by
            // ValueCollection.fromJSONTypedWithoutDefaults against the given shape.
            return ValueCollection.fromJSONTypedWithoutDefaults(JObject.Parse(jsonString), dataShape);
        }
    }
}
