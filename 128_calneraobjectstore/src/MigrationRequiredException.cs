/*
 * Exception carrying only a message, passed unchanged to the base Exception.
 */
using System;

namespace calnera.objectstore
{
    public class MigrationRequiredException : Exception
    {
        public MigrationRequiredException(string message) 
            : base(message)
        {
        }
    }
}
