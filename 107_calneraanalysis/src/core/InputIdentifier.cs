/*
 * Common base for input identifiers, holding the id, names, operation name and optional links to
 * an original id and a parent id.
 */
namespace calnera.analysis.core;

public abstract class InputIdentifier
{
    internal InputIdentifier(string id, string shortName, string name, string operationName,
                             string? originalId, string? parentId, bool replaceParent)
    {
        Id = id ?? throw new ArgumentException(nameof(id));

        OriginalId = originalId;
        ParentId = parentId;

        ShortName = shortName;
        Name = name;
        OperationName = operationName;

        ReplacesParent = replaceParent;
    }

    public string Id { get; }

    public string? OriginalId { get; }
    public string? ParentId { get; }

    public string ShortName { get; internal set; }
    public string Name { get; internal set; }

    public string OperationName { get; }

    public bool ReplacesParent { get; }

    /// <summary>
    /// One-line dump of every stored field except ShortName.
    /// </summary>
    public virtual string GetDebugInfo()
    {
        return $"id={Id}, n={Name}, op={OperationName}, pId={ParentId}, oId={OriginalId}, r={ReplacesParent}";
    }
}
