/*
 * Declares a read-only list of track sections that can be enumerated and indexed, with a count.
 */
using System.Collections;
using System.Collections.Generic;

namespace calnera.objectstore;

public interface ITrackSectionList : IEnumerable<TrackSection>
{
    int Count { get; }
    TrackSection this[int index] { get; }
}
