/*
 * Pairs a channel index with its name in a small value type settable only at creation.
 */
using System;

namespace calnera.analysis.classifier
{
    public struct MLChannelInfo
    {
        public MLChannelInfo(int index, string name)
        {
            Index = index;
            Name = name;
        }

        public int Index { get;init; }

        public string Name { get; init; }
    }
}
