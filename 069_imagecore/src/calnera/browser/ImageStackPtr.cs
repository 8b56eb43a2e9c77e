/*
 * Wraps a native image stack handle as a value type. Each property or method passes the handle to
 * a native function and hands the returned status to NativeMethods.Check. Results come back as
 * scope wrappers, enum casts, rectangles or restore points. Snapshot queries are opened, read, and
 * then released in a finally block. Equality and hashing depend only on the handle value.
 */
using System;
using System.Drawing;
using calnera.ImageAbstraction;
using imagecore;
using imagecore.interop;

namespace calnera.browser
{
	/// <summary>
	/// Two instances are equal exactly when they hold the same handle value, so copies of the
	/// struct compare equal.
	/// </summary>
	public struct ImageStackPtr : IEquatable<ImageStackPtr>
	{
		/// <summary>
		/// The native handle; IntPtr.Zero marks a null stack.
		/// </summary>
		private IntPtr m_ptr;
		/// <summary>
		/// The default value holds IntPtr.Zero, so IsNull is true for it.
		/// </summary>
		public static readonly ImageStackPtr Zero = default(ImageStackPtr);

		internal ImageStackPtr(IntPtr ptr)
		{
			m_ptr = ptr;
		}


		public unsafe string Filename
		{
			get
			{
				int numBytes;
				byte* data;
				NativeMethods.Check(NativeMethods.ImageStack_GetFilename(m_ptr, out data, out numBytes));
				// The native call supplies a byte pointer and a length, and exactly numBytes bytes
				// are decoded as UTF-8.
				return System.Text.Encoding.UTF8.GetString(data, numBytes);
			}
		}

		public bool NeedsSaving
		{
			get
			{
				bool needsSaving;
				NativeMethods.Check(NativeMethods.ImageStack_NeedsSaving(m_ptr, out needsSaving));
				return needsSaving;
			}
		}

		public int ScopeCount
		{
			get
			{
				int count;
				NativeMethods.Check(NativeMethods.ImageStack_GetScopeCount(m_ptr, out count));
				return count;
			}
		}

		public ScopeBasePtr DefaultScope
		{
			get
			{
				IntPtr default_scope;
				NativeMethods.Check(NativeMethods.ImageStack_GetDefaultScope(m_ptr, out default_scope));
				return new ScopeBasePtr(default_scope);
			}
			// Only the handle of the given scope is passed to the native setter.
			set { NativeMethods.Check(NativeMethods.ImageStack_SetDefaultScope(m_ptr, value.Handle)); }
		}

		public OpenMode WriteMode
		{
			get
			{
				int mode;
				NativeMethods.Check(NativeMethods.ImageStack_GetWriteMode(m_ptr, out mode));
				return (OpenMode)mode;
			}

			set { NativeMethods.Check(NativeMethods.ImageStack_SetWriteMode(m_ptr, (int)value)); }
		}

		public SisVersion SisVersion
		{
			get
			{
				int version;
				NativeMethods.Check(NativeMethods.ImageStack_GetSisVersion(m_ptr, out version));
				return (SisVersion)version;
			}
		}

		public DateTime CreationTime
		{
			get
			{
				NativeMethods.aic_time_t time;
				NativeMethods.Check(NativeMethods.ImageStack_GetTime(m_ptr, TimeGetMode.CreationTime, out time));
				// The native time structure is converted to a DateTime in UTC.
				return time.ToDateTimeUtc();
			}
		}

		public DateTime ModificationTime
		{
			get
			{
				NativeMethods.aic_time_t time;
				NativeMethods.Check(NativeMethods.ImageStack_GetTime(m_ptr, TimeGetMode.ModificationTime, out time));
				return time.ToDateTimeUtc();
			}
		}

		public ScopeBasePtr GetScopeAt(int index)
		{
			IntPtr default_scope;
			NativeMethods.Check(NativeMethods.ImageStack_GetScopeAt(m_ptr, index, out default_scope));
			return new ScopeBasePtr(default_scope);
		}

		/// <summary>
		/// Get ScopeBase for ScopeId in this ImageStackPtr
		/// </summary>
		/// <param name="scopeId">valid scopeId</param>
		/// <returns></returns>
		public ScopeBasePtr GetScope(string scopeId)
		{
			// A null id returns a null scope wrapper without calling native code.
			if (scopeId == null)
			{
				return new ScopeBasePtr(IntPtr.Zero);
			}
			IntPtr handle;
			NativeMethods.Check(NativeMethods.ImageStack_GetScopeForId(m_ptr, scopeId, out handle));
			return new ScopeBasePtr(handle);
		}

		/// <summary>
		/// Find ScopeBase for ScopeId in this ImageStackPtr regardless of scope types and scope numeric id
		/// </summary>
		/// <param name="numericScopeId">valid scopeId</param>
		/// <returns></returns>
		public ScopeBasePtr FindScope(long numericScopeId)
		{
			IntPtr handle;
			NativeMethods.Check(NativeMethods.ImageStack_GetScopeForNumericId(m_ptr, numericScopeId,
				out handle));
			return new ScopeBasePtr(handle);
		}

		public ScopeBasePtr CreateScope(ScopeDescription scopeDescription)
		{
			if (scopeDescription == null) throw new ArgumentNullException("scopeDescription");

			// C# forbids anonymous methods in a struct from using instance members, so the handle
			// is copied to a local that the delegate can capture.
			IntPtr hImageStack = m_ptr;
			IntPtr hScope = IntPtr.Zero;
			// The delegate receives the native form of the description and writes the new scope's
			// handle into the captured hScope, which is read once UseScope returns.
			NativeMethods.Check(NativeMethods.UseScope(scopeDescription, delegate(NativeMethods.NativeScopeRef scopeRef)
			{
				return NativeMethods.ImageStack_AddScope(hImageStack, ref scopeRef.Native, out hScope);
			}));
			return new ScopeBasePtr(hScope);
		}

		public void RemoveScope(ScopeBasePtr scope)
		{
			NativeMethods.Check(NativeMethods.ImageStack_RemoveScope(m_ptr, scope.Handle));
		}

		public uint CreateNewRevision()
		{
			uint revision;
			NativeMethods.Check(NativeMethods.ImageStack_CreateNewRevision(m_ptr, out revision));
			return revision;
		}

		public uint GetCurrentRevision()
		{
			uint revision;
			NativeMethods.Check(NativeMethods.ImageStack_GetCurrentRevision(m_ptr, out revision));
			return revision;
		}

		public Rectangle GetDefaultPlaneRectangle()
		{
			NativeMethods.aic_rect_t rect;
			NativeMethods.Check(NativeMethods.ImageStack_GetDefaultPlaneRect(m_ptr, out rect));
			return (Rectangle)rect;
		}

		public void Undo(uint targetRevision)
		{
			NativeMethods.Check(NativeMethods.ImageStack_Undo(m_ptr, targetRevision));
		}

		public void Redo(uint targetRevision)
		{
			NativeMethods.Check(NativeMethods.ImageStack_Redo(m_ptr, targetRevision));
		}

		public bool IsModificationAllowed(OpenMode modificationType)
		{
			// This is a flag test: every bit of modificationType must also be set in WriteMode.
			// For example, a WriteMode of 0b011 allows a request of 0b010 but not one of 0b110. A
			// request of zero always returns true.
			return (WriteMode & modificationType) == modificationType;
		}

		public RestorePoint CreateRestorePoint(String name, String description)
		{
			IntPtr snapshotQuery;
			// The snapshot is created through a query handle, which the finally block releases
			// even when Check or the conversion fails.
			NativeMethods.Check(NativeMethods.ImageStack_CreateSnapshot(m_ptr, name, description, out snapshotQuery));
			try
			{
				NativeMethods.aic_snapshot_t snapshot;
				// Index 0 reads the first entry in the query.
				NativeMethods.Check(NativeMethods.SnapshotQuery_GetSnapshot(snapshotQuery, 0, out snapshot));
				return snapshot.ToRestorePoint();
			}
			finally
			{
				NativeMethods.SnapshotQuery_Release(snapshotQuery);
			}
		}

		public RestorePoint[] GetRestorePoints()
		{
			IntPtr snapshotQuery;
			NativeMethods.Check(NativeMethods.ImageStack_QuerySnapshots(m_ptr, out snapshotQuery));
			try
			{
				int count;
				NativeMethods.Check(NativeMethods.SnapshotQuery_GetCount(snapshotQuery, out count));
				// The array is sized from the query count, so a count of zero gives an empty
				// array.
				RestorePoint[] restorePoints = new RestorePoint[count];
				for (int i = 0; i < count; i++)
				{
					NativeMethods.aic_snapshot_t snapshot;
					NativeMethods.Check(NativeMethods.SnapshotQuery_GetSnapshot(snapshotQuery, i, out snapshot));
					restorePoints[i] = snapshot.ToRestorePoint();
				}
				return restorePoints;
			}
			finally
			{
				NativeMethods.SnapshotQuery_Release(snapshotQuery);
			}
		}

		public void RemoveRestorePoint(long id)
		{
			NativeMethods.Check(NativeMethods.ImageStack_RemoveRestorePoint(m_ptr, id));
		}

		public void RevertToRestorePoint(long id)
		{
			NativeMethods.Check(NativeMethods.ImageStack_RevertToRestorePoint(m_ptr, id));
		}

		public Compression Compression
		{
			get
			{
				int codec;
				NativeMethods.Check(NativeMethods.ImageStack_GetCompressionCodec(m_ptr, out codec));
				return (Compression)codec;
			}
		}

		public string CompressionCodec
		{
			get
			{
				// Maps the codec enum to its string name. Rle uses an inline literal, and any
				// value without a case maps to CompressionNone, the empty string.
				switch (Compression)
				{
				case Compression.Gzip:
					return CompressionGzip;
				case Compression.Jpeg:
					return CompressionJpeg;
				case Compression.Rle:
					return "compression/coreRLE";
				case Compression.Zstd:
					return CompressionZstd;
				default:
					return CompressionNone;
				}
			}
		}

		public double UnusedFileSpaceRatio
		{
			get
			{
				double ratio;
				NativeMethods.Check(NativeMethods.ImageStack_GetUnusedFileSpaceRatio(m_ptr, out ratio));
				return ratio;
			}
		}

		public static string CompressionGzip
		{
			get { return "compression/gzip"; }
		}

		public static string CompressionJpeg
		{
			get { return "compression/jpeg"; }
		}
		
		public static string CompressionZstd
		{
			get { return "compression/zstd"; }
		}
		
		public static string CompressionNone
		{
			get { return string.Empty; }
		}

		public string CreateUniqueScopeID(string desiredScopeId)
		{
			// A null handle throws NullReferenceException here, before any native lookup runs.
			if (m_ptr == IntPtr.Zero) { throw new NullReferenceException(); }

			// A null desired id is treated as the empty string for the first probe.
			string id = desiredScopeId ?? String.Empty;
			int counter = 0;
			// The loop appends an increasing counter until no scope has that id. For example, if
			// "roi" and "roi1" both exist, the result is "roi2". With a null input, the probes are
			// "", "1", "2" and so on.
			while (GetScope(id).NotNull)
			{
				id = String.Format("{0}{1}", desiredScopeId, ++counter);
			}
			return id;
		}

		public bool IsDeletedOnClose
		{
			get
			{
				bool isDeletedOnClose;
				NativeMethods.Check(NativeMethods.ImageStack_IsDeletedOnClose(m_ptr, out isDeletedOnClose));
				return isDeletedOnClose;
			}
		}

		public IntPtr Handle
		{
			get { return m_ptr; }
		}

		public bool IsNull
		{
			get { return (m_ptr == IntPtr.Zero); }
		}

		public bool NotNull
		{
			get { return (m_ptr != IntPtr.Zero); }
		}

		/// <summary>
		/// Compares handles only; no native state is consulted.
		/// </summary>
		public static bool operator ==(ImageStackPtr left, ImageStackPtr right)
		{
			return left.m_ptr == right.m_ptr;
		}

		public static bool operator !=(ImageStackPtr left, ImageStackPtr right)
		{
			return left.m_ptr != right.m_ptr;
		}
		#region Object override methods
		/// <summary>
		/// Tests whether two objects are equal.
		/// </summary>
		/// <param name="o">The object to test.</param>
		/// <returns><c>true</c> if both objects are equal.</returns>
		public override bool Equals(object o)
		{
			if (o is ImageStackPtr)
			{
				var wrapper = (ImageStackPtr)o;
				return (m_ptr == wrapper.m_ptr);
			}
			return false;
		}

		/// <summary>
		/// Gets the hashcode of the object.
		/// </summary>
		/// <returns>the hashcode.</returns>
		public override int GetHashCode()
		{
			// The hash comes from the handle alone, which keeps it consistent with Equals and ==.
			return m_ptr.GetHashCode();
		}
		#endregion

		public bool Equals(ImageStackPtr o)
		{
			return (m_ptr == o.m_ptr);
		}
	}
}
