using System;
using Zenlelio.Micro.Imaging.Storage;

namespace Zenlelio.Micro.Imaging
{
  /// <summary>
  /// The Schema defines the meta data schema for an image sub block attachment.
  /// </summary>
  public class ImageSubBlockAttachmentSchema : IXPersistable
  {
    #region Data

    /// <summary>
    /// Format of raw data in image sub block attachment.
    /// </summary>
    private string dataFormat = null;

    /// <summary>
    /// Name of image sub block attachment.
    /// </summary>
    private string name = null;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets DataFormat.
    /// </summary>
    public string DataFormat
    {
      get => dataFormat;
      set => dataFormat = value;
    }

    /// <summary>
    /// Gets or sets Name.
    /// </summary>
    public string Name
    {
      get => name;
      set => name = value;
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Clones schema object.
    /// </summary>
    /// <returns>New schema object that has same properties.</returns>
    public ImageSubBlockAttachmentSchema Clone() 
    {
      var toReturn = new ImageSubBlockAttachmentSchema();
      // Both fields are strings and are immutable, so copying the references gives an independent
      // clone.
      toReturn.dataFormat = dataFormat;
      toReturn.name = name;
      return toReturn;
    }

    /// <summary>
    /// Load schema properties.
    /// </summary>
    /// <param name="st"><see cref="IXStorage"/>.</param>
    public void LoadFromXml(IXStorage st)
    {
      // Element names not listed below are ignored, and if an element appears twice the later one
      // wins.
      foreach (var element in st.GetElements())
      {
        switch (element.Name)
        {
          case "DataFormat":
            // String.Empty is the fallback when the element value can't be read, so a loaded
            // property becomes empty rather than null.
            DataFormat = st.GetElementValue(element.Name, String.Empty);
            break;

          case "Name":
            Name = st.GetElementValue(element.Name, String.Empty);
            break;
        }
      }
    }

    /// <summary>
    /// Save all filled properties.
    /// </summary>
    /// <param name="st"><see cref="IXStorage"/>.</param>
    public void SaveToXml(IXStorage st)
    {
      // Null, empty and whitespace-only values are skipped, so a saved schema holds only the
      // filled properties; after a load those missing properties keep whatever value they had
      // before.
      if (!string.IsNullOrWhiteSpace(dataFormat))
      {
        st.SetElementValue("DataFormat", dataFormat);
      }

      if (!string.IsNullOrWhiteSpace(name))
      {
        st.SetElementValue("Name", name);
      }
    }

    #endregion
  }
}
