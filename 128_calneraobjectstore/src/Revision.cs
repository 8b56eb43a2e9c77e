/*
 * Immutable revision record whose id, timestamp, application name and major, minor and patch
 * version are fixed once by the primary constructor.
 */
namespace calnera.objectstore;

public readonly struct Revision(
    long id, long timestamp, string application,
    long majorVersion, long minorVersion, long patchVersion)
{
    public readonly long Id = id;
    public readonly long Timestamp = timestamp;
    public readonly string Application = application;
    public readonly long MajorVersion = majorVersion;
    public readonly long MinorVersion = minorVersion;
    public readonly long PatchVersion = patchVersion;
}
