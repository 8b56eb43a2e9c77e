using System;

namespace calnera.analysis.core
{
    public class RenameChannelsTransform
    {
        public RenameChannelsTransform(IRenameChannelsOperation operation)
            : this(operation.ChannelNamePattern, (operation as Operation)!.Name)
        {
        }

        public RenameChannelsTransform(string? pattern, string operationName)
        {
            pattern = pattern ?? string.Empty;
            pattern = pattern.Replace("$i", "{0}");
            pattern = pattern.Replace("$I", "{0:D3}");
            pattern = pattern.Replace("$n", "{1}");
            // The operation name is substituted literally. Any braces in it are doubled so that
            // string.Format keeps them as text.
            pattern = pattern.Replace("$o", operationName?.Replace("{", "{{").Replace("}", "}}"));
            this.Pattern = pattern;
        }

        public static string DefaultPattern { get; } = "$o ($n)";

        public static string OperationNamePattern { get; } = "$o";

        public string Pattern { get; }

        public string ApplyPattern(ChannelIdentifier channel, int index)
        {
            // The index is shifted to 1-based. Example: pattern "$o ($n)", operation "Blur", index
            // 0 and channel "DAPI" give "Blur (DAPI)"; with "$I", index 4 gives "005".
            return string.Format(this.Pattern, index + 1, channel.Name);
        }

        public string ApplyPattern(OutputIdentifier channel, int index)
        {
            return string.Format(this.Pattern, index + 1, channel.OriginalName);
        }
    }
}
