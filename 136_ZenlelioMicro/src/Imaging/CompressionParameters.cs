namespace Zenlelio.Micro.Imaging;

using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;

using Resources;

/// <summary>
/// Holds the compression method and the desired image tile-quality.<br/>
/// This class is immutable, use <see cref="System.Text.Json.JsonSerializer"/> to read/write the data held
/// either using the property setters, the deconstructor, or <see cref="FromString"/>.
/// </summary>
/// <param name="Lossless">Defines whether to compress without losing image data, or with data loss.</param>
/// <param name="Quality">If lossy compression is used, this will be the target quality.</param>
public record CompressionParameters(bool? Lossless, int Quality)
{
    /// <summary>
    /// Gets the default compression quality.
    /// </summary>
    public const int DefaultQuality = 0;

    // Fields in a key-value string are to be separated by this character
    private const char FieldSeparator = ',';

    // Sets a key-value apart in a string
    private const char KeyValueSeparator = ':';

    /// <inheritdoc cref="CompressionParameters(bool?,int)"/>
    public bool? Lossless { get; init; } = Lossless;

    /// <inheritdoc cref="CompressionParameters(bool?,int)"/>
    public int Quality { get; init; } = Quality;

    /// <inheritdoc/>
    public override string ToString()
    {
        return FormatString("Lossless", "Quality",
            "True", "False", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns a compression profile containing localized parameter identifiers.<br/>
    /// <br/>
    /// The key-value pairs contained in the returned value are separated by ", " (<see cref="FieldSeparator"/>),
    /// whereas the keys and values are separated by ": " (<see cref="KeyValueSeparator"/>).
    /// </summary>
    /// <returns>A localized compression profile string.</returns>
    public string ToLocalizedString()
    {
        return FormatString(ResourceStrings.CompressionParameters_Lossless, ResourceStrings.CompressionParameters_Quality,
            ResourceStrings.CompressionParameters_True, ResourceStrings.CompressionParameters_False, System.Globalization.CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// Takes an input string, which must be splittable into 2 parts.<br/>
    /// <br/>
    /// The splittings will occur at individual occurences of the characters
    /// <c>','</c> (<see cref="FieldSeparator"/>) and <c>':'</c> (<see cref="KeyValueSeparator"/>),
    /// which may be containing additional leading and trailing whitespaces (which will be ignored).
    /// All parameters inside have an equal significance, so their order does not bear an importance.
    /// <br/>The input string consists of key-value-pairs either representing Lossless with its value space [0,1], or Quality [0-100].
    /// If one could not be set, then the respective value of the returned object will be <see langword="null"/> or <c>0</c>
    /// for Lossless and Quality respectively.
    /// <br/>The returned value will exhibit default values according to this table:
    /// <list type="table">
    /// <listheader>
    /// <term>Name</term>
    /// <term>Type</term>
    /// <term>Default</term>
    /// </listheader>
    /// <item>
    /// <term>Lossless</term>
    /// <term><see cref="bool"/>?</term>
    /// <term><see langword="null"/></term>
    /// </item>
    /// <item>
    /// <term>Quality</term>
    /// <term><see cref="int"/></term>
    /// <term><c>0</c></term>
    /// </item>
    /// </list>
    /// <br/> Key strings are case-sensitive.
    /// </summary>
    /// <param name="input">The string to is to be split to key-value pairs.</param>
    /// <returns>
    /// A new compression dataset. Use <see cref="JsonSerializer"/> to read/write the data it holds.
    /// </returns>
    /// <exception cref="ArgumentNullException"><paramref name="input"/> is <see langword="null"/>.</exception>
    /// <exception cref="FormatException">Input string is formatted wrong.</exception>
    public static CompressionParameters FromString(string input)
    {
        if (input == null)
        {
            throw new ArgumentNullException(nameof(input));
        }

        string[] keyvaluePairs = input.Split(FieldSeparator);
        bool? lossless = default;
        int quality = default;

        foreach (string pair in keyvaluePairs)
        {
            // Empty fields come from trailing or doubled commas, e.g. "Quality:50," and are
            // skipped rather than rejected.
            if (string.IsNullOrWhiteSpace(pair))
            {
                continue;
            }

            string[] split = pair.Split(KeyValueSeparator);

            // Both a missing colon and a second colon fail here, e.g. "Quality" gives 0 separators
            // and "a:b:c" gives 2.
            if (split.Length != 2)
            {
                throw new FormatException(
                    $"input is formatted wrong: keys and values must be separated with a single {KeyValueSeparator} " +
                    $"(found: {split.Length - 1} in key-value-pair {pair} of input string {input}).");
            }

            string key = split[0].Trim();

            // Unknown keys fall through both checks and are ignored, so "Quality:80, Foo:1" is
            // accepted.
            if (key.Equals(nameof(Lossless), StringComparison.Ordinal))
            {
                // bool.Parse accepts "True"/"False" in any case with surrounding whitespace; "1"
                // or "0" throw FormatException.
                lossless = bool.Parse(split[1]);
                continue;
            }

            if (key.Equals(nameof(Quality), StringComparison.Ordinal))
            {
                // Invariant culture matches ToString, so "Lossless: False, Quality: 80"
                // round-trips to (false, 80).
                quality = int.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        return new CompressionParameters(lossless, quality);
    }

    /// <summary>
    /// Creates an instance from either an english compression method string and a quality, or deduces the quality from the
    /// method information.
    /// </summary>
    /// <param name="compressionMethod">
    /// (Legacy) The compression method to be interpreted.
    /// This value must be a member of <see cref="CompressionMethod"/>.
    /// </param>
    /// <param name="qualityString">The quality string. This is typically a number, unless <paramref name="compressionMethod"/>
    /// is <see cref="CompressionMethod.Uncompressed"/> or <see cref="CompressionMethod.Zstd0"/> or <see cref="CompressionMethod.Zstd1"/>.
    /// In this case, it may be <see langword="null"/> or empty and will be ignored.
    /// </param>
    /// <returns>A new instance.</returns>
    public static CompressionParameters FromLegacyStrings(string compressionMethod, string qualityString)
    {
        if (string.IsNullOrEmpty(compressionMethod))
        {
            throw new ArgumentNullException(nameof(compressionMethod));
        }

        // Only methods that carry no quality may omit the quality string; every other method,
        // including unknown ones, requires it.
        if (string.IsNullOrEmpty(qualityString) && compressionMethod != CompressionMethod.Uncompressed
            && compressionMethod != CompressionMethod.Zstd0 && compressionMethod != CompressionMethod.Zstd1)
        {
            throw new ArgumentNullException(nameof(qualityString));
        }

        switch (compressionMethod)
        {
            case CompressionMethod.Uncompressed:
                return new CompressionParameters(default, default);

            case CompressionMethod.Zstd0:
            case CompressionMethod.Zstd1:
                // Zstd is lossless, so quality is fixed at 100 and any quality string is ignored.
                return new CompressionParameters(true, 100);

            case CompressionMethod.Jpg:
                return new CompressionParameters(false, ParseQualityString(qualityString));

            case CompressionMethod.JpegXr:
            // Accepts both the constant "JpgXr" and the spelling "JpegXr".
            case "JpegXr":
                int quality = ParseQualityString(qualityString);
                // Quality 100 or above is treated as lossless, e.g. 100 gives (true, 100) and 99
                // gives (false, 99).
                return new CompressionParameters(quality > 99, quality);

            // Unknown methods leave Lossless null and keep only the parsed quality.
            default:
                return new CompressionParameters(default, ParseQualityString(qualityString));
        }
    }

    private static int ParseQualityString(string quality)
    {
        try
        {
            // Non-numeric or out-of-range text yields 0 instead of throwing.
            return int.Parse(quality, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return 0;
        }
    }

    private string FormatString(string losslessString, string qualityString, string trueString, string falseString,
        IFormatProvider cultureInfo)
    {
        // Lossless output carries no quality, e.g. (true, 100) becomes "Lossless: True" only.
        if (Lossless.GetValueOrDefault() == true)
        {
            return $"{losslessString}{KeyValueSeparator}" + $" {trueString}";
        }

        var sb = new StringBuilder();

        // Zero quality is omitted, so (null, 0) formats to an empty string and parses back to the
        // same value.
        if (Quality != 0)
        {
            sb.Append($"{qualityString}{KeyValueSeparator}" + $" {Quality.ToString(cultureInfo)}");
        }

        if (!Lossless.HasValue)
        {
            return sb.ToString();
        }

        string losslessPortion = $"{losslessString}{KeyValueSeparator}" + $" {falseString}";
        // With quality 0 this leaves a trailing separator, e.g. "Lossless: False, ", which
        // FromString still accepts.
        return $"{losslessPortion}{FieldSeparator}" + $" {sb}";
    }
}
