/*
 * Converts track layouts to and from a little-endian binary format: a version byte, the center
 * type byte and the center channel as Int32, then a section count followed by each section's id,
 * spot count and spots, then a connection count followed by pairs of section ids. Write sizes the
 * array exactly beforehand, and Read rebuilds section objects and links connections back to them
 * by id.
 */
using System.Collections.Generic;
using System.IO;

namespace calnera.objectstore
{
	/// <summary>
	/// A factory class to allow the serialization and deserialization of track layouts.
	/// </summary>
	internal class TrackLayoutSerializer
	{

		/// <summary>
		/// Version byte, center type byte and Int32 channel.
		/// </summary>
		const int SIZE_HEADER = 6;
		const int SIZE_INTCOUNT = 4;
		const int SIZE_SECTION_ID = 4;
		/// <summary>
		/// Int64 id, Int32 T and three doubles for X, Y and Z.
		/// </summary>
		const int SIZE_SPOT = 36;
		/// <summary>
		/// Two Int32 section ids.
		/// </summary>
		const int SIZE_CONNECTION = 8;


		#region Serialization
		/// <summary>
		/// Serializes the layout to a byte array.
		/// </summary>
		/// <param name="sections">The sections representing the layout</param>
		/// <param name="connections">The connections between the sections</param>
		/// <returns>A byte array representing the layout</returns>
		public static byte[] Write(TrackCenterType centerType, int centerChannel, List<TrackSection> sections, List<TrackConnection> connections)
		{
			// The size must be exact because a MemoryStream over a fixed array cannot grow; one
			// section of two spots and no connections gives 6 + (4 + 4 + 4 + 72) + 4 = 94 bytes.
			byte[] data = new byte[SIZE_HEADER + GetBufferSize(sections) + GetBufferSize(connections)];
			using (MemoryStream stream = new MemoryStream(data))
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					var me = new TrackLayoutSerializer();
					// Format version; Read accepts no other value.
					writer.Write((byte)1);
					writer.Write((byte)centerType);
					writer.Write(centerChannel);
					me.WriteSections(writer, sections);
					me.WriteConnections(writer, connections);
				}
			}
			return data;
		}

		private void WriteSections(BinaryWriter writer, List<TrackSection> sections)
		{
			if (sections != null)
			{
				// Field order must match ReadLayout exactly: count, then per section its id, spot
				// count and spots.
				writer.Write(sections.Count);
				foreach (var section in sections)
				{
					writer.Write(section.Id);
					writer.Write(section.Spots.Length);
					foreach (var spot in section.Spots)
					{
						WriteSpot(writer, spot);
					}
				}
			}
			else
			{
				// A null list is written as count zero, which matches the four bytes GetBufferSize
				// reserves for it.
				writer.Write(0);
			}
		}

		private void WriteSpot(BinaryWriter writer, TrackSpot spot)
		{
			writer.Write(spot.Id);
			writer.Write(spot.T);
			writer.Write(spot.X);
			writer.Write(spot.Y);
			writer.Write(spot.Z);
		}

		private void WriteConnections(BinaryWriter writer, List<TrackConnection> connections)
		{
			if (connections != null)
			{
				writer.Write(connections.Count);
				foreach (var connection in connections)
				{
					// Sections are referenced by id, not by object; ReadLayout resolves the ids
					// back to the sections it has read.
					writer.Write(connection.From.Id);
					writer.Write(connection.To.Id);
				}
			}
			else
			{
				writer.Write(0);
			}
		}

		private static int GetBufferSize(List<TrackSection> sections)
		{
			int size = 0;
			size += SIZE_INTCOUNT;
			if (sections != null)
			{
				foreach (TrackSection section in sections)
				{
					size += SIZE_SECTION_ID;
					size += SIZE_INTCOUNT;
					size += section.Spots.Length * SIZE_SPOT;
				}
			}
			return size;
		}

		private static int GetBufferSize(List<TrackConnection> connections)
		{
			int size = 0;
			size += SIZE_INTCOUNT;
			if (connections != null)
			{
				size += connections.Count * SIZE_CONNECTION;
			}
			return size;
		}
		#endregion

		#region Deserialization

		public static void Read(byte[] data, List<TrackSection> sections, List<TrackConnection> connections, out TrackCenterType centerType, out int centerChannel)
		{
			// With null or empty data the lists are left as passed and the center falls back to
			// bounding box, channel 0.
			if (data == null || data.Length == 0)
			{
				centerType = TrackCenterType.CenterOfBoundingBox;
				centerChannel = 0;
				return;
			}
			using (MemoryStream stream = new MemoryStream(data))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					var me = new TrackLayoutSerializer();
					byte version = reader.ReadByte();
					// Any other version is treated like missing data: lists unchanged and default
					// center values.
					if (version != 1)
					{
						centerType = TrackCenterType.CenterOfBoundingBox;
						centerChannel = 0;
						return;
					}
					centerType = (TrackCenterType)reader.ReadByte();
					centerChannel = reader.ReadInt32();
					me.ReadLayout(reader, sections, connections);
				}
			}
		}

		private void ReadLayout(BinaryReader reader, List<TrackSection> sectionList, List<TrackConnection> connectionList)
		{
			int sectionCount = reader.ReadInt32();
			sectionList.Capacity = sectionCount;
			Dictionary<int, TrackSection> sections = new Dictionary<int, TrackSection>(sectionCount);
			for (int i = 0; i < sectionCount; i++)
			{
				int sectionId = reader.ReadInt32();
				int spotCount = reader.ReadInt32();
				var spots = new TrackSpot[spotCount];
				for (int j = 0; j < spotCount; j++)
				{
					spots[j] = new TrackSpot()
					{
						Id = reader.ReadInt64(),
						T = reader.ReadInt32(),
						X = reader.ReadDouble(),
						Y = reader.ReadDouble(),
						Z = reader.ReadDouble()
					};
				}
				var section = new TrackSection(sectionId);
				section.SetSpots(spots, true);
				sectionList.Add(section);
				// Dictionary.Add throws ArgumentException if two sections share an id.
				sections.Add(sectionId, section);
			}

			int connectionCount = reader.ReadInt32();
			connectionList.Capacity = connectionCount;
			for (int i = 0; i < connectionCount; i++)
			{
				int fromId = reader.ReadInt32();
				int toId = reader.ReadInt32();
				// Self-links and links naming ids not among the sections just read are skipped
				// without error.
				if (fromId != toId && sections.TryGetValue(fromId, out TrackSection fromSection) && sections.TryGetValue(toId, out TrackSection toSection))
				{
					connectionList.Add(new TrackConnection() { From = fromSection, To = toSection });
				}
			}
		}

		#endregion
	}
}
