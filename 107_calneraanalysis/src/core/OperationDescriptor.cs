using System;
using calnera.analysis.intern;

namespace calnera.analysis.core;

/// <summary>
/// Each plug-in has to implement this type. It is responsible for creating 
/// instances of operations.
/// </summary>
public abstract class OperationDescriptor
{
  protected string m_identifier;
  protected string m_name;
  protected string m_shortName;
  protected string m_description;
  protected int m_helpId;
  protected OperationCategory m_category;
  protected OperationUsage m_usage;
  protected IOperationScriptingSupport? m_scriptingSupport;

  /// <summary>
  /// Creates a new instance of the operation associated with this descriptor.
  /// </summary>
  public abstract Operation CreateInstance();

  internal OperationDescriptor()
  {
  }

  /// <summary>
  /// Defaults: empty name and description, category Other, and usage that allows multiple instances
  /// and marks a user operation.
  /// </summary>
  public OperationDescriptor(string identifier)
  {
    this.m_identifier = identifier;
    m_name = String.Empty;
    m_description = String.Empty;
    m_category = OperationCategory.Other;
    m_usage = OperationUsage.AllowMultiple | OperationUsage.IsUserOperation;
  }

  /// <summary>
  ///	Contains the unique identifier for the operation.
  /// </summary>
  public string Identifier { get { return m_identifier; } }

  /// <summary>
  ///	Contains the name of the operation.
  ///	Operations with different associated descriptors 
  ///	may have the same name.
  /// </summary>
  public string Name
  {
    get
    {
      return m_name;
    }
  }

  /// <summary>
  ///	Contains the short name of the operation.
  ///	Operations with different associated descriptors 
  ///	may have the same name.
  /// </summary>
  public string ShortName
  {
    get
    {
      return m_shortName;
    }
  }

  public OperationCategory Category => this.m_category;
  public string? PipelineSpecCategory { get; init; }

  /// <summary>
  /// Contains a description of the functionality of this operation.
  /// </summary>
  public string Description
  {
    get
    {
      return m_description;
    }
  }

  /// <summary>
  ///	Contains the help id for the operation.
  /// </summary>
  public int HelpId
  {
    get
    {
      return m_helpId;
    }
  }

  public bool AllowMultiple
  {
    get
    {
      // Each usage flag is tested on its own, so several flags may hold at once.
      return (m_usage & OperationUsage.AllowMultiple) == OperationUsage.AllowMultiple;
    }
  }

  public bool IsUserOperation
  {
    get
    {
      return (m_usage & OperationUsage.IsUserOperation) == OperationUsage.IsUserOperation;
    }
  }

  public bool IsDeprecatedOperation
  {
    get
    {
      return (m_usage & OperationUsage.IsDeprecated) == OperationUsage.IsDeprecated;
    }
  }

  public bool IsExperimentalOperation => (m_usage & OperationUsage.IsExperimentalOperation) == OperationUsage.IsExperimentalOperation;

  public bool IsRequired => (m_usage & OperationUsage.IsRequired) == OperationUsage.IsRequired;

  public bool IsCategorySingleton => (m_usage & OperationUsage.IsCategorySingleton) == OperationUsage.IsCategorySingleton;

  /// <summary>
  /// Checks if Operation is a Voxel operation, i.e. category is set to VoxelOperations
  /// </summary>
  public bool IsVoxelOperation
  {
    get
    {
      // This compares references; only the shared static category instance matches.
      return Category == OperationCategory.VoxelOperations;
    }
  }

  /// <summary>
  /// Checks if Operation is a segment operation, i.e. category is set to CreateObjectsOperations
  /// </summary>
  public bool IsSegmentOperation
  {
    get
    {
      return Category == OperationCategory.CreateObjectsOperations;
    }
  }

  public bool IsModifyingExtent => (m_usage & OperationUsage.IsModifyingExtent) == OperationUsage.IsModifyingExtent;

  public IOperationScriptingSupport? ScriptingSupport
  {
    get => this.m_scriptingSupport;
    set
    {
      // Null assignments are ignored, so scripting support cannot be cleared once it is set.
      if (this.m_scriptingSupport != value && value != null)
      {
        this.m_scriptingSupport = value;
      }
    }
  }

  #region static

  /// <summary>
  /// Create a new operation descriptor from a given type.
  /// </summary>
  /// <param name="type">A type that extends <see cref="Operation"/> and
  /// is annotated with the <see cref="OperationDescriptorAttribute"/>.</param>
  public static OperationDescriptor? CreateFromType(Type type)
  {
    // Returns null when the type cannot be turned into a descriptor.
    return TypeOperationDescriptor.Create(type);
  }

  /// <summary>
  /// Compares the values of the <see cref="OperationDescriptor.Name"/> property.
  ///	</summary>
  /// <param name="a">The first operation descriptor to compare.</param>
  ///	<param name="b">The second operation descriptor to compare.</param>
  ///	<returns>Zero if the Names are equal, -1 if Name of 
  ///	descriptor a is smaller or 1 if Name of descriptor b
  ///	is smaller.</returns>
  public static int CompareByName(OperationDescriptor? a, OperationDescriptor? b)
  {
    if ((a == null) && (b == null))
    {
      return 0;
    }

    // Null sorts before any descriptor.
    if (a == null)
    {
      return -1;
    }

    if (b == null)
    {
      return 1;
    }

    // The comparison is culture-sensitive, and its result may be any negative or positive number,
    // not just -1 or 1.
    return String.Compare(a.Name, b.Name);
  }

  /// <summary>
  /// Compares the values of the <see cref="OperationDescriptor.ShortName"/> property.
  ///	</summary>
  /// <param name="a">The first operation descriptor to compare.</param>
  ///	<param name="b">The second operation descriptor to compare.</param>
  ///	<returns>Zero if the ShortNames are equal, -1 if ShortName of 
  ///	descriptor a is smaller or 1 if ShortName of descriptor b
  ///	is smaller.</returns>
  public static int CompareByShortName(OperationDescriptor? a, OperationDescriptor? b)
  {
    if ((a == null) && (b == null))
    {
      return 0;
    }

    if (a == null)
    {
      return -1;
    }

    if (b == null)
    {
      return 1;
    }

    // ShortName has no default from the constructor, so it may be null, and String.Compare sorts
    // null first.
    return String.Compare(a.ShortName, b.ShortName);
  }

  #endregion
}
