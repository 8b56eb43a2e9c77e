using System;
using System.Runtime.InteropServices.ComTypes;

namespace Zenlelio.Micro.Win32.Storage;

/// <summary>
/// Members map one to one onto the STGM values, so they combine with bitwise or as the storage API
/// does. Several of these values are zero, among them AccessRead, ModeDirect, FailIfThere and
/// ShareDenyNone. They cannot be tested with HasFlag, and each is the default whenever its group is
/// left unset.
/// </summary>
[Flags]
public enum ComStorageModes
{
	AccessRead = STGM.STGM_READ,
	AccessReadWrite = STGM.STGM_READWRITE,
	AccessWrite = STGM.STGM_WRITE,
	Convert = STGM.STGM_CONVERT,
	Create = STGM.STGM_CREATE,
	DeleteOnRelease = STGM.STGM_DELETEONRELEASE,
	/// <summary>
	/// Used by Single Writer Multiple Reader Transacted mode only. User slot is active only if this flags is in use
	/// </summary>
	Direct_SWMR = STGM.STGM_DIRECT_SWMR,
	/// <summary>
	/// This is an absence flag
	/// </summary>
	FailIfThere = STGM.STGM_FAILIFTHERE,
	/// <summary>
	/// This is an absence flag
	/// </summary>
	ModeDirect = STGM.STGM_DIRECT,
	ModeSimple = STGM.STGM_SIMPLE,
	ModeTransacted = STGM.STGM_TRANSACTED,
	NoScratch = STGM.STGM_NOSCRATCH,
	NoSnapShot = STGM.STGM_NOSNAPSHOT,
	Priority = STGM.STGM_PRIORITY,
	ShareDenyNone = STGM.STGM_SHARE_DENY_NONE,
	ShareDenyRead = STGM.STGM_SHARE_DENY_READ,
	ShareDenyWrite = STGM.STGM_SHARE_DENY_WRITE,
	ShareExclusive = STGM.STGM_SHARE_EXCLUSIVE,
}

/// <summary>
/// Default maps to zero, so it cannot be tested as a flag and means that no commit options are set.
/// </summary>
[Flags]
public enum CommitFlags
{
	Consolidate = STGC.STGC_CONSOLIDATE,
	DangeroslyCommitMerelyToDiskCache = STGC.STGC_DANGEROUSLYCOMMITMERELYTODISKCACHE,
	Default = STGC.STGC_DEFAULT,
	/// <summary>
	/// Commit should succeed only if the file has not been modified by another process.
	/// </summary>
	OnlyIfCurrent = STGC.STGC_ONLYIFCURRENT,
	/// <summary>
	/// Causes the commit operation to be applied immediately to the parent storage.
	/// If the STGM_TRANSACTED access mode has not been specified, this flag has no effect.
	/// This flag is required for write access to transacted files. Storages opened with
	/// STGM_TRANSACTED cannot be written to a docfile until they are committed.If a storage
	/// is opened with STGM_DIRECT, this flag has no effect.IStorage::Commit is called automatically.
	/// </summary>
	Overwrite = STGC.STGC_OVERWRITE,
}

/// <summary>
/// Default is zero and requests full statistics, names included; NoName skips allocating the
/// element name.
/// </summary>
[Flags]
public enum StatStgFlags
{
	Default = 0,
	NoName = STATFLAG.STATFLAG_NONAME,
	NoOpen = STATFLAG.STATFLAG_NOOPEN,
}

[Flags]
internal enum ComStorageType
{
	Storage = STGTY.STGTY_STORAGE,
	Stream = STGTY.STGTY_STREAM,
	Lockbytes = STGTY.STGTY_LOCKBYTES,
	Property = STGTY.STGTY_PROPERTY,
}
