using System;

namespace Zenlelio.Micro {
  /// <summary>
  /// A BinaryDataCollection is a SynchronizedObservableCollection of BinaryData items.
  /// </summary>
  public class BinaryDataCollection : SynchronizedObservableCollection<BinaryData> {
    /// <summary>
    /// Adds attachment to the attachment lists, if there is no attachment with the same name.
    /// </summary>
    public void AddIfAttachmentNameDoesNotExist(BinaryData attachment) {
      // The name check and the Add are separate steps, so concurrent callers can both add the same
      // name.
      if (Find(attachment.Name) == null) {
        Add(attachment);
      }
    }

    /// <summary>
    /// Find the attachment that maches the specified name. Attachment names are not casesensitive.
    /// </summary>
    public BinaryData Find(string name) {
      // A null name is rejected before the scan, while entries with a null Name are simply
      // skipped.
      if (name == null) {
        throw new ArgumentNullException("name");
      }

      return this.PerformAction(() => {
        for (int i = 0; i < Count; i++) {
          if (this[i] != null) {
            var entryName = this[i].Name;
            if (entryName != null && entryName.Equals(name, StringComparison.InvariantCultureIgnoreCase)) {
              return this[i];
            }
          }
        }

        return null;
      }, Access.Read);
    }
  }
}
