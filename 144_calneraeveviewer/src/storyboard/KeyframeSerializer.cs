/*
 * Reads and writes keyframe arrays as JSON with Newtonsoft.Json, to a file or a string. Both save
 * paths share one serializer setup with indented output and the MVectorConverter. The load paths
 * catch any exception and return null instead of throwing.
 */
using calnera.eveviewer.bookmarks;
using calnera.service.storyboard;
using Newtonsoft.Json;
using SharpDX;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace calnera.eveviewer.storyboard
{
    class KeyframeSerializer
    {
        /// <summary>
        /// Any failure, including a missing file or malformed JSON, is swallowed and reported as
        /// null. Callers such as KeyFrameList.LoadKeyframes treat null as an empty list.
        /// </summary>
        public static Keyframe[] LoadFile(string filename)
        {
            try
            {
                using (StreamReader stream = File.OpenText(filename))
                using (JsonTextReader reader = new JsonTextReader(stream))
                {
                    JsonSerializer serializer = JsonSerializer.CreateDefault();
                    Keyframe[] keyframeArray = serializer.Deserialize<Keyframe[]>(reader);
                    return keyframeArray;
                }
            }
            catch
            {
                return null;
            }
        }

        public static Keyframe[] LoadJson(string json)
        {
            try
            {
                Keyframe[] keyframeArray = Newtonsoft.Json.JsonConvert.DeserializeObject<Keyframe[]>(json);
                return keyframeArray;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// File.CreateText overwrites an existing file. Errors are not caught here, unlike in
        /// loading.
        /// </summary>
        public static void SaveFile(string filename, Keyframe[] keyframes)
        {
            using(StreamWriter stream = File.CreateText(filename))
            {
                Serialize(stream, keyframes);
            }
        }

        public static string SaveJson(Keyframe[] keyframes)
        {
            using(StringWriter stream = new StringWriter())
            {
                Serialize(stream, keyframes);
                // Read after Serialize returns, so the writer already holds the complete JSON
                // text.
                return stream.ToString();
            }
        }

        private static void Serialize(TextWriter writer, Keyframe[] keyframes)
        {
            JsonSerializer serializer = JsonSerializer.CreateDefault();
            serializer.Formatting = Newtonsoft.Json.Formatting.Indented;
            // The converter is added on each call because CreateDefault builds a new serializer
            // every time.
            serializer.Converters.Add(MVectorConverter.Instance);
            serializer.Serialize(writer, keyframes);
        }
    }
}
