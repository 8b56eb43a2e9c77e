/// <summary>
/// The opaque file handle of libtiff (TIFF*); only pointers to it are used.
/// </summary>
internal struct tiff {
}
