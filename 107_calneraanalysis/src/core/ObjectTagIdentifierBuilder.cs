/*
 * Builds the object tag identifiers an operation emits on one output port. Each Add call records
 * an output tag description, reusing the one stored on the port under the same id so that name,
 * active state and colours survive a rebuild, and returns an identifier only when that tag is
 * active. ToArray writes all recorded descriptions back to the port and returns the active
 * identifiers.
 */
using System.Diagnostics;
using System.Drawing;
using calnera.objectstore;

namespace calnera.analysis.core;

public class ObjectTagIdentifierBuilder
{
    private readonly string m_baseId;
    private readonly string m_operationName;
    private readonly List<ObjectTagIdentifier> m_objectTags = new List<ObjectTagIdentifier>();
    private readonly List<ObjectTagOutputIdentifier> m_objectOutputTags = new List<ObjectTagOutputIdentifier>();

    private bool m_useStoredInformation;
    private OutputPort? m_port;
    private Dictionary<string, ObjectTagOutputIdentifier>? m_oldOutputTags;

    public ObjectTagIdentifierBuilder(OutputPort? port, bool useStoredInformation = true)
    {
        m_useStoredInformation = useStoredInformation;
        m_port = port;
        
        if (port != null)
        {
            // Ids are the owner identifier, the port index, then a suffix: owner "Op1" with port
            // index 0 gives ids starting "Op1.0.".
            m_baseId = port.Owner.Identifier + "." + port.Index.ToString();
            m_operationName = port.Owner.Name;

            if (m_useStoredInformation)
            {
                if (port.ObjectTags != null)
                    m_oldOutputTags = port.ObjectTags.ToDictionary(tag => tag.Id, tag => tag);
            }
        }
        else
        {
            // Without a port the base is empty, so generated ids start with a dot, such as ".0".
            m_baseId = string.Empty;
            m_operationName = null!;
        }

        // An empty map makes every Add call create a fresh output tag.
        if (m_oldOutputTags == null)
            m_oldOutputTags = new Dictionary<string, ObjectTagOutputIdentifier>();
    }

    private ObjectTagIdentifier? AddCore(string id, string name, int[] objectTypes,
                                        ColorMode[] supportedColorModes,
                                        ColorMode colorMode, Color customColor,
                                        bool isOptional, bool isActive,
                                        string? originalId,
                                        string? sourceTag = null, string? parentId = null, string? parentOperationName = null, bool replacesParent = false)
    {
        Debug.Assert(m_oldOutputTags != null);

        // A stored tag keeps its name, active flag and colours; only the structural fields below
        // are refreshed from this call.
        if (!m_oldOutputTags.TryGetValue(id, out var outputTag))
        {
            outputTag = new ObjectTagOutputIdentifier(id, parentId, name, isActive, colorMode, customColor, supportedColorModes
                                                        , parentOperationName, name, isOptional);
        }
        else
        {
            outputTag.ParentId = parentId;
            outputTag.ParentOperationName = parentOperationName;

            outputTag.OriginalName = name;
            outputTag.SupportedColorModes = supportedColorModes;

            outputTag.IsOptional = isOptional;
        }

        // Mandatory tags are forced active even if a stored entry says otherwise.
        if (!outputTag.IsOptional)
            outputTag.IsActive = true;

        // Inactive tags are still recorded, so they are written back to the port and counted by
        // NextId.
        m_objectOutputTags.Add(outputTag);

        // Only active tags become identifiers. The null return for inactive tags is why AddNew and
        // AddSource are nullable.
        if (outputTag.IsActive)
        {
            var outTag = ObjectTagIdentifier.New(id,
                                                 outputTag.Name, m_operationName, objectTypes, sourceTag,
                                                 outputTag.ColorMode, outputTag.CustomColor, originalId, parentId, replacesParent);
            m_objectTags.Add(outTag);
            return outTag;
        }

        return null;
    }

    public ObjectTagIdentifier? AddSource(
        string name,
        int[] objectTypes,
        ColorMode[] supportedColorModes, 
        ColorMode colorMode, Color customColor,
        bool isOptional, bool isActive,
        string sourceTag
    )
    {
        // The id comes from the source tag rather than the position, so it does not move when
        // other tags are added; it also serves as the original id.
        var id = m_baseId + "." + sourceTag;
        // An optional tag stored as inactive gives null, as with AddNew.
        return AddCore(id, name, objectTypes, supportedColorModes, colorMode, customColor, isOptional, isActive, id, sourceTag: sourceTag);
    }

    public ObjectTagIdentifier? AddNew(string name, int[] objectTypes,
                                      ColorMode[] supportedColorModes, 
                                      ColorMode colorMode, Color customColor,
                                      bool isOptional = false, bool isActive = true)
    {
        var id = NextId();
        return AddCore(id, name, objectTypes, supportedColorModes, colorMode, customColor, isOptional, isActive, id);
    }

    public ObjectTagIdentifier? AddNew(string name, int[] objectTypes,
                                      ObjectTagIdentifier parent,
                                      ColorMode[] supportedColorModes, 
                                      ColorMode colorMode, Color customColor,
                                      bool isOptional = false, bool isActive = true)
    {
        // The child takes the parent's original id and source tag, and records the parent's id and
        // operation as its parent.
        return AddCore(NextId(), name, objectTypes, supportedColorModes, colorMode, customColor, isOptional, isActive
                        , parent.OriginalId, parent.SourceObjectTag, parent.Id, parent.OperationName);
    }

    public ObjectTagIdentifier Replace(ObjectTagIdentifier parent,
                                      ColorMode[] supportedColorModes, 
                                      ColorMode colorMode, Color customColor)
    {
        // Always mandatory and active, so AddCore cannot return null here; the replacement keeps
        // the parent's short name and object types.
        return AddCore(NextId(), parent.ShortName, parent.ObjectTypes, supportedColorModes, colorMode, customColor,
                        false, true, parent.OriginalId, parent.SourceObjectTag, parent.Id, parent.OperationName, true)!;
    }

    public ObjectTagIdentifier[] ToArray()
    {
        if (m_useStoredInformation && m_port != null)
        {
            m_port.ObjectTags = m_objectOutputTags.ToArray();
        }

        return [.. m_objectTags];
    }

    /// <summary>
    /// Numbered by how many tags are recorded so far, inactive and source tags included: the third
    /// recorded tag gets suffix 2.
    /// </summary>
    private string NextId()
    {
        return m_baseId + "." + m_objectOutputTags.Count.ToString();
    }

    /// <summary>
    /// Rewrites stored channel or tag ids in place for the mapped ones. Lookup keys use the default
    /// component, so only mapping entries with that component match; other storage types throw.
    /// </summary>
    public static void RemapOutputInformation(OutputPort port, Dictionary<InputId, InputId> mapping)
    {
        switch (port.StorageType)
        {
            case StorageType.Voxel:
            {
                if (port.Channels != null)
                {
                    foreach (var channel in port.Channels)
                    {
                        if (mapping.TryGetValue(new InputId(channel.Id), out var newId))
                            channel.Id = newId!.Id;
                    }
                }
                break;
            }

            case StorageType.Object:
            {
                if (port.ObjectTags != null)
                {
                    foreach (var tag in port.ObjectTags)
                    {
                        if (mapping.TryGetValue(new InputId(tag.Id), out var newId))
                            tag.Id = newId!.Id;
                    }
                }
                break;
            }

            default:
                throw new NotImplementedException($"Unknown storage type: {port.StorageType}");
        }
    }
}
