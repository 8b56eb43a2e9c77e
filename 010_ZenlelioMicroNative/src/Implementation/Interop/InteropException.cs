using System.Runtime.Serialization;

#pragma warning disable S112 // General exceptions should never be thrown

namespace Zenlelio.Micro.Native.Implementation.Interop;

/// <summary>
/// Exception for errors from the native API.
/// </summary>
[Serializable]
internal class InteropException : Exception
{
    private readonly int nativeErrorCode;

    private readonly string nativeErrorText;

    /// <summary>
    /// Optional additional DWORD integer value as returned by the native code, e.g. a native system function subordinated call (<see cref="NativeErrorCode"/> 508).
    /// </summary>
    private uint? additionalDwordParameter;

    /// <summary>
    /// Initializes a new instance of the <see cref="InteropException"/> class.
    /// </summary>
    /// <param name="nativeErrorCode">The native error code.</param>
    /// <param name="nativeErrorString">The native string associated with the result.</param>
    public InteropException(int nativeErrorCode, string nativeErrorString)
        : this(nativeErrorCode, nativeErrorString, $"Errorcode from native function: {nativeErrorCode} - {nativeErrorString}", null)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InteropException"/> class.
    /// </summary>
    /// <param name="nativeErrorCode">The native error code.</param>
    /// <param name="nativeErrorString">The native string associated with the result.</param>
    /// <param name="message">A <see cref="string" /> message exception.</param>
    /// <param name="innerException">The inner exception.</param>
    public InteropException(int nativeErrorCode, string nativeErrorString, string message, Exception innerException)
        : base(message, innerException)
    {
        this.nativeErrorCode = nativeErrorCode;
        this.nativeErrorText = nativeErrorString;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InteropException"/> class with serialized data.
    /// </summary>
    /// <param name="info">The <see cref="SerializationInfo"/> that stores the data to deserialize.</param>
    /// <param name="context">A <see cref="StreamingContext"/> to describe the source or destination of the serialized stream.</param>
    /// <exception cref="ArgumentNullException">
    /// The <paramref name="info"/> parameter is null.
    /// </exception>
    /// <exception cref="SerializationException">
    /// The class name cannot be null or zero.
    /// </exception>
    /// <exception cref="InvalidCastException">
    /// The class name cannot cannot be cast to an appropriate native type.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The native code is not supported.
    /// </exception>
    /// <exception cref="NotSupportedException">
    /// The native code is not supported.
    /// </exception>
    protected InteropException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        this.nativeErrorCode = info.GetInt32("nativeErrorCode");
        // A missing text deserializes as an empty string, never null.
        this.nativeErrorText = info.GetString("nativeErrorText") ?? string.Empty;
    }

    /// <summary>
    /// Gets the error code.
    /// </summary>
    /// <value>
    /// The native error code.
    /// </value>
    public int NativeErrorCode
    {
        get { return this.nativeErrorCode; }
    }

    /// <summary>
    /// Gets the native error string.
    /// </summary>
    /// <value>
    /// The <see cref="string" /> of the native error.
    /// </value>
    public string NativeErrorText
    {
        get { return this.nativeErrorText; }
    }

    /// <summary>
    /// Gets optional additional DWORD integer value as returned by the native code, e.g. a native system function
    /// subordinated call (<see cref="NativeErrorCode" /> 508).
    /// </summary>
    public uint? AdditionalDwordParameter
    {
        get { return this.additionalDwordParameter; }
        // Init-only, so it can be set only in an object initializer when the exception is created.
        init { this.additionalDwordParameter = value; }
    }

    /// <summary>
    /// Serializes data to <see cref="SerializationInfo"/> object.
    /// </summary>
    /// <param name="info">Deserialized info.</param>
    /// <param name="context">Context.</param>
    /// <exception cref="ArgumentNullException">
    /// The <paramref name="info"/> parameter is null.
    /// </exception>
    [Obsolete("This method is obsolete and will be removed in future versions. Use the constructor with SerializationInfo and StreamingContext parameters instead.")]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // These key names must match the ones read in the serialization constructor.
        // AdditionalDwordParameter is not written, so it is null after a round trip.
        info.AddValue("nativeErrorCode", this.nativeErrorCode);
        info.AddValue("nativeErrorText", this.nativeErrorText);
    }
}
