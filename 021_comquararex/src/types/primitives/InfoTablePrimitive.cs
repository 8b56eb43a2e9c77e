/*
 * Wraps an InfoTable so it can be passed around as a primitive value, delegating its JSON, XML and
 * binary forms to the table's own toJSON, toXML, readFromStream and writeToStream. The output
 * methods catch failures and return fallbacks: an empty table's JSON, a bare infoTable element, or
 * an empty string. Comparison first checks that the two data shapes match and then orders by row
 * count.
 */
using System;
using com.quararex.common.exceptions;
using com.quararex.common.utils;
using System.IO;
using System.Xml;
using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

namespace com.quararex.types.primitives
{
    /// <summary>
    /// This class contains methdos for creating and manipulating a QuaraRex InfoTable type.
    /// </summary>
	public class InfoTablePrimitive : PrimitiveBase, IPrimitiveType, IComparable
	{
		/// <summary>
		/// Starts as an empty table, so a new instance can be serialized without a null check.
		/// </summary>
		private InfoTable _infoTable = new InfoTable();

		public InfoTablePrimitive()
		{
		}

		public InfoTablePrimitive(InfoTable infoTable)
		{
			_infoTable = infoTable;
		}

		public BaseTypes getBaseType()
		{
			return BaseTypes.INFOTABLE;
		}

		public JToken getJSONSerializedValue()
		{
			// On failure, falls back to an empty table's JSON, and if that also throws, to the
			// object JSONUtilities.createJSON builds.
			try
			{
                return _infoTable.toJSON();
			}
			catch (Exception)
			{
                try
                {
                     return new InfoTable().toJSON();
                }
                catch (Exception)
                {
                     return JSONUtilities.createJSON();
                }
            }
        }

		public object getValue()
		{
			return _infoTable;
		}

		/// <summary>
		/// Gets a typed version of the value contained by this object
		/// </summary>
		/// <returns>the current value as the expected type</returns>
		public InfoTable getTypedValue()
		{
			return _infoTable;
		}
		

		public T getValue<T>()
		{
			return convertValue<T>(_infoTable);
		}

		public void writeToGenerator(JsonWriter generator)
		{
			JSONUtilities.writeInfoTableToGenerator(generator, getTypedValue());
		}

		public void setValue(InfoTable value)
		{
			_infoTable = value;
		}

		public void setValue<T>(T value)
		{
			_infoTable = convertValue<InfoTable>(value);
		}


		public int CompareTo(object value)
		{
			// Expects a raw InfoTable, not an InfoTablePrimitive; other types fail the cast.
			return compare(getTypedValue(), (InfoTable) value);
		}

		public int compare(InfoTablePrimitive v1, InfoTablePrimitive v2)
		{
			return compare(v1.getTypedValue(), v2.getTypedValue());
		}

		public int compare(InfoTable v1, InfoTable v2)
		{

			var compareResult = 0;

			// Shapes that do not match give 1 whatever the argument order, so compare(a, b) and
			// compare(b, a) both return 1 in that case.
			if (!v1.getDataShape().matches(v2.getDataShape()))
			{
				compareResult = 1;
			}

			if (compareResult == 0)
			{
				// With matching shapes, the table with fewer rows sorts first; 3 rows against 5
				// gives a negative result.
				compareResult = v1.getRowCount().CompareTo(v2.getRowCount());
			}

			return compareResult;
		}

		public new static InfoTablePrimitive convertFromObject(Object data)
		{			
			if (data is String)
			{
				// Null or empty text gives an empty table instead of a parse error; other text
				// must parse to a JSON object, since the result is cast to JObject.
				if (string.IsNullOrEmpty((string) data))
				{
					return new InfoTablePrimitive(new InfoTable());
				}
				else
				{
					return new InfoTablePrimitive(InfoTable.fromJSON((JObject) JSONUtilities.readJSON((string) data)));
				}
			}
			else if (data is InfoTable)
			{
				return new InfoTablePrimitive((InfoTable) data);
			}
			else if (data is JObject)
			{
				return new InfoTablePrimitive(InfoTable.fromJSON((JObject) data));
			}
            else if (data is byte[])
            {
                // byte[] is tested before the general array case, so byte arrays take the binary
                // path rather than fromArray.
                return new InfoTablePrimitive(InfoTable.fromBinary((byte[]) data));
            }
            else if (data.GetType().IsArray)
            {
                return new InfoTablePrimitive(InfoTable.fromArray((Array) data));
            }
			else if (data is XmlElement)
			{
                return convertFromXML((XmlElement) data);
			}
			else
			{
				BaseTypes.generateConversionException(data, BaseTypes.INFOTABLE);
			}
			return null;
		}
		
		public new IPrimitiveType Clone()
		{
			// How deep the copy goes depends on InfoTable.Clone.
			return new InfoTablePrimitive((InfoTable) _infoTable.Clone());
		}

		public new static InfoTablePrimitive convertFromXML(XmlElement content)
		{
			// Looks for the table under a child element named infoTable, the same name
			// convertToXML writes.
			XmlElement infoTableContent = XMLUtilities.getChildElementByTagName(content, "infoTable");
			return new InfoTablePrimitive(InfoTable.fromXML(infoTableContent));
		}
		
		public XmlNode convertToXML(XmlElement parent)
		{
			try
			{
				return _infoTable.toXML(parent.OwnerDocument, "infoTable");
			}
			catch (Exception)
			{
				return parent.OwnerDocument.CreateElement("infoTable");
			}
		}

        public String getStringValue()
		{
			try
			{
				// Any failure while building or writing the JSON gives an empty string rather than
				// an exception, and getSerializedValue adds its own catch around this.
				return JSONUtilities.writeJSON(_infoTable.toJSON());
			}
			catch (Exception)
			{
				return "";
			}
		}
		
		public object getSerializedValue()
		{
			try
			{
				return getStringValue();
			}
			catch (Exception)
			{
				return "";
			}
		}

		public static InfoTablePrimitive readFromStream(Stream dis)
		{
			// The binary layout belongs to InfoTable, so readFromStream and writeToStream stay
			// paired through it.
			return new InfoTablePrimitive(InfoTable.readFromStream(dis));
		}
		
		public void writeToStream(Stream dos)
		{
			getTypedValue().writeToStream(dos);
		}
	}
}
