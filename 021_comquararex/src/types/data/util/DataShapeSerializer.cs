/*
 * Writes a data shape's fields to a stream as a run of records and reads them back. Each record is
 * a byte 1 marker, the field name, the description, one base type code byte, a 16-bit aspect
 * count, then each aspect's name and primitive value; a 0 byte after the last record ends the
 * list. The byte-array and shape methods only supply a MemoryStream or turn the field list into a
 * DataShapeDefinition, and the reader must take the parts in exactly the order the writer emits
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.quararex.common.utils;
using com.quararex.metadata;
using System.IO;
using com.quararex.types.primitives;

namespace com.quararex.types.data.util
{
	public class DataShapeSerializer
	{
		/**
		 *  
		 * @param shape
		 * @return array of bytes
		 * @throws Exception 
		 */
		public static byte[] toBytes(DataShapeDefinition shape)
		{
			MemoryStream dos = new MemoryStream();
			
			toBinary(dos, shape);
			
			return dos.ToArray();
		}
		
		public static void toBinary(Stream dos, DataShapeDefinition shape)
		{
			toBinaryAsFields(dos, shape.getFields().getOrderedFieldsByOrdinal());
		}
		
		/// <summary>
		/// Yields the same bytes as toBytes, since both pass the ordinal-ordered fields to
		/// toBinaryAsFields.
		/// </summary>
		public static byte[] toBytesAsField(DataShapeDefinition shape)
		{
			MemoryStream dos = new MemoryStream();

			toBinaryAsFields(dos, shape.getFields().getOrderedFieldsByOrdinal());
			return dos.ToArray();
		}
		
		/**
		 * 
		 * @param dos
		 * @throws IOException 
		 */
		public static void toBinaryAsFields(Stream dos, List<FieldDefinition> orderedFields)
		{
			NetworkBinaryWriter writer = new NetworkBinaryWriter(dos);

			for(int i = 0; i < orderedFields.Count; i++)
			{
				FieldDefinition definition = orderedFields[i];

				// Set marker byte indicates another field coming
				((BinaryWriter)writer).Write((Byte)1);
				
				writer.Write((String)definition.getName());
				writer.Write((String)definition.getDescription());
				((BinaryWriter)writer).Write((Byte)definition.getBaseType().code());
				
				com.quararex.types.collections.AspectCollection aspects = definition.getAspects();
				int aspectSize = aspects.Count;
				// The count is cast to 16 bits to match the ReadInt16 in fromBinaryAsFields.
				writer.Write((Int16)aspectSize);
				
				foreach(String name in aspects.Keys)
				{
					writer.Write(name);
					// Aspect values go straight to the underlying stream rather than through the
					// writer, mirroring ReadPrimitiveFromStream on the reading side.
					BaseTypes.WritePrimitiveToStream(dos, aspects.get(name));
				}
			}
			// Clear marker byte indicates last field if now complete
			((BinaryWriter)writer).Write((Byte)0);
			// Flushes the writer so everything it wrote reaches the stream before toBytes calls
			// ToArray.
			writer.Flush();
		}
		
		public static DataShapeDefinition fromFields(List<FieldDefinition> fields)
		{
			DataShapeDefinition shape = new DataShapeDefinition();
			
			foreach(FieldDefinition definition in fields)
			{
				shape.addFieldDefinition(definition);
			}
			
			return shape;
		}
		
		public static DataShapeDefinition fromBytes(byte[] bytes)
		{
			MemoryStream dis = new MemoryStream(bytes);
			
			return fromBinary(dis);
		}
		
		public static List<FieldDefinition> fromBytesAsFields (byte[] bytes)
		{
			MemoryStream dis = new MemoryStream(bytes);

			return fromBinaryAsFields(dis);
		}
		
		public static DataShapeDefinition fromBinary(Stream dataStream)
		{
			return fromFields( fromBinaryAsFields(dataStream));
		}

		public static List<FieldDefinition> fromBinaryAsFields(Stream dataStream)
		{
			List<FieldDefinition> fields = new List<FieldDefinition>();
			NetworkBinaryReader reader = new NetworkBinaryReader(dataStream);
			
			byte marker = reader.ReadByte();
			// Any nonzero marker starts another record; the loop stops at the 0 written after the
			// last field, so an empty field list reads back from a single 0 byte.
			while (marker != 0x00)
			{
				String name = reader.ReadString();
				String desc = reader.ReadString();
				BaseTypes baseType = BaseTypes.fromCode((Byte)reader.ReadByte());

				FieldDefinition def = new FieldDefinition(name,	desc, baseType);
				
				short aspectSize = reader.ReadInt16();
				
				// With a count of zero no AspectCollection is attached, leaving the field with
				// whatever aspects its constructor set.
				if (aspectSize > 0)
				{
					com.quararex.types.collections.AspectCollection aspects = new com.quararex.types.collections.AspectCollection();
					
					for(int j = 0; j < aspectSize; j++)
					{
						String aName = reader.ReadString();
						
						IPrimitiveType value = BaseTypes.ReadPrimitiveFromStream(dataStream);
						// Null values are dropped, so the rebuilt collection can hold fewer
						// entries than the stored count.
						if(value != null)
						{
							aspects.Add(aName, value);
						}
					}
					def.setAspects(aspects);
					
				}
				fields.Add(def);
				marker = reader.ReadByte();
			}
			return fields;
		}
	}
}
