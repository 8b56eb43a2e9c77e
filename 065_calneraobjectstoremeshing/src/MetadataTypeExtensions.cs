/*
 * Converts between MetadataType values and their fixed string names, in both directions. Both
 * switches draw on one shared set of name constants, so a value converted one way and back comes
 * out unchanged, and anything unknown throws ArgumentException.
 */
using System;

namespace calnera.objectstore.meshing
{
    internal static class MetadataTypeExtensions
    {
        /// <summary>
        /// These constants feed both switches, so renaming one changes both the names
        /// ToMetadataType accepts and the names StringValue writes.
        /// </summary>
        const string TypeNameString = "String";
        const string TypeNameInt = "Int";
        const string TypeNameLong = "Long";
        const string TypeNameFloat = "Float";
        const string TypeNameBool = "Bool";
        const string TypeNameNull = "Null";


        internal static MetadataType ToMetadataType(this string type)
        {
            // Matching is exact and case-sensitive, so "int" or a null string reaches the throw
            // below.
            switch (type)
            {
                case TypeNameString:
                    return MetadataType.String;
                case TypeNameInt:
                    return MetadataType.Int;
                case TypeNameLong:
                    return MetadataType.Long;
                case TypeNameFloat:
                    return MetadataType.Float;
                case TypeNameBool:
                    return MetadataType.Bool;
                case TypeNameNull:
                    return MetadataType.Null;
            }

            throw new ArgumentException($"Invalid metadata type '{type}'");
        }

        internal static string StringValue(this MetadataType type)
        {
            switch (type)
            {
                case MetadataType.String:
                    return TypeNameString;
                case MetadataType.Int:
                    return TypeNameInt;
                case MetadataType.Long:
                    return TypeNameLong;
                case MetadataType.Float:
                    return TypeNameFloat;
                case MetadataType.Bool:
                    return TypeNameBool;
                case MetadataType.Null:
                    return TypeNameNull;
            }

            // Reached by any value not handled above, such as an integer cast to MetadataType.
            throw new ArgumentException($"Invalid metadata type '{type}'");
        }
    }
}
