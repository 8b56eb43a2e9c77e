/*
 * Builds a tree of compartment nodes, each bound to one input, and derives each node's output
 * names and default settings from the chain of inputs that runs from that node up to the root. Add
 * and AddRange keep the Parent link in step with the child list. Traverse walks the tree in
 * depth-first pre-order, and several callers flatten the tree with it. InitializeSettings depends
 * on the node already being attached to its parent. Without a parent it treats the node as the
 * root and leaves the names unset.
 */
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.core;
using calnera.analysisoperations.util;
using calnera.objectstore.features;

namespace calnera.analysisoperations.coloc
{
  public class CompartmentNode
  {
    public CompartmentNode Parent { get; set; }
    /// <summary>
    /// Only Add and AddRange change this list, so every child here has its Parent pointing back to
    /// this node.
    /// </summary>
    private List<CompartmentNode> m_children = new();

    public IReadOnlyList<CompartmentNode> Children => m_children.AsReadOnly();

    public InputId Input { get; set; }

    internal List<CompartmentItem> Items { get; } = [];

    public CompartmentNodeSettings Settings { get; set; }

    internal string OverlapFeatureID;
    internal IFeatureDescriptor<IFeature> OverlapFeature;

    internal string DistanceFeatureID;
    internal IFeatureDescriptor<IFeature> DistanceFeature;

    internal ObjectTagIdentifier OutputTag { get; set; }
    internal ObjectTagIdentifier FilteredOutputForParentTag { get; set; }

    public void Add(CompartmentNode child)
    {
      m_children.Add(child);
      child.Parent = this;
    }

    public void AddRange(IEnumerable<CompartmentNode> range)
    {
      // The range is copied first so that a lazy sequence is enumerated once, and the same nodes
      // are both stored and given this node as parent.
      var children = range.ToList();
      m_children.AddRange(children);

      foreach (var child in children)
      {
        child.Parent = this;
      }
    }

    /// <summary>
    /// Yields ancestors nearest first and never includes the node itself. For the root it yields
    /// nothing.
    /// </summary>
    public IEnumerable<CompartmentNode> GetAllParents()
    {
      var node = this;

      while (node.Parent != null)
      {
        yield return node.Parent;
        node = node.Parent;
      }
    }

    /// <summary>
    /// Pre-order: a node comes before its children, and siblings keep insertion order. Each level
    /// of depth adds one nested iterator.
    /// </summary>
    internal static IEnumerable<CompartmentNode> Traverse(CompartmentNode parent)
    {
      yield return parent;

      foreach (var child in parent.Children.SelectMany(x => Traverse(x)))
      {
        yield return child;
      }
    }

    public List<CompartmentNode> ToFlatList()
    {
      return Traverse(this).ToList();
    }

    /// <summary>
    /// A root node gets fresh default settings and no names. Any other node gets names built from
    /// its own input and its ancestors' inputs, plus a default maximum distance derived from the
    /// input extent's X pixel size.
    /// </summary>
    public void InitializeSettings(InputPort inputPort)
    {
      Settings = new CompartmentNodeSettings();
      
      if (Parent == null)
      {
        return;
      }

      var outputNames = ExtractThisAndAncestorNames(inputPort, this);

      Settings.OutputName = BuildOutputName(outputNames);
      Settings.FilteredOutputForParentName = BuildFilteredOutputName(outputNames);
      Settings.MaximumDistance = DistanceUtil.GetDefaultDistance(inputPort.Extent.PixelSize.X);
    }

    /// <summary>
    /// Names run from the given node up to the root. For node B under A under root R the result is
    /// ["B", "A", "R"]. An input with no tag identifier becomes "None".
    /// </summary>
    public static string[] ExtractThisAndAncestorNames(InputPort inputPort, CompartmentNode node)
    {
      var inputs = new List<InputId>();

      while (node != null)
      {
        inputs.Add(node.Input);
        node = node.Parent;
      }

      return StorageFactory.GetObjectTagIdentifiers(inputPort, inputs).Select(identifier => identifier == null ? "None" : identifier.ShortName).ToArray();
    }

    public static string BuildOutputName(params string[] names)
    {
      return string.Join(" in ", names);
    }

    public static string BuildFilteredOutputName(params string[] names)
    {
      // With ["B", "A", "R"] this gives "A in R with B". It needs at least one name, because
      // names[0] is read.
      return string.Join(" in ", names.Skip(1)) + " with " + names[0];
    }

    /// <summary>
    /// Counts edges to the root, so a root is 0 and its children are 1.
    /// </summary>
    public int GetDepth()
    {
      var node = this;
      var depth = 0;

      while (node.Parent != null)
      {
        node = node.Parent;
        ++depth;
      }

      return depth;
    }
  }
}
