/*
 * Assigns a command parameter by name, defaulting the name to the caller's argument text with an @
 * prefix, e.g. SetValue(id) targets @id; null becomes DBNull.
 */
using System;
using System.Data.Common;
using System.Runtime.CompilerServices;

namespace calnera.objectstore.sqlite.aggregation
{
    internal static class DbParameterCollectionExtension
    {
        public static void SetValue(this DbParameterCollection parameters, object value, [CallerArgumentExpression(nameof(value))] string valueName = "")
        {
            valueName = valueName.StartsWith('@') ? valueName : "@" + valueName;
            parameters[valueName].Value = value ?? DBNull.Value;
        }
    }
}
