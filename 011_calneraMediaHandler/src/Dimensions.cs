using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace calnera.MediaHandler
{
    /// <summary>
    /// Information about the color used for a particular channel
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>
        /// Name of the channel.
        /// </summary>
        public string? ChannelName;

        /// <summary>
        /// Minimum intensity.
        /// </summary>
        public double? Minimum;

        /// <summary>
        /// Maximum intensity.
        /// </summary>
        public double? Maximum;

        /// <summary>
        /// Gamma value.
        /// </summary>
        public double? Gamma;

        /// <summary>
        /// Brightness value.
        /// </summary>
        public double? Brightness;

        /// <summary>
        /// Contrast value.
        /// </summary>
        public double? Contrast;

        /// <summary>
        /// R, G and B hold one colour component each and are expected to have matching lengths when
        /// used together.
        /// </summary>
        public byte[]? R;

        public byte[]? G;

        public byte[]? B;

        /// <summary>
        /// Intensity and IntensityColor are plain arrays with no length check here; a null array
        /// means the value was not given.
        /// </summary>
        public double[]? Intensity;

        public int[]? IntensityColor;
    }

    /// <summary>
    /// The Calnera SDK uses a naming convention to label the dimension types.
    /// </summary>
    public static class Dimension
    {
        /// <summary>
        /// The rotation dimension label.
        /// </summary>
        public static readonly string Rotation = "R";

        /// <summary>
        /// The scene dimension label.
        /// </summary>
        public static readonly string Scene = "S";

        /// <summary>
        /// The illumination dimension label.
        /// </summary>
        public static readonly string Illumination = "I";

        /// <summary>
        /// The block dimension label.
        /// </summary>
        public static readonly string Block = "B";

        /// <summary>
        /// The phase dimension label.
        /// </summary>
        public static readonly string Phase = "H";

        /// <summary>
        /// The view dimension label.
        /// </summary>
        public static readonly string View = "V";

        /// <summary>
        /// The mosaic dimension label.
        /// </summary>
        public static readonly string Mosaic = "M";

        /// <summary>
        /// The wavelength dimension label.
        /// </summary>
        public static readonly string Wavelength = "EmWL";

        /// <summary>
        /// The wavelength dimension label.
        /// </summary>
        public static readonly string WavelengthEx = "ExWL";

        /// <summary>
        /// The image type dimension label.
        /// </summary>
        public static readonly string ImageType = "ImageType";

        /// <summary>
        /// The projection dimension label.
        /// </summary>
        public static readonly string Projection = "Projection";

        /// <summary>
        /// The unspecific dimension label.
        /// </summary>
        public static readonly string Unspecific = "Unspecific";

        /// <summary>
        /// The well plate row.
        /// </summary>
        public static readonly string WellRow = "WellRow";

        /// <summary>
        /// The well plate column.
        /// </summary>
        public static readonly string WellColumn = "WellCol";

        /// <summary>
        /// The well plate field.
        /// </summary>
        public static readonly string WellField = "WellField";

        /// <summary>
        /// The well plate id.
        /// </summary>
        public static readonly string WellPlateId = "WellPlateId";

    }


    /// <summary>
    /// A key used to identify one particular dimension.
    /// Both the key (type of dimension) and value (position within that dimension) follow a specific convention.<br />
    /// Use the labels in <see cref="Dimension"/> for the key.
    /// Use positive integer in decimal format for the position.
    /// </summary>
    /// <remarks>As the MediaHandler is mostly written in native, type mismatches can happen.</remarks>
    public class DimensionId : SortedDictionary<string, string>
    {
        /// <summary>
        /// Keys stay sorted by ordinal string order, so ToString always writes the dimensions in
        /// the same order whatever order they were added in.
        /// </summary>
        public DimensionId() { }

        /// <summary>
        /// Assigning through the indexer lets a later duplicate key overwrite the earlier one
        /// instead of throwing as Add would.
        /// </summary>
        public DimensionId(IEnumerable<KeyValuePair<string, string>> other)
        {
            foreach (KeyValuePair<string, string> t in other)
            {
                this[t.Key] = t.Value;
            }
        }

        ///<inheritdoc />
        ///<remarks>ToString() is not included in json-serialization with System.Text.Json.</remarks>
        public  override string ToString()
        {
            var sb = new StringBuilder();
            // Newtonsoft is used here because the numeric-or-string choice per value is written by
            // hand.
            var jsonWriter = new Newtonsoft.Json.JsonTextWriter(new StringWriter(sb));

            #pragma warning disable CS0618 // Obsolete
            jsonWriter.WriteStartObject();

            foreach (var kv in this)
            {
                jsonWriter.WritePropertyName(kv.Key);
                var val = kv.Value;

                // Attempt to parse the value into the appropriate type
                if (long.TryParse(val, out long longValue))
                {
                    jsonWriter.WriteValue(longValue); // Serialize as long
                }
                else
                {
                    jsonWriter.WriteValue(val); // Serialize as string
                }
            }
            jsonWriter.WriteEndObject();
            // Flush pushes buffered output into the StringBuilder before it is read.
            jsonWriter.Flush();

            return sb.ToString();
        }

    }
}
