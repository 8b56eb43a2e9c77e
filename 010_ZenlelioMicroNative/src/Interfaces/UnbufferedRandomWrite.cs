namespace Zenlelio.Micro.Native.Interfaces
{
  using System;

  /// <summary>Controls behavior of an UnbufferedRandomWrite object.</summary>
  public class UrbCreateOptions
  {
    /// <summary>Gets or sets the size of the background write-out buffer.</summary>
    /// <value>The size of the write-out buffer.</value>
    /// <remarks>It must be a multiple of 4 KiB.</remarks>
    public int WriteOutSize
    {
      get
      {
        return this.writeOutSize;
      }

      set
      {
        // The check runs before assignment, so a rejected value leaves the previous size in place.
        Validate(value);

        this.writeOutSize = value;
      }
    }

    /// <summary>Gets or sets the size of the ring buffer used. This is a performance tuning knob.</summary>
    /// <value>The size of the ring buffer.</value>
    ///   <remarks>It must be a multiple of 4 KiB.</remarks>
    public int RingBufferSize
    {
      get
      {
        return this.ringBufferSize;
      }

      set
      {
        // The same rule applies as for WriteOutSize. For example, 65536 is accepted, while 65537
        // throws ArgumentException and 0 throws ArgumentOutOfRangeException.
        Validate(value);

        this.ringBufferSize = value;
      }
    }

    /// <summary>Gets or sets the size of the sector.</summary>
    /// <value>The size of the sector.</value>
    public int SectorSize
    {
      get
      {
        return this.sectorSize;
      }

      set
      {
        // Unlike the two buffer sizes, any value including zero or negative is stored without
        // validation.
        this.sectorSize = value;
      }
    }

    /// <summary>Validates the value is a positive multiple of 4096.</summary>
    /// <param name="value">The value.</param>
    /// <exception cref="ArgumentException"><paramref name="value"/> isn't a multiple of 4096.</exception>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is negative or zero.</exception>
    private static void Validate(int value)
    {
      // The positive check comes first, so zero reports out of range even though 0 % 4096 is 0.
      if (value <= 0)
      {
        throw new ArgumentOutOfRangeException(nameof(value));
      }

      // For example, 12288 (3 × 4096) passes, and 10000 leaves a remainder of 1808 and fails.
      if (value % 4096 != 0)
      { // not a multiple of 4k
        throw new ArgumentException("value must be a multiple of 4096.", nameof(value));
      }
    }

    /// <summary>Gets or sets the name of the file.</summary>
    /// <value>The path name of the file.</value>
    /// <remarks>Must not be null or empty.</remarks>
    public string FileName { get; set; }

    /// <summary>Gets or sets a value indicating whether the user wants to delete/overwrite an existing file.</summary>
    /// <value>
    ///   <c>true</c> to overwrite existing; otherwise, <c>false</c>.</value>
    /// <remarks>The default is false.</remarks>
    public bool OverwriteExisting { get; set; }

    /// <summary>Gets or sets a value indicating whether indicates if the user wants to share write access to this file.</summary>
    /// <value>
    ///   <c>true</c> to share write; otherwise, <c>false</c>.</value>
    /// <remarks>The default is false.</remarks>
    public bool ShareWrite { get; set; }

    /// <summary>Gets or sets a value indicating whether the user wants to share read access to this file.</summary>
    /// <value>
    ///   <c>true</c> to share read; otherwise, <c>false</c>.</value>
    /// <remarks>The default is false.</remarks>
    public bool ShareRead { get; set; }

    /// <summary>Gets or sets a value indicating whether the user wants to increase the priority of the write out thread to high.</summary>
    /// <value>
    ///   <c>true</c> to increase priority; otherwise, <c>false</c>.</value>
    /// <remarks>The default is false.</remarks>
    public bool IncreaseWriterThreadPriority { get; set; }

    /// <summary>The size of the background write-out buffer.</summary>
    private int writeOutSize;

    /// <summary>The size of the ring buffer.</summary>
    private int ringBufferSize;

    /// <summary>The size of a sector.</summary>
    private int sectorSize;
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object.</summary>
  public class UrbException : Exception
  {
    /// <summary>Initializes a new instance of the <see cref="UrbException" /> class.</summary>
    public UrbException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbException" /> class with a specified error message and inner exception.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbException(string message, Exception inner)
        : base(message, inner)
    {
    }
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object related to failed memory allocation.</summary>
  public class UrbMemoryAllocationException : UrbException
  {
    /// <summary>Initializes a new instance of the <see cref="UrbMemoryAllocationException" /> class.</summary>
    public UrbMemoryAllocationException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbMemoryAllocationException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbMemoryAllocationException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbMemoryAllocationException" /> class  with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbMemoryAllocationException(string message, Exception inner)
        : base(message, inner)
    {
    }
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object related to internal programming error.</summary>
  public class UrbInternalErrorException : UrbException
  {
    /// <summary>Initializes a new instance of the <see cref="UrbInternalErrorException" /> class.</summary>
    public UrbInternalErrorException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbInternalErrorException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbInternalErrorException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbInternalErrorException" /> class  with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbInternalErrorException(string message, Exception inner)
        : base(message, inner)
    {
    }
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object related to invalid argument.</summary>
  public class UrbInvalidArgumentException : UrbException
  {
    /// <summary>Initializes a new instance of the <see cref="UrbInvalidArgumentException" /> class.</summary>
    public UrbInvalidArgumentException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbInvalidArgumentException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbInvalidArgumentException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbInvalidArgumentException" /> class  with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbInvalidArgumentException(string message, Exception inner)
        : base(message, inner)
    {
    }
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object related to attempt to overwrite at an invalid offset.</summary>
  public class UrbOverwriteInvalidOffsetException : UrbException
  {
    /// <summary>Initializes a new instance of the <see cref="UrbOverwriteInvalidOffsetException" /> class.</summary>
    public UrbOverwriteInvalidOffsetException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbOverwriteInvalidOffsetException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbOverwriteInvalidOffsetException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbOverwriteInvalidOffsetException" /> class  with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbOverwriteInvalidOffsetException(string message, Exception inner)
        : base(message, inner)
    {
    }
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object related to attempt to append at an invalid offset.</summary>
  public class UrbAppendInvalidOffsetException : UrbException
  {
    /// <summary>Initializes a new instance of the <see cref="UrbAppendInvalidOffsetException" /> class.</summary>
    public UrbAppendInvalidOffsetException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbAppendInvalidOffsetException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbAppendInvalidOffsetException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbAppendInvalidOffsetException" /> class  with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbAppendInvalidOffsetException(string message, Exception inner)
        : base(message, inner)
    {
    }
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object that is thrown unexpectedly.</summary>
  public class UrbUnexpectedCallException : UrbException
  {
    /// <summary>Initializes a new instance of the <see cref="UrbUnexpectedCallException" /> class.</summary>
    public UrbUnexpectedCallException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbUnexpectedCallException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbUnexpectedCallException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbUnexpectedCallException" /> class  with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbUnexpectedCallException(string message, Exception inner)
        : base(message, inner)
    {
    }
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object that is thrown because the resource cannot be allocated.</summary>
  public class UrbResourceAllocationFailureException : UrbException
  {
    /// <summary>Initializes a new instance of the <see cref="UrbResourceAllocationFailureException" /> class.</summary>
    public UrbResourceAllocationFailureException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbResourceAllocationFailureException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbResourceAllocationFailureException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbResourceAllocationFailureException" /> class  with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbResourceAllocationFailureException(string message, Exception inner)
        : base(message, inner)
    {
    }
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object that is thrown because of an IO error.</summary>
  public class UrbFileIoFailureException : UrbException
  {
    /// <summary>Initializes a new instance of the <see cref="UrbFileIoFailureException" /> class.</summary>
    public UrbFileIoFailureException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileIoFailureException" /> class with a specified error code.</summary>
    /// <param name="lastErrorCode">The error code.</param>
    public UrbFileIoFailureException(int lastErrorCode)
    {
      // Without a message, the base Exception supplies its default message text.
      this.lastErrorCode = lastErrorCode;
      // The flag separates "no code given" from a real code of 0, which an int field alone could
      // not show.
      this.lastErrorCodeValid = true;
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileIoFailureException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbFileIoFailureException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileIoFailureException" /> class with a specified error message and error code.</summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="lastErrorCode">The error code associated with the last error on the thread when this exception was thrown.</param>
    public UrbFileIoFailureException(string message, int lastErrorCode)
        : base(message)
    {
      this.lastErrorCode = lastErrorCode;
      this.lastErrorCodeValid = true;
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileIoFailureException" /> class with a specified error message and inner exception.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbFileIoFailureException(string message, Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileIoFailureException" /> class with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="lastErrorCode">The error code associated with the last error on the thread when this exception was thrown.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbFileIoFailureException(string message, int lastErrorCode, Exception inner)
        : base(message, inner)
    {
      this.lastErrorCode = lastErrorCode;
      this.lastErrorCodeValid = true;
    }

    /// <summary>Gets the last error code associated with the last error on the thread when this exception was thrown.</summary>
    /// <value>The last error code.</value>
    public int? LastErrorCode
    {
      get
      {
        // Constructors that take no error code leave the flag false, so those instances report
        // null here.
        if (this.lastErrorCodeValid)
        {
          return this.lastErrorCode;
        }

        return null;
      }
    }

    /// <summary>A flag to indicate as to whether the error code is valid or not.</summary>
    private readonly bool lastErrorCodeValid;

    /// <summary>The error code associated with the last error on the thread when this exception was thrown.</summary>
    private readonly int lastErrorCode;
  }

  /// <summary>Exception associated with an UnbufferedRandomWrite object that is thrown because the file cannot be created.</summary>
  public class UrbFileCreationFailureException : UrbException
  {
    /// <summary>Initializes a new instance of the <see cref="UrbFileCreationFailureException" /> class.</summary>
    public UrbFileCreationFailureException()
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileCreationFailureException" /> class.</summary>
    /// <param name="lastErrorCode">The error code associated with the last error on the thread when this exception was thrown.</param>
    public UrbFileCreationFailureException(int lastErrorCode)
    {
      // The flag lets LastErrorCode tell a supplied code of 0 apart from no code at all.
      this.lastErrorCode = lastErrorCode;
      this.lastErrorCodeValid = true;
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileCreationFailureException" /> class with a specified error message.</summary>
    /// <param name="message">The message that describes the error.</param>
    public UrbFileCreationFailureException(string message)
        : base(message)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileCreationFailureException" /> class with a specified error message and a specified error code.</summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="lastErrorCode">The error code associated with the last error on the thread when this exception was thrown.</param>
    public UrbFileCreationFailureException(string message, int lastErrorCode)
        : base(message)
    {
      this.lastErrorCode = lastErrorCode;
      this.lastErrorCodeValid = true;
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileCreationFailureException" /> class with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbFileCreationFailureException(string message, Exception inner)
        : base(message, inner)
    {
    }

    /// <summary>Initializes a new instance of the <see cref="UrbFileCreationFailureException" /> class with a <see langword="protected" /> constructor and <see langword="public" /> properties.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="lastErrorCode">The error code associated with the last error on the thread when this exception was thrown.</param>
    /// <param name="inner">The exception that is the cause of the current exception, or a null reference (<see langword="Nothing" /> in Visual Basic) if no inner exception is specified.</param>
    public UrbFileCreationFailureException(string message, int lastErrorCode, Exception inner)
        : base(message, inner)
    {
      this.lastErrorCode = lastErrorCode;
      this.lastErrorCodeValid = true;
    }

    /// <summary>Gets the last error code associated with the last error on the thread when this exception was thrown.</summary>
    /// <value>The last error code.</value>
    public int? LastErrorCode
    {
      get
      {
        // Returns null rather than 0 when no code was supplied to the constructor.
        if (this.lastErrorCodeValid)
        {
          return this.lastErrorCode;
        }

        return null;
      }
    }

    /// <summary>A flag to indicate as to whether the error code is valid or not.</summary>
    private readonly bool lastErrorCodeValid;

    /// <summary>The error code associated with the last error on the thread when this exception was thrown.</summary>
    private readonly int lastErrorCode;
  }
}
