/*
 * Pair of section ids naming a connection from one section to another. An entry can be compared
 * with another entry or directly with a TrackConnection, and can be turned back into a connection
 * by looking both ids up in a layout.
 */
using calnera.objectstore;
using calnera.trackeditor;
using System.Diagnostics.CodeAnalysis;

namespace calnera.objecttrackeditor.commands
{
    public struct ConnectionEntry
    {
        public int first;
        public int second;

        public ConnectionEntry(Section from, Section to)
        {
            // The ids are cast to int here, and every comparison below works on these int copies.
            first = (int)from.Id;
            second = (int)to.Id;
        }

        public static bool operator ==(ConnectionEntry a, ConnectionEntry b)
        {
            return (a.first == b.first) && (a.second == b.second);
        }

        public static bool operator !=(ConnectionEntry a, ConnectionEntry b)
        {
            return (a.first != b.first) || (a.second != b.second);
        }

        /// <summary>
        /// Matches only when From equals first and To equals second, so a reversed connection with
        /// the same two sections does not match.
        /// </summary>
        public static bool operator ==(ConnectionEntry entry, TrackConnection connection)
        {
            return (connection.From.Id == entry.first) && (connection.To.Id == entry.second);
        }

        public static bool operator !=(ConnectionEntry entry, TrackConnection connection)
        {
            return (connection.From.Id != entry.first) || (connection.To.Id != entry.second);
        }

        /// <summary>
        /// Builds a fresh connection from whatever FindSection returns for each stored id.
        /// </summary>
        public TrackConnection ToConnection(TrackLayout layout)
        {
            return new TrackConnection
            {
                From = layout.FindSection(first),
                To = layout.FindSection(second),
            };
        }
    }
}
