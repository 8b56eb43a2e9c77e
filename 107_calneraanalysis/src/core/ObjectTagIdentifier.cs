/*
 * Identifies an object tag made by an operation, adding object types, source tag and colour
 * settings to the base identifier. Equals, == and != compare it by value over the identifying
 * fields, with object types compared regardless of order. The hash code uses only Id, ParentId and
 * OriginalId, which every equal pair shares. Static helpers compare lists of tags or tag names.
 */
using calnera.objectstore;

namespace calnera.analysis.core;

public class ObjectTagIdentifier : InputIdentifier, IEquatable<ObjectTagIdentifier>
{
    internal ObjectTagIdentifier(
        string id,
        string shortName,
        string name,
        string operationName,
        int[] objectTypes,
        string? sourceObjectTag,
        ColorMode colorMode,
        System.Drawing.Color customColor,
        string? originalId,
        string? parentId,
        bool replaceParent
    )
        : base(id, shortName, name, operationName, originalId, parentId, replaceParent)
    {
        ObjectTypes = objectTypes;
        SourceObjectTag = sourceObjectTag;
        ColorMode = colorMode;
        CustomColor = customColor;
    }

    /// <summary>
    /// The tag serves as id, short name, name, operation name and original id, with no parent;
    /// ObjectTypes is not assigned and stays null.
    /// </summary>
    public ObjectTagIdentifier(
       string tag 
    )
       : base(tag, tag, tag, tag, tag, null, false)
    {
        SourceObjectTag = tag;
        ColorMode = analysis.core.ColorMode.ORIGINAL;
        CustomColor = System.Drawing.Color.White;
    }

    public ObjectTagIdentifier(
       string tag,
       ColorMode colorMode,
       System.Drawing.Color customColor
   )
       : base(tag, tag, tag, tag, tag, null, false)
    {
        SourceObjectTag = tag;
        ColorMode = colorMode;
        CustomColor = customColor;
    }

    public int[] ObjectTypes { get; }
    public string? SourceObjectTag { get; internal set; }
    public ColorMode ColorMode { get; internal set; }
    public System.Drawing.Color CustomColor { get; internal set; }
    internal long StyleRuleId { get; set; }

    /// <summary>
    /// Order-sensitive element comparison through Equals; two null lists are equal, a single null
    /// list is not.
    /// </summary>
    public static bool AreEqual(IEnumerable<ObjectTagIdentifier>? first, IEnumerable<ObjectTagIdentifier>? second)
    {
        if (first == null && second == null)
            return true;
        if (first == null || second == null)
            return false;

        return first.SequenceEqual(second);
    }

    /// <summary>
    /// Sorts by Id alone before comparing, so tags with distinct Ids match in any order.
    /// </summary>
    public static bool AreEqualIgnoreOrder(IEnumerable<ObjectTagIdentifier>? first, IEnumerable<ObjectTagIdentifier>? second)
    {
        if (first == null && second == null)
            return true;
        if (first == null || second == null)
            return false;
        return first.OrderBy(x => x?.Id ?? string.Empty).SequenceEqual(second.OrderBy(x => x?.Id ?? string.Empty));
    }

    /// <summary>
    /// Same order-free comparison for plain tag names, with null names sorted as empty.
    /// </summary>
    public static bool AreEqualIgnoreOrder(IEnumerable<string>? first, IEnumerable<string>? second)
    {
        if (first == null && second == null)
            return true;
        if (first == null || second == null)
            return false;
        return first.OrderBy(x => x ?? string.Empty).SequenceEqual(second.OrderBy(x => x ?? string.Empty));
    }

    internal static ObjectTagIdentifier New(string id, 
                                            string shortName, string operationName, int[] objectTypes, string? sourceObjectTag,
                                            ColorMode colorMode, System.Drawing.Color customColor, string? originalId, string? parentId, bool replaceParent)
    {
        var name = shortName;
        return new ObjectTagIdentifier(
            id, 
            shortName, name, operationName, objectTypes, sourceObjectTag,
            colorMode, customColor, originalId, parentId, replaceParent
        );
    }

    public override string ToString()
    {
        return Name;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ObjectTagIdentifier);
    }

    public bool Equals(ObjectTagIdentifier? other)
    {
        if (other is null)
        {
            return false;
        }
        // Defers to the == operator, which holds the field-by-field comparison.
        return this == other;
    }

    /// <summary>
    /// XOR of the hashes of whichever of these fields are set; equal tags have the same three
    /// fields and so the same hash.
    /// </summary>
    public override int GetHashCode()
    {
        var code = Id.GetHashCode();
        if (ParentId != null)
            code ^= ParentId.GetHashCode();
        if (OriginalId != null)
            code ^= OriginalId.GetHashCode();
        return code;
    }

    public static bool operator ==(ObjectTagIdentifier? left, ObjectTagIdentifier? right)
    {
        if (left is null && right is null)
        {
            return true;
        }
        if (left is null || right is null)
        {
            return false;
        }
        // Object types are compared as sorted sequences: [3, 1] equals [1, 3], and two null lists
        // are equal.
        if (!AreEqual(left.ObjectTypes, right.ObjectTypes))
            return false;
        // ShortName and StyleRuleId take no part in equality.
        return left.Id == right.Id &&
               left.Name == right.Name &&
               left.OperationName == right.OperationName &&
               left.OriginalId == right.OriginalId &&
               left.ParentId == right.ParentId &&
               left.ReplacesParent == right.ReplacesParent &&
               left.SourceObjectTag == right.SourceObjectTag &&
               left.ColorMode == right.ColorMode &&
               left.CustomColor == right.CustomColor;
    }

    private static bool AreEqual(int[]? left, int[]? right)
    {
        if (left == null && right == null)
            return true;
        if (left == null || right == null)
            return false;
        return left.OrderBy(x => x).SequenceEqual(right.OrderBy(x => x));
    }

    public static bool operator !=(ObjectTagIdentifier? left, ObjectTagIdentifier? right)
    {
        return !(left == right);
    }
}
