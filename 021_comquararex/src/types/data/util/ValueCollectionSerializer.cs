/*
 * Converts a ValueCollection to and from JSON through JSONUtilities with a data shape, and to and
 * from a compact binary form driven by an ordered field list. The binary form holds a 16-bit field
 * count, then for each field a base-type code followed by the value's own encoding unless the code
 * is NOTHING. No field names are written. The reader and writer must therefore be given the same
 * fields in the same order, since values are matched to fields by position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using log4net;

namespace com.quararex.types.data.util
{
	public class ValueCollectionSerializer
	{
		private static ILog LOG = LogManager.GetLogger(typeof(ValueCollectionSerializer));
		public static String toJSONString(ValueCollection values, DataShapeDefinition shape)
		{
			return JSONUtilities.writeValueCollectionToString(values, shape);
		}

		public static ValueCollection fromJSONString(String jsonString, DataShapeDefinition shape)
		{
			return JSONUtilities.readValueCollectionFromString(jsonString, shape);
		}

		public static void toBinary(System.IO.Stream dos, ValueCollection values, List<FieldDefinition> orderedFields)
		{
			NetworkBinaryWriter nbw = new NetworkBinaryWriter(dos);
			nbw.Write((short)orderedFields.Count);
			
			for (int i = 0; i < orderedFields.Count; i++)
			{
				FieldDefinition fd = orderedFields[i];
				IPrimitiveType ipt = values.getPrimitive(fd.getName());
				
				// Convert to the correct base type for wire format. This should not be a big
				// expense, since the value will be a primitive, and conversions are done
				// at that level
				if ((ipt != null) && !(ipt.getBaseType()==(fd.getBaseType())))
				{
					// A value that cannot be converted to the field's declared type is written as
					// NOTHING rather than failing the whole row.
					try {
						ipt = BaseTypes.ConvertToPrimitive(ipt.getValue(), fd.getBaseType());
					} catch (Exception) {
						ipt = null;
					}
				}

				// A missing value also goes out as NOTHING, so every field in the list takes one
				// slot on the wire.
				if (ipt != null)
				{
					((BinaryWriter)nbw).Write(fd.getBaseType().code());
					ipt.writeToStream(dos);
				}
				else
				{
					((BinaryWriter)nbw).Write(BaseTypes.NOTHING.code());
				}
			}
			nbw.Flush();
		}

		public static ValueCollection fromBinary(System.IO.Stream dataStream, List<FieldDefinition> orderedFields)
		{
			ValueCollection retVal = new ValueCollection();
			NetworkBinaryReader nbr = new NetworkBinaryReader(dataStream);
			int numberOfFields = nbr.ReadInt16();
			int i = 0;
			
			try
			{
				foreach (FieldDefinition fd in orderedFields)
				{
					// The post-increment compares before counting: with a stored count of 2 and
					// three fields, the first two are read and the loop stops at the third.
					if (i++ >= numberOfFields)
					{
						break;
					}
					
					IPrimitiveType ipt = BaseTypes.ReadPrimitiveFromStream(dataStream);
					
					if (ipt != null)
					{
						if (ipt.getBaseType() == fd.getBaseType())
						{
							retVal.Add(fd.getName(), ipt);
						}
						else
						{
							// Need to convert to correct base type
							IPrimitiveType newIpt = null;
							// If the conversion throws, the field's default is used when it has
							// one, while a null conversion result leaves the field out.
							try
							{
								newIpt = BaseTypes.ConvertToPrimitive(ipt.getValue(), fd.getBaseType());
								if (newIpt != null)
								{
									retVal.Add(fd.getName(), newIpt);
								}
							}
							catch (Exception)
							{
								if (fd.getDefaultValue() != null)
								{
									retVal.Add(fd.getName(), fd.getDefaultValue());
								}
							}
						}
					}
				}
			}
			catch (Exception ioe)
			{
				// Errors inside the field loop are logged rather than rethrown, so a truncated
				// stream yields the fields read so far plus any defaults.
				LOG.ErrorFormat("Error reading value collection data: {0}", ioe.Message);
			}
			
			// Make up for the missing fields with default values when necessary
			foreach (FieldDefinition fd in orderedFields)
			{
				// Fills only the fields that are still absent, so values read from the stream are
				// never replaced.
				if (!retVal.ContainsKey(fd.getName()) && fd.getDefaultValue() != null)
				{
					retVal.Add(fd.getName(), fd.getDefaultValue());
				}
			}
			
			return retVal;
		}

		public static ValueCollection fromByteArray(byte[] bytes, List<FieldDefinition> orderedFields)
		{
			MemoryStream bis = new MemoryStream(bytes);
			ValueCollection ret = fromBinary(bis, orderedFields);
			bis.Close();
			return ret;
		}

		public static byte[] toByteArray(ValueCollection values, List<FieldDefinition> orderedFields)
		{
			MemoryStream bos = new MemoryStream();
			toBinary(bos, values, orderedFields);

			return bos.ToArray();
		}
	}
	
}
