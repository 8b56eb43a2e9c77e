using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Zenlelio.Micro.Win32.Storage
{
    /// <summary>The COM declarations the OLE stream uses.</summary>
    internal static class NativeMethods
    {
        /// <summary>The STATFLAG values (objidl.h).</summary>
        internal enum STATFLAG
        {
            STATFLAG_DEFAULT = 0,
            STATFLAG_NONAME = 1,
            STATFLAG_NOOPEN = 2,
        }

        /// <summary>The seek origins of IStream.Seek (objidl.h).</summary>
        internal enum STREAM_SEEK
        {
            STREAM_SEEK_SET = 0,
            STREAM_SEEK_CUR = 1,
            STREAM_SEEK_END = 2,
        }

        /// <summary>An object that loads and saves itself through an IStream.</summary>
        [ComImport, Guid("00000109-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPersistStream
        {
            void GetClassID(out Guid pClassID);

            [PreserveSig]
            int IsDirty();

            void Load(IStream pStm);

            void Save(IStream pStm, [MarshalAs(UnmanagedType.Bool)] bool fClearDirty);

            void GetSizeMax(out long pcbSize);
        }
    }

    /// <summary>
    /// The COM structured storage interface; the methods keep the native vtable order.
    /// </summary>
    [ComImport, Guid("0000000b-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IStorage
    {
        IStream CreateStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, int grfMode, int reserved1, int reserved2);

        IStream OpenStream([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr reserved1, int grfMode, int reserved2);

        IStorage CreateStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, int grfMode, int reserved1, int reserved2);

        IStorage OpenStorage([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IntPtr pstgPriority, int grfMode, IntPtr snbExclude, int reserved);

        void CopyTo(int ciidExclude, [MarshalAs(UnmanagedType.LPArray)] Guid[] rgiidExclude, IntPtr snbExclude, IStorage pstgDest);

        void MoveElementTo([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, IStorage pstgDest, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, int grfFlags);

        void Commit(int grfCommitFlags);

        void Revert();

        IEnumSTATSTG EnumElements(int reserved1, IntPtr reserved2, int reserved3);

        void DestroyElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);

        void RenameElement([MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);

        void SetElementTimes([MarshalAs(UnmanagedType.LPWStr)] string pwcsName, ref System.Runtime.InteropServices.ComTypes.FILETIME pctime, ref System.Runtime.InteropServices.ComTypes.FILETIME patime, ref System.Runtime.InteropServices.ComTypes.FILETIME pmtime);

        void SetClass(ref Guid clsid);

        void SetStateBits(int grfStateBits, int grfMask);

        void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag);
    }

    /// <summary>
    /// A storage of an OLE compound file (ZVI, Zipl layers): child storages and streams by name.
    /// </summary>
    public class OleStorage : IDisposable
    {
        private const int ChildMode = (int)(STGM.STGM_READWRITE | STGM.STGM_SHARE_EXCLUSIVE);
        private const int CreateMode = (int)(STGM.STGM_READWRITE | STGM.STGM_SHARE_EXCLUSIVE | STGM.STGM_CREATE);
        private IStorage storage;

        public OleStorage(IStorage storage)
        {
            this.storage = storage ?? throw new ArgumentNullException(nameof(storage));
        }

        public OleStorage CreateChildStorage(string name)
        {
            return new OleStorage(storage.CreateStorage(name, CreateMode, 0, 0));
        }

        public OleStorage OpenChildStorage(string name)
        {
            return new OleStorage(storage.OpenStorage(name, IntPtr.Zero, ChildMode, IntPtr.Zero, 0));
        }

        public OleStream CreateChildStream(string name)
        {
            var stream = new OleStream();
            stream.AttachTo(storage.CreateStream(name, CreateMode, 0, 0));
            return stream;
        }

        public OleStream OpenChildStream(string name)
        {
            var stream = new OleStream();
            stream.AttachTo(storage.OpenStream(name, IntPtr.Zero, ChildMode, 0));
            return stream;
        }

        /// <summary>Stores the class id that tells which object the storage holds.</summary>
        public void WriteClassStg(Guid clsid)
        {
            storage.SetClass(ref clsid);
        }

        /// <summary>Commits the storage and releases it.</summary>
        public void Close()
        {
            if (storage != null)
            {
                storage.Commit((int)STGC.STGC_DEFAULT);
                Marshal.ReleaseComObject(storage);
                storage = null;
            }
        }

        public void Dispose() => Close();
    }
}
