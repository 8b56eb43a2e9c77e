namespace Zenlelio.Micro.Native.Interfaces
{
  using System;

  /// <summary>Exception class for ZSTD.</summary>
  public class ZstdCodecException : Exception
  {
    /// <summary>Initializes a new instance of the <see cref="ZstdCodecException"/> class.</summary>
    /// <param name="message">The message that describes the error.</param>
    public ZstdCodecException(string message)
      : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="ZstdCodecException"/> class.</summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The exception that is the cause of the current exception.</param>
    public ZstdCodecException(string message, Exception inner)
      : base(message, inner)
    {
    }
  }

  /// <summary>Exception class for ZSTD compressor output buffer too small exceptions.</summary>
  public class ZstdCompressorExceptionOutputBufferTooSmall : ZstdCodecException
  {
    /// <summary>Initializes a new instance of the <see cref="ZstdCompressorExceptionOutputBufferTooSmall"/> class.</summary>
    /// <param name="message">The message that describes the error.</param>
    public ZstdCompressorExceptionOutputBufferTooSmall(string message)
      : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="ZstdCompressorExceptionOutputBufferTooSmall"/> class.</summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The exception that is the cause of the current exception.</param>
    public ZstdCompressorExceptionOutputBufferTooSmall(string message, Exception inner)
      : base(message, inner)
    {
    }
  }

  /// <summary>Exception class for ZSTD decompressor exceptions.</summary>
  public class ZstdDecompressorException : ZstdCodecException
  {
    /// <summary>Reason code associated with the exception.</summary>
    public ExcpReason Reason { get; private set; }

    /// <summary>Reason for the exception.</summary>
    public enum ExcpReason
    {
      /// <summary>Exception due to bad data.</summary>
      InvalidData,

      /// <summary>Exception because the content size is not known.</summary>
      ContentSizeUnknown,

      /// <summary>Exception because the destination buffer is too small.</summary>
      DestBufferSizeTooSmall,

      /// <summary>Exception because of unspecified reason.</summary>
      Unspecified,
    }

    /// <summary>Initializes a new instance of the <see cref="ZstdDecompressorException"/> class.</summary>
    /// <param name="reason">The reason.</param>
    /// <param name="message">The message that describes the error.</param>
    public ZstdDecompressorException(ExcpReason reason, string message)
      : base(message)
    {
      // Reason is set only here; its private setter keeps it fixed after construction.
      this.Reason = reason;
    }
  }
}
