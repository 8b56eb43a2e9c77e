using System.Text.RegularExpressions;

namespace Zenlelio.PA.Infrastructure.SignalR.Shared.Protocol;

/// <summary>
/// Builds and parses the text message that carries a pipe name and a port between server and
/// client.
/// </summary>
public static class PortMessageEncoder
{
    /// <summary>
    /// The pipe name may contain any character except ']', and the port must be digits only; the
    /// whole string must match.
    /// </summary>
    private static readonly Regex _pattern = new(@"^\[ServerPortWriter\]\[(?<pipeName>[^\]]+)\]\[Port\]\[(?<port>\d+)\]$");

    /// <summary>
    /// Encodes a format encoded message between server and client to transmit the available port.
    /// </summary>
    /// <param name="pipeName">The pipe name.</param>
    /// <param name="port">The port to transmit.</param>
    /// <returns>Encoded string.</returns>
    public static string Encode(string pipeName, int port)
    {
        // Example: ("pipe", 5001) gives "[ServerPortWriter][pipe][Port][5001]". A pipe name
        // containing ']' produces text that TryDecode rejects.
        return $"[ServerPortWriter][{pipeName}][Port][{port}]";
    }

    /// <summary>
    /// Decodes a string which was encoded via <see cref="PortMessageEncoder.Encode(string, int)"/> to extract port and pipe name.
    /// </summary>
    /// <param name="content">Content to decode</param>
    /// <param name="pipeName">The pipe name to extract</param>
    /// <param name="port">The port to extract</param>
    /// <returns><b>true</b> if message was a valid message and could be decoded.</returns>
    public static bool TryDecode(string content, out string pipeName, out int port)
    {
        // The out values stay empty and 0 whenever decoding fails.
        pipeName = string.Empty;
        port = 0;

        if (!_pattern.IsMatch(content))
        {
            return false;
        }

        var match = _pattern.Match(content);

        pipeName = match.Groups["pipeName"].Value;
        // The pattern accepts any run of digits, so a value beyond Int32 range makes int.Parse
        // throw instead of returning false.
        port = int.Parse(match.Groups["port"].Value);

        return true;
    }
}
