using calnera.ImageAbstraction;
using System.Collections.Generic;
using System.Linq;

namespace calnera.eveviewer.geometry.objects
{
    /// <summary>
    /// Helper class for converting a collection of object ids based on the given limit into a collection of object ids.
    ///
    /// <para>
    /// Providing a <see langword="null"/> monitor will not abort the conversion until all objects are added.
    /// </para>
    /// </summary>
    internal static class ObjectIdCollector
    {
        /// <summary>No limitation</summary>
        public const int NO_LIMIT = -1;

        /// <summary>
        /// Converts the given collection of object ids into a limited <see cref="HashSet{long}">collection of object ids</see>
        /// but will queue out duplicates.
        /// </summary>
        /// <param name="input">Collection of object ids</param>
        /// <param name="monitor">Progress monitor interface to provide visual feedback to the user</param>
        /// <param name="limit">Object id limit, <see cref="NO_LIMIT"/> for no limit</param>
        /// <param name="hasMore">Identifies whether there are more elements than the limit allowed</param>
        /// <returns>The limited collection of object ids</returns>
        public static HashSet<long> ToLimitedSet(this IEnumerable<long> input, IProgressMonitor monitor, int limit, out bool hasMore)
        {
            // A limit of 0 still reads from the input once, through Any, so that hasMore can be
            // reported.
            if (limit == 0)
            {
                hasMore = input.Any();
                return new HashSet<long>();
            }
            // With NO_LIMIT the monitor is ignored and the whole input is read.
            if (limit == NO_LIMIT)
            {
                hasMore = false;
                return new HashSet<long>(input);
            }

            var result = new HashSet<long>();
            hasMore = false;

            using IEnumerator<long> enumerator = input.GetEnumerator();

            while (enumerator.MoveNext())
            {
                long id = enumerator.Current;
                result.Add(id);

                // The limit counts Add calls, not distinct ids, so duplicates use it up and the
                // set can end up smaller than the limit.
                if (--limit == 0)
                {
                    // One element beyond the limit is read, only to find out whether more exist.
                    hasMore = enumerator.MoveNext();
                    break;
                }

                // On cancel the partial set is returned with hasMore false.
                if (monitor != null && monitor.IsCanceled)
                    break;
            }
            return result;
        }

        /// <summary>
        /// Converts the given collection of object ids into a limited <see cref="List{long}">collection of object ids</see>
        /// and filters out all ids that are contained in the given <paramref name="ignore">collection of object ids</paramref>.
        /// </summary>
        /// <param name="input">Collection of object ids</param>
        /// <param name="ignore">Collection of object ids which are not added to the conversion</param>
        /// <param name="limit">Object id limit, <see cref="NO_LIMIT"/> for no limit</param>
        /// <param name="hasMore">Identifies whether there are more elements than the limit allowed</param>
        /// <returns>The limited collection of object ids</returns>
        public static List<long> ToLimitedList(this IEnumerable<long> input, ICollection<long> ignore, int limit, out bool hasMore)
        {
            // Unlike ToLimitedSet, this method takes no monitor and cannot be cancelled, and
            // duplicates in the input are kept.
            if (limit == 0)
            {
                hasMore = input.Any();
                return new List<long>();
            }
            if (limit == NO_LIMIT)
            {
                hasMore = false;
                return new List<long>(input.Where(id => !ignore.Contains(id)));
            }

            var result = new List<long>();
            hasMore = false;

            using IEnumerator<long> enumerator = input.GetEnumerator();

            while (enumerator.MoveNext())
            {
                long id = enumerator.Current;
                if (!ignore.Contains(id))
                {
                    result.Add(id);

                    // Only ids that are not ignored count toward the limit.
                    if (--limit == 0)
                    {
                        // hasMore only shows that the input has another element, which may itself
                        // be an ignored id.
                        hasMore = enumerator.MoveNext();
                        break;
                    }
                }
            }
            return result;
        }
    }
}
