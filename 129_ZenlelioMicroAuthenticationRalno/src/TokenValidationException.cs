/*
 * Exception type that carries a message together with its underlying cause.
 */
using System;

namespace Zenlelio.Micro.Authentication.RalnoNia
{
    internal class TokenValidationException : Exception
    {
        public TokenValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
