/*
 * Wraps a raw file set so that each sub-block appended through it is reset against the configured
 * decoder right after the wrapped set stores it. A timeout during that reset goes to the handler
 * instead of propagating, and the raw object is returned either way.
 */
using System;
using Zenlelio.Micro.Imaging.Codecs;

namespace Zenlelio.Micro.Imaging;

public class LinkerZisRawFileSet : ZisRawFileSetDecorator
{
    
    public LinkerZisRawFileSet (IZisRawFileSet core, IExtendedSubBlockDecoder decoder, int subblockAccessTimeoutMilliseconds, Action<TimeoutException> timeoutHandler) : base (core)
    {
        // Decoder and timeoutHandler must be non-null; the timeout value is stored unchecked.
        Decoder = decoder ?? throw new ArgumentNullException ("decoder");
        SubblockAccessTimeoutMilliseconds = subblockAccessTimeoutMilliseconds;
        TimeoutHandler = timeoutHandler ?? throw new ArgumentNullException ("timeoutHandler");
    }
    
    public Action<TimeoutException> TimeoutHandler { get; }
    public int SubblockAccessTimeoutMilliseconds { get; }
    public IExtendedSubBlockDecoder Decoder { get; }
    
    public override object AppendSubBlock(ImageSubBlock subBlock, int filePart, ZisRawCompression compression, bool alreadyEncoded)
    {
        object raw = base.AppendSubBlock(subBlock, filePart, compression, alreadyEncoded);
        try {
            // Must follow the base append, which produces the raw object; the reset cannot be
            // cancelled.
            subBlock.Reset (Decoder, raw, SubblockAccessTimeoutMilliseconds, System.Threading.CancellationToken.None);
        }
        catch (TimeoutException te) {
            TimeoutHandler (te);
        }
        return raw;
    }
    
    protected override void Dispose(bool disposing) {
    }
}
