using System;
using System.Text.RegularExpressions;
using ContainerApps.Docker.Checkers;

namespace ContainerApps.Docker.Utils
{
    /// <summary>
    /// A static class to provide built-in utility methods.
    /// </summary>
    internal static class DockerUtils
    {
        /// <summary>
        /// A rule regular expression to check if the url only refers to local context.
        /// </summary>
        private static string hostUrlRegexRule = @"(https?:\/\/)?(localhost|127.0.0.1)(:[0-9]*)";

        /// <summary>
        /// Map url that refers to local host machine to docker reference in container syntax.
        /// For example:
        ///        http://localhost:223 will convert to host.docker.internal:223
        /// </summary>
        /// <param name="url">Url foramt (IP:PORT).</param>
        /// <returns>Mapped url.</returns>
        public static string MapUrl(string url)
        {
            // Url parameter should be in format (IP:PORT)
            var regex = new Regex(hostUrlRegexRule);
            var match = regex.Match(url);

            // If regex error occured then thrown FormatException
            if (!match.Success)
            {
                // No match means the url has no local host followed by a colon, so it cannot be
                // mapped to the container host name.
                throw new FormatException("Format of url " + url + " is not supported.");
            }

            // Validate port
            var port = match.Groups[3].Value.Trim(':');

            // If port value does not in range 0 - 65535 then it's an invalid port value, so, throw FormatException.
            if (int.Parse(port) < 0 || int.Parse(port) > 65535)
            {
                // The port group allows zero digits, so "localhost:" leaves an empty string and
                // int.Parse throws FormatException before this range check; very long digit runs
                // overflow and throw OverflowException.
                throw new FormatException("Format of url " + url + " is not supported.");
            }

            // The docker container reference host local environment at host.docker.internal.
            return "host.docker.internal" + ":" + port;
        }

        /// <summary>
        /// Joins the image name and tag into a fully qualified image name.
        /// </summary>
        internal static string GetFullImageName(string imageName, string imageTag)
        {
            // No validation is done, so a null or empty tag still yields a trailing colon, e.g.
            // "app" and "1.2" become "app:1.2".
            return $"{imageName}:{imageTag}";
        }
    }
}
