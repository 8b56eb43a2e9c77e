/*
 * Plain data holders for an object's name, color and tag names, with TrackInfo adding center type,
 * center channel and an ancestor id that defaults to 0.
 */
using calnera.objectstore;

namespace calnera.objecttrackeditor.commands;

public class ObjectInfo
{
    public string Name;
    public int Color;
    public string[] Tags;
}

public class TrackInfo : ObjectInfo
{
    public TrackCenterType CenterType;
    public int CenterChannel;
    public long Ancestor = 0;

    public TrackInfo(TrackCenterType centerType, int centerChannel)
    {
        CenterType = centerType;
        CenterChannel = centerChannel;
    }
}
