// Stand-in helper: reads the parts of a multipart/form-data body (name, file name, content) for the
// upload endpoints of the stand-in servers.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Remote.Servers.StandIn
{
    public sealed class FormPart
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public byte[] Content { get; set; }
        public string Text => Encoding.UTF8.GetString(Content);
    }

    public static class MultipartForm
    {
        public static List<FormPart> Parse(StandInCall call)
        {
            var parts = new List<FormPart>();
            var type = call.Headers["Content-Type"] ?? "";
            var m = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
            if (!m.Success) return parts;
            // Latin-1 keeps one char per byte, so offsets in the text are offsets in the bytes.
            var latin1 = Encoding.GetEncoding(28591);
            var text = latin1.GetString(call.RawBody);
            var delimiter = "--" + m.Groups[1].Value;
            foreach (var section in text.Split(new[] { delimiter }, StringSplitOptions.None))
            {
                int headerEnd = section.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                var headers = section.Substring(0, headerEnd);
                var body = section.Substring(headerEnd + 4);
                if (body.EndsWith("\r\n")) body = body.Substring(0, body.Length - 2);
                var name = Regex.Match(headers, "name=\"?\\\\?\"?([^\";\\\\\r\n]+)");
                var file = Regex.Match(headers, "filename=\"?([^\";\r\n]+)");
                parts.Add(new FormPart
                {
                    Name = name.Success ? name.Groups[1].Value : null,
                    FileName = file.Success ? file.Groups[1].Value : null,
                    Content = latin1.GetBytes(body),
                });
            }
            return parts;
        }
    }
}
