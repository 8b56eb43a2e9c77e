/*
 * Immutable pair of a ScopeID and a channel number, compared by value.
 */
using calnera.objectstore;

namespace calnera.ObjectLabelImageConversion;

public readonly record struct ChannelIdentifier(ScopeID ScopeId, int Channel);
