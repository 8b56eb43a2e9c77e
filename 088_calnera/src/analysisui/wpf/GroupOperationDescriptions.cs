/*
 * Supplies descriptions, keywords, sort order and a sub-category for operations from a JSON
 * resource of groups. The constructor parses the groups once, flattens their operations for
 * lookup, and turns each group into an OperationGrouping. Every registered category without a
 * group whose id is the category identifier plus ".other" gets a generated "Other" grouping.
 * Lookups scan by operation identifier, and the first match wins.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using calnera.analysis;
using calnera.analysis.core;

namespace calnera.analysisui.wpf
{
  internal class GroupOperationDescriptions
  {
    private readonly GroupInfo[] m_groups;
    private readonly OperationInfo[] m_operations;
    private readonly List<OperationGrouping> m_subCategories;

    public GroupOperationDescriptions()
    {
      m_groups = JsonConvert.DeserializeObject<GroupInfo[]>( calnera.analysisui.Resources
        .OperationPartResources.descriptions );

      m_operations = m_groups.SelectMany( g => g.operations ).ToArray();

      m_subCategories = m_groups.Select( g => new OperationGrouping( g.id )
      {
        Name = g.name,
        Order = g.order,
      } ).ToList();

      // Order 999 matches the fallback that GetOrder uses for unknown operations.
      var additionalSubCategories = calnera.analysis.AnalysisCore.AnalysisExtensionRegistry.Categories
                                          .Where( cat =>
                                             !m_groups.Any( group => group.id == cat.Identifier + ".other" ) )
                                          .Select( cat => new OperationGrouping( cat.Identifier + ".other" )
                                          {
                                            Order = 999,
                                            Name = "Other",
                                            Description = "Other " + cat.Name,
                                          } );

      m_subCategories.AddRange( additionalSubCategories );
    }

    public OperationGrouping GetSubCategory( OperationDescriptor descr )
    {
      // An operation listed in no group falls back to its category's ".other" id. The result is
      // null if no grouping carries that id.
      var subCategoryId =
        m_groups
          .FirstOrDefault( group => group.operations.Any( op => op.id == descr.Identifier ) )
          ?.id ?? descr.Category.Identifier + ".other";

      return m_subCategories.FirstOrDefault( x => x.Id == subCategoryId );
    }

    public string GetDescription( OperationDescriptor operationDescriptor )
    {
      return m_operations.FirstOrDefault( x => x.id == operationDescriptor.Identifier )?.descr;
    }

    public string[] GetKeywords( OperationDescriptor operationDescriptor )
    {
      var op = m_operations.FirstOrDefault( x => x.id == operationDescriptor.Identifier );
      // Unknown operations or missing arrays yield an empty array rather than null; a found
      // operation returns its keys followed by its methods.
      var keys = op?.keys ?? Enumerable.Empty<string>();
      var methods = op?.methods ?? Enumerable.Empty<string>();

      return keys.Concat( methods ).ToArray();
    }

    public int GetOrder( OperationDescriptor operationDescriptor )
    {
      var op = m_operations.FirstOrDefault( x => x.id == operationDescriptor.Identifier );

      return op == null ? 999 : op.order;
    }

    [global::System.Reflection.Obfuscation]
    private class GroupInfo
    {
      public string id;
      public string name;
      public int order;
      public OperationInfo[] operations;
    }

    [global::System.Reflection.Obfuscation]
    private class OperationInfo
    {
      public string id;
      public string descr;
      public string[] keys;
      public string[] methods;
      /// <summary>
      /// The initializer keeps 999 when the JSON omits order, since the deserializer only
      /// overwrites members that are present.
      /// </summary>
      public int order = 999;
    }
  }
}
