/*
 * Describes a persistent feature parameter as a record with an identifier, a name and member
 * values, which can be read from JSON. CreateIdentifier derives a repeatable identifier from the
 * values by hashing one culture-invariant text line per value.
 */
using calnera.ImageAbstraction;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Data.SqlTypes;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

using Units;

namespace calnera.objectstore.features;

public record PersistentFeatureParameter : CustomFeatureParameter
{
    public string Identifier { get; set; }

    public string Name { get; set; }

    public PersistentFeatureParameterValue[] Values { get; set; }

    public override CustomFeatureParameter ApplyMapping(CustomFeatureMapping mapping)
    {
        // The mapping is ignored and the same instance is returned.
        return this;
    }

    public static PersistentFeatureParameter FromJSON( string json )
    {
        try
        {
            return JsonConvert.DeserializeObject<PersistentFeatureParameter>( json );
        }
        catch ( Exception )
        {
            // Any parsing failure yields null instead of an exception, so callers must check the
            // result.
            return null;
        }
    }

    public static string CreateIdentifier(
        IEnumerable<PersistentFeatureParameterValue> values
    )
    {
        ArgumentNullException.ThrowIfNull( values, nameof( values ) );

        using var hash = IncrementalHash.CreateHash( HashAlgorithmName.SHA256 );

        foreach ( var value in values )
        {
            string txt = string.Format(
                CultureInfo.InvariantCulture,
                "Id: {0}, Member: {1} Unit: {2}, DataType: {3}",
                value.FeatureDescriptorId,
                value.FeatureMemberName,
                value.Unit,
                value.DataType
            );

            byte[] data = Encoding.UTF8.GetBytes( txt );

            // Lines are appended in sequence order with no separator between them, so reordering
            // the values changes the identifier.
            hash.AppendData( data );
        }

        // The 32-byte SHA-256 digest becomes uppercase hex pairs joined by hyphens.
        return BitConverter.ToString( hash.GetHashAndReset() );
    }
}
