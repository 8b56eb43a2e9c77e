/*
 * Selects between the Zip and SevenZip compression formats.
 */
namespace Zenlelio.PA.TWX.Shared.Modules.Compression.SevenZip
{ 
    public enum CompressionType
    {
        Zip,
        SevenZip,
    }
}
