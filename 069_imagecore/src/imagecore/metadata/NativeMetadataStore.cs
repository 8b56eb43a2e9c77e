using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using calnera.browser;

namespace imagecore.metadata
{
	/// <summary>
	/// The metadata store of an image stack, kept by the image core.
	/// </summary>
	internal class NativeMetadataStore : IMetadataStore
	{
		private ImageStackPtr m_stack;

		public NativeMetadataStore(ImageStackPtr stack)
		{
			if (stack.IsNull)
				throw new ArgumentException("No image stack", nameof(stack));
			m_stack = stack;
		}

		public void AddMetadata(MetadataEntry entry)
		{
			entry.Id = Store(entry, 0);
		}

		public void UpdateMetadata(MetadataEntry entry)
		{
			if (entry.Id <= 0)
				throw new ArgumentException("The entry is not stored", nameof(entry));
			Store(entry, 0);
		}

		public void LoadParts(MetadataEntry entry, MetadataEntryParts parts)
		{
			var loaded = GetMetadataById(entry.Id, parts);
			if (loaded == null)
				return;
			if (parts.HasFlag(MetadataEntryParts.Value)) entry.StringValue = loaded.StringValue;
			if (parts.HasFlag(MetadataEntryParts.Tags)) entry.Tags = loaded.Tags;
			if (parts.HasFlag(MetadataEntryParts.Region)) entry.Region = loaded.Region;
			entry.Parts |= parts;
		}

		public MetadataEntry GetMetadataById(long id, MetadataEntryParts parts)
		{
			NativeMethods.Check(NativeMethods.Metadata_FindById(Handle, id, Fields(parts), out IntPtr query));
			return Read(query, parts, 1).FirstOrDefault();
		}

		public unsafe MetadataEntry[] Query(MetadataQuery query, int limit = -1)
		{
			var request = new NativeMethods.aic_metadata_request_t
			{
				excludeInternalMetadata = query.ExcludeInternal ? 1 : 0,
				result_fields = Fields(query.Parts)
			};
			byte[] name = null, tag = null, scope = null;
			if (query.Name != null) { name = NativeMethods.GetBytesZero(query.Name); request.request_fields |= NativeMethods.aic_request_fields.AIC_MD_REQUEST_NAME; }
			if (query.Tag != null) { tag = NativeMethods.GetBytesZero(query.Tag); request.request_fields |= NativeMethods.aic_request_fields.AIC_MD_REQUEST_TAG; }
			if (query.ScopeId != null) { scope = NativeMethods.GetBytesZero(query.ScopeId); request.request_fields |= NativeMethods.aic_request_fields.AIC_MD_REQUEST_SCOPE; }
			IntPtr handle;
			fixed (byte* pName = name, pTag = tag, pScope = scope)
			{
				request.name = pName;
				request.tag = pTag;
				request.scopeid = pScope;
				NativeMethods.Check(NativeMethods.Metadata_BeginQuery(Handle, ref request, out handle));
			}
			return Read(handle, query.Parts, limit);
		}

		public bool RemoveMetadata(long entryId)
		{
			NativeMethods.Check(NativeMethods.MetadataQuery_Remove(Handle, entryId, out bool result));
			return result;
		}

		public unsafe void RemoveMetadata(IEnumerable<long> entryIds)
		{
			long[] ids = entryIds.ToArray();
			if (ids.Length == 0)
				return;
			fixed (long* p = ids)
			{
				NativeMethods.Check(NativeMethods.MetadataQuery_RemoveRange(Handle, p, ids.Length));
			}
		}

		public void Dispose()
		{
			m_stack = ImageStackPtr.Zero;
		}

		private IntPtr Handle
		{
			get
			{
				if (m_stack.IsNull)
					throw new ObjectDisposedException(nameof(NativeMetadataStore));
				return m_stack.Handle;
			}
		}

		private static NativeMethods.aic_metadata_fields Fields(MetadataEntryParts parts)
		{
			var fields = NativeMethods.aic_metadata_fields.METADATA_ID | NativeMethods.aic_metadata_fields.METADATA_NAME;
			if (parts.HasFlag(MetadataEntryParts.Value)) fields |= NativeMethods.aic_metadata_fields.METADATA_VALUE;
			if (parts.HasFlag(MetadataEntryParts.Tags)) fields |= NativeMethods.aic_metadata_fields.METADATA_TAGS;
			if (parts.HasFlag(MetadataEntryParts.Region)) fields |= NativeMethods.aic_metadata_fields.METADATA_REGION;
			return fields;
		}

		private unsafe long Store(MetadataEntry entry, long insertId)
		{
			string[] tags = entry.Tags ?? new string[0];
			var region = entry.Region;
			var native = new NativeMethods.aic_metadata_entry_t
			{
				id = entry.Id,
				tagCount = tags.Length,
				fields = NativeMethods.aic_metadata_fields.METADATA_ID | NativeMethods.aic_metadata_fields.METADATA_NAME
					| NativeMethods.aic_metadata_fields.METADATA_VALUE | NativeMethods.aic_metadata_fields.METADATA_TAGS
			};
			if (region != null)
			{
				if (region.ScopeId != null) native.fields |= NativeMethods.aic_metadata_fields.METADATA_SCOPE;
				if (region.HasPlanes) { native.z1 = region.Z1; native.z2 = region.Z2; native.fields |= NativeMethods.aic_metadata_fields.METADATA_PLANE; }
				if (region.HasTimepoints) { native.t1 = region.T1; native.t2 = region.T2; native.fields |= NativeMethods.aic_metadata_fields.METADATA_TICK; }
				if (region.Channel.HasValue) { native.channel = region.Channel.Value; native.fields |= NativeMethods.aic_metadata_fields.METADATA_CHANNEL; }
				if (region.Bounds.HasValue) { native.bounds = region.Bounds.Value; native.fields |= NativeMethods.aic_metadata_fields.METADATA_RECT; }
			}
			byte[] name = NativeMethods.GetBytesZero(entry.Name);
			byte[] scope = region?.ScopeId != null ? NativeMethods.GetBytesZero(region.ScopeId) : null;
			byte[] value = entry.StringValue != null ? Encoding.UTF8.GetBytes(entry.StringValue) : new byte[0];
			IntPtr update;
			fixed (byte* pName = name, pScope = scope, pValue = value)
			{
				native.name = pName;
				native.scopeId = pScope;
				native.value = pValue;
				native.valueSize = value.Length;
				NativeMethods.Check(NativeMethods.Metadata_BeginUpdate(Handle, ref native, insertId, out update));
			}
			for (int i = 0; i < tags.Length; i++)
				NativeMethods.Check(NativeMethods.MetadataUpdate_SetTag(update, i, tags[i]));
			NativeMethods.Check(NativeMethods.Metadata_EndUpdate(update, out long id));
			return id;
		}

		private unsafe MetadataEntry[] Read(IntPtr query, MetadataEntryParts parts, int limit)
		{
			var result = new List<MetadataEntry>();
			try
			{
				NativeMethods.Check(NativeMethods.MetadataQuery_GetCount(query, out int count));
				if (limit >= 0)
					count = Math.Min(count, limit);
				for (int i = 0; i < count; i++)
				{
					NativeMethods.aic_metadata_entry_t e;
					NativeMethods.Check(i == 0 ? NativeMethods.MetadataQuery_GetFirstEntry(query, out e) : NativeMethods.MetadataQuery_GetNextEntry(query, out e));
					var entry = new MetadataEntry { Id = e.id, Parts = parts, Name = CString(e.name) };
					if (e.HasField(NativeMethods.aic_metadata_fields.METADATA_VALUE))
						entry.StringValue = e.value == null ? "" : Encoding.UTF8.GetString(e.value, e.valueSize);
					if (e.HasField(NativeMethods.aic_metadata_fields.METADATA_TAGS))
					{
						entry.Tags = new string[e.tagCount];
						for (int t = 0; t < e.tagCount; t++)
						{
							NativeMethods.Check(NativeMethods.MetadataQuery_GetTagName(query, t, out byte* tag, out int size));
							entry.Tags[t] = Encoding.UTF8.GetString(tag, size);
						}
					}
					if (e.HasAny(NativeMethods.aic_metadata_fields.METADATA_REGION))
					{
						var region = new MetadataRegion();
						if (e.HasField(NativeMethods.aic_metadata_fields.METADATA_SCOPE)) region.ScopeId = CString(e.scopeId);
						if (e.HasField(NativeMethods.aic_metadata_fields.METADATA_PLANE)) region.SetPlanes(e.z1, e.z2);
						if (e.HasField(NativeMethods.aic_metadata_fields.METADATA_TICK)) region.SetTimepoints(e.t1, e.t2);
						if (e.HasField(NativeMethods.aic_metadata_fields.METADATA_CHANNEL)) region.Channel = e.channel;
						if (e.HasField(NativeMethods.aic_metadata_fields.METADATA_RECT)) region.Bounds = e.bounds;
						entry.Region = region;
					}
					result.Add(entry);
				}
			}
			finally
			{
				NativeMethods.Metadata_EndQuery(query);
			}
			return result.ToArray();
		}

		private static unsafe string CString(byte* p)
		{
			if (p == null)
				return null;
			int n = 0;
			while (p[n] != 0) n++;
			return Encoding.UTF8.GetString(p, n);
		}
	}
}
