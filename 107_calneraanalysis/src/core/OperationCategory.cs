/*
 * Fixed set of operation categories, each with an identifier, display name and two colors, held in
 * a display order that gives each category its index and serves lookups by identifier.
 */
using System;
using System.Drawing;

namespace calnera.analysis.core;

public sealed class OperationCategory
{
  public string Identifier { get; }
  public string Name { get; }
  public Color Color { get; }
  public Color Color2 { get; }

  /// <summary>
  /// Array.IndexOf finds the category by reference, as no equality override is shown; an instance
  /// not in the list gives -1.
  /// </summary>
  public int OrderedIndex => Array.IndexOf(OrderedCategoryList, this);

  public static readonly OperationCategory Selection = new OperationCategory("operation.category.selection", "Selection", 0xFF4F81BDU, 0xFFD9D9D9U);
  public static readonly OperationCategory VoxelOperations = new OperationCategory("operation.category.voxel", "Image processing", 0xFFC0504DU, 0xFFFDA58EU);
  public static readonly OperationCategory VoxelResult = new OperationCategory("operation.category.voxelresult", "Voxel result", 0xFF9A403EU, 0xFFFDA58EU);
  public static readonly OperationCategory CreateObjectsOperations = new OperationCategory("operation.category.segmentation", "Create objects", 0xFF9BBB59U, 0xFF84DBB5U);
  public static readonly OperationCategory ObjectOperations = new OperationCategory("operation.category.volume", "Use objects", 0xFF8064A2U, 0xFFB391F2U);
  public static readonly OperationCategory ExportOperations = new OperationCategory("operation.category.export", "Export", 0xFF4BACC6U, 0xFF91AAF2U);
  public static readonly OperationCategory StoreOperations = new OperationCategory("operation.category.store", "Store", 0xFF3A8699U, 0xFF91AAF2U);
  public static OperationCategory Other = new OperationCategory("operation.category.other", "Other", 0xFFA0A0A0U, 0xFFD9D9D9U);

  private OperationCategory(string id, string name, uint color, uint color2)
  {
    this.Identifier = id;
    this.Name = name;
    // Each value is packed ARGB with alpha in the top byte; the cast to int keeps the same bits
    // for Color.FromArgb.
    this.Color = Color.FromArgb((int)color);
    this.Color2 = Color.FromArgb((int)color2);
  }

  /// <summary>
  /// Static initializers run in textual order, so this array must stay below the category fields or
  /// it would capture nulls.
  /// </summary>
  public static OperationCategory[] OrderedCategoryList = new[] { Selection, VoxelOperations, VoxelResult, CreateObjectsOperations, ObjectOperations, ExportOperations, StoreOperations, Other };

  public static OperationCategory? FindByIdentifier(string id)
  {
    // Null when no category has the identifier.
    return Array.Find(OrderedCategoryList, x => x.Identifier == id);
  }
}
