using System.Windows.Forms;

namespace calnera.data.transformation
{
  using control.interaction;

  /// <summary>A descriptor with all information to instantiate a DataTransformation</summary>
  public abstract class DataTransformationDescriptor
  {
    #region Properties

    /// <summary>gets the identifier</summary>
    /// <returns>the identifier</returns>
    public string Id { get; protected set; }

    /// <summary>gets the displayable name</summary>
    /// <returns>the displayable name</returns>
    public string Name { get; protected set; }

    /// <summary>gets the description</summary>
    /// <returns>the description</returns>
    public string Description { get; protected set; }

    /// <summary>gets the category</summary>
    /// <returns>the category</returns>
    public string Category { get; protected set; }

    /// <summary>gets a value whether this is a filter operation</summary>
    /// <returns>true if this is a filter operation</returns>
    public bool IsUserFilter { get; protected set; }

    /// <summary>gets the help id</summary>
    /// <returns>the help id</returns>
    public int HelpId { get; protected set; }

    #endregion

    #region Methods
    /// <summary>test properties whether they depend on the specified dependency</summary>
    /// <param name="dependency">dependency to test</param>
    /// <returns>true if a properties depends on this dependency</returns>
    public virtual bool arePropertiesDependingOn(PropertyDependency dependency)
    {
      return false;
    }

    /// <summary>test properties whether they are influencing the specified influence</summary>
    /// <param name="influence">influence to test</param>
    /// <returns>true if a properties influences on this influence</returns>
    public virtual bool arePropertiesInfluencing(PropertyInfluence influence)
    {
      return false;
    }

    /// <summary>react on changes in properties or dependencies and adopt range, overlay, etc.</summary>
    /// <param name="range">transformation region to adopt</param>
    /// <param name="properties">properties of the transformations</param>
    /// <param name="property">the changed property (or null in case of initializing)</param>
    public virtual void PropertyChanged(DataTransformationRange range, calnera.browser.Property[] properties, calnera.browser.Property property)
    {
      // default implementation does nothing
    }

    /// <summary>create all properties that are needed to configure the specified range using this transformation descriptor</summary>
    /// <param name="range">the range to configure</param>
    /// <param name="oldRange">the range before the current properties</param>
    /// <param name="oldProperties">the old properties</param>
    /// <param name="changedDependencies">the dependencies changed relative to the oldRange and oldProperties</param>
    /// <returns>the resulting properties</returns>
    public abstract calnera.browser.Property[] createProperties(DataTransformationRange range, DataTransformationRange oldRange, calnera.browser.Property[] oldProperties, PropertyDependencySet changedDependencies);

    /// <summary>reset all properties to an estimated good configuration</summary>
    /// <param name="range">the configured transformation region</param>
    /// <param name="properties">the properties to refresh</param>
    public abstract void resetProperties(DataTransformationRange range, calnera.browser.Property[] properties);

    /// <summary>test whether there is an option to provide an options dialog page with a GUI for this transformation descriptor</summary>
    /// <returns>true if there is an option dialog</returns>
    public virtual bool hasCustomUI()
    {
      return false;
    }

    /// <summary>create the control for the configuration of this transformation in the options dialog</summary>
    /// <param name="properties">the properties opened for configuration</param>
    /// <returns>the GUI control to configure this transformation</returns>
    public virtual Control createConfigurationControl(DataTransformationConfigurationProperties properties)
    {
      return null;
    }

    /// <summary>test whether there is an option to provide supplementaty tools for interacting with the image view and thus configuring this transformation</summary>
    /// <returns>true if there is an option to provide supplementary configuration tools</returns>
    public virtual bool hasCustomTool()
    {
      return false;
    }

    /// <summary>create a tool which supplement the specified interaction with the specified image view</summary>
    /// <returns>a configuration tool which is bound to the specified image view</returns>
    public virtual DataTransformationConfigurationTool createConfigurationTool()
    {
      return null;
    }

    /// <summary>create a new transformation for this descriptor</summary>
    /// <returns>the transformation with default properties</returns>
    public abstract DataTransformation createTransformation();

    /// <summary>create a new transformation for this descriptor and with the specified properties</summary>
    /// <param name="properties">the properties to use to initialize the transformation</param>
    /// <returns>the new transformation with the specified properties</returns>
    public abstract DataTransformation createTransformation(calnera.browser.Property[] properties);

    /// <summary>used for getting SUFFIX in the DataTransformationGallery</summary>
    /// <returns>SUFFIX for the DataTransformation</returns>
    public abstract string GetSuffix();
    #endregion
    #region Constructors

    /// <summary>constructor of the <see cref="DataTransformationDescriptor"/> class</summary>
    protected DataTransformationDescriptor()
    {
      // Empty strings rather than null, so ToString and display code never see null.
      Id = string.Empty;
      Name = string.Empty;
      Description = string.Empty;
      Category = string.Empty;
      IsUserFilter = true;
      // Default help topic for descriptors that do not set their own.
      HelpId = 3000;
    }

    #endregion

    #region ConstantValues

    /// <summary>
    /// Categories of DataTransformation descriptors
    /// </summary>
    public const string CATEGORY_COLOR = "Color";
    public const string CATEGORY_GENERAL = "General";
    public const string CATEGORY_GEOMETRY = "Geometry";
    public const string CATEGORY_ADVANCED_GEOMETRY = "Advanced Geometry";

    #endregion

    #region Overrides

    public override string ToString()
    {
      return Name;
    }

    #endregion
  }
}
