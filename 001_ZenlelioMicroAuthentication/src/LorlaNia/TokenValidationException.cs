namespace Zenlelio.Micro.Authentication.LorlaNia;

/// <summary>
/// TokenValidationException.
/// Implements the <see cref="System.Exception" />
/// </summary>
/// <seealso cref="System.Exception" />
class TokenValidationException(string message, Exception innerException) : Exception(message, innerException)
{
}
