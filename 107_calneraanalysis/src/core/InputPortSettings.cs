/*
 * Plain snapshot of an input port's channel and object tag connections.
 */
namespace calnera.analysis.core;

public class InputPortSettings
{
    public InputId[]? Channels;
    public InputId[]? ObjectTags;
}
