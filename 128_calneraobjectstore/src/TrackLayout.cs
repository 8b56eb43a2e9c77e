/*
 * Holds a track's sections, connections and center settings in two forms, a serialized byte array
 * and decoded fields, converting lazily between them. Reads go through CheckRead, which decodes
 * the bytes once when both lists are null, while every change clears m_data so that the Data
 * getter re-serializes through CheckWrite. Setting Data does the reverse and drops the decoded
 * lists, so the next read decodes the new bytes. Methods that change the lists call Invalidate
 * afterwards so the change reaches Data.
 */
using calnera.objectstore;
using calnera.objectstore.attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;
using System.Linq;

namespace calnera.objectstore
{
	public class TrackLayout
	{
		#region JsonProperties
		private TrackCenterType m_centerType;
		private int m_centerChannel;
		private TrackSectionList m_sections;
		private List<TrackConnection> m_connections;
		/// <summary>
		/// Cached serialized form; null means the decoded fields hold newer state that must be
		/// written again.
		/// </summary>
		private byte[] m_data;
		#endregion
		#region Properties
		[Key]
		public long Id { get; set; }
		[NotMapped]
		public TrackCenterType CenterType { get { CheckRead(); return m_centerType; } set { CheckRead(); m_centerType = value; m_data = null; } }
		[NotMapped]
		public int CenterChannel { get { CheckRead(); return m_centerChannel; } set { CheckRead(); m_centerChannel = value; m_data = null; } }
		[NotMapped]
		public string CenterCalculation
		{
			get
			{
				switch (CenterType)
				{
					case TrackCenterType.CenterOfBoundingBox:
						return "Center of Bounding Box";
					case TrackCenterType.CenterOfGeometry:
						return "Center of Geometry";
					case TrackCenterType.CenterOfIntensity:
						// The channel is shown one-based: channel 0 gives "#1".
						return $"Center of Mass (Intensity) #{CenterChannel + 1}";
					default:
						throw new NotImplementedException($"Unkonwn center type: {CenterType}");
				}
			}
		}
		public TrackSection FindSection(int id)
		{
			return Sections.FirstOrDefault(x => x.Id == id);
		}

		public void Invalidate()
		{
			m_data = null;
		}

		/// <summary>
		/// The serialized object data.
		/// </summary>
		public byte[] Data { get { CheckWrite(); return m_data; } set { m_data = value; m_sections = null; m_connections = null; } }

		#endregion

		#region Relations

		/// <summary>
		/// The containing track.
		/// </summary>
		public virtual TrackObject Track { get; set; }
		#endregion

		#region Modification
		public TrackSection AddSection()
		{
			return AddSection(-1, null);
		}
		public TrackSection AddSection(TrackSpot[] spots)
		{
			return AddSection(-1, spots);
		}
		public TrackSection AddSection(int requestedId, TrackSpot[] spots)
		{
			var sections = InternalGetSections();
			// A non-positive or already used id is replaced by one above the largest: with ids 1,
			// 2 and 5, a request for 2 gets 6, and an empty layout starts at 1.
			if (requestedId <= 0 || sections.Any(section => section.Id == requestedId))
			{
				requestedId = 1;
				if (sections.Count > 0)
				{
					requestedId = sections.Max(x => x.Id) + 1;
				}
			}
			var section = new TrackSection(requestedId);
			section.SetSpots(spots, false);
			sections.Add(section);
			// Clears the cached bytes so the added section reaches Data.
			Invalidate();
			return section;
		}
		public bool RemoveSection(int id)
		{
			var sections = InternalGetSections();
			// Only the first section with the id is removed; false means nothing changed and the
			// cache stays valid.
			int idx = sections.FindIndex(x => x.Id == id);
			if (idx >= 0)
			{
				sections.RemoveAt(idx);
				Invalidate();
				return true;
			}
			return false;
		}
		private void CheckRead()
		{
			// Decodes only when both lists are null, that is after construction or after Data was
			// set; with no data, Read leaves the new lists empty and sets default center values.
			if (m_sections == null && m_connections == null)
			{
				m_sections = new TrackSectionList();
				m_connections = new List<TrackConnection>();
				TrackLayoutSerializer.Read(m_data, m_sections, m_connections, out m_centerType, out m_centerChannel);
			}
		}

		private void CheckWrite()
		{
			if (m_data == null)
			{
				if (m_sections == null)
				{
					m_sections = new TrackSectionList();
				}
				if (m_connections == null)
				{
					m_connections = new List<TrackConnection>();
				}
				// Lists are created empty first so an untouched layout still serializes as zero
				// sections and zero connections.
				m_data = TrackLayoutSerializer.Write(m_centerType, m_centerChannel, m_sections, m_connections);
			}
		}
		private TrackSectionList InternalGetSections()
		{
			CheckRead();
			return m_sections;
		}
		internal void InternalUpdate(IEnumerable<TrackSection> sections, IEnumerable<TrackConnection> connections)
		{
			// Decoding first keeps the center settings from the stored bytes; the given sequences
			// are copied into new lists, and null becomes an empty list.
			CheckRead();
			m_sections = sections != null ? new TrackSectionList(sections) : new TrackSectionList();
			m_connections = connections != null ? new List<TrackConnection>(connections) : new List<TrackConnection>();
			Invalidate();
		}
		#endregion
		[NotMapped]
		public List<TrackConnection> Connections
		{
			get { CheckRead(); return m_connections; }
			set
			{
				CheckRead();
				// Stores the caller's list itself; changes made to it after Data is next read
				// reach the bytes only after Invalidate.
				m_connections = value;
				m_data = null;
			}
		}

		[NotMapped]
		public ITrackSectionList Sections
		{
			get
			{
				CheckRead();
				return m_sections;
			}
		}

		#region Bounds
		public ObjectBounds GetBounds()
		{
			// No sections gives default bounds.
			if (this.Sections == null || this.Sections.Count == 0)
			{
				return new ObjectBounds();
			}

			// Initialize min and max values
			double minX = double.PositiveInfinity; double maxX = double.NegativeInfinity;
			double minY = double.PositiveInfinity; double maxY = double.NegativeInfinity;
			double minZ = double.PositiveInfinity; double maxZ = double.NegativeInfinity;
			int minT = int.MaxValue; int maxT = int.MinValue;

			// Iterate through all spots in all sections to find bounds
			foreach (var spot in Sections.SelectMany(section => section.Spots))
			{
				minX = Math.Min(minX, spot.X);
				maxX = Math.Max(maxX, spot.X);
				minY = Math.Min(minY, spot.Y);
				maxY = Math.Max(maxY, spot.Y);
				minZ = Math.Min(minZ, spot.Z);
				maxZ = Math.Max(maxZ, spot.Z);
				minT = Math.Min(minT, spot.T);
				maxT = Math.Max(maxT, spot.T);
			}

			// Still infinite only when every section has no spots, which also gives default
			// bounds.
			if (double.IsInfinity(minX))
			{
				return new ObjectBounds();
			}

			// X, Y and Z are widened outward to whole numbers: spots at X 1.2 and 3.7 give X1 = 1
			// and X2 = 4; T is already an integer.
			return new ObjectBounds
			{
				X1 = (int)Math.Floor(minX),
				X2 = (int)Math.Ceiling(maxX),
				Y1 = (int)Math.Floor(minY),
				Y2 = (int)Math.Ceiling(maxY),
				Z1 = (int)Math.Floor(minZ),
				Z2 = (int)Math.Ceiling(maxZ),
				T1 = minT,
				T2 = maxT
			};
		}
		#endregion

	}
}
