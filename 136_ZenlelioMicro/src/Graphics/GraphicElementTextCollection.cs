/*
 * Keeps an observable list of GraphicElementText items tied to an optional parent GraphicElement,
 * and supports XML load and save, lookup by name, comparison that ignores order, and deep copy.
 * Loading clears the list and then builds one text for each child storage, using the child's name
 * and the parent element. CopyFrom clones each source text against this collection's own parent.
 * ContainsSameText pairs items by name rather than by position.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Localization;
using Zenlelio.Micro.Utilities;

using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Graphics {
  public class GraphicElementTextCollection : ObservableCollection<GraphicElementText>, IXPersistable {
    /// <summary>
    /// Parent given to every text created by LoadFromXml and CopyFrom; it stays null when the
    /// parameterless constructor is used.
    /// </summary>
    GraphicElement parentGraphicElement = null;

    public GraphicElementTextCollection() : base() {
    }

    public GraphicElementTextCollection(GraphicElement element) : base() {
      parentGraphicElement = element;
    }

    #region IXPersistable Members

    public void LoadFromXml(IXStorage st) {
      Clear();
      if (st != null) {
        IXStorage[] elems = st.GetElements(null);
        if (elems != null) {
          foreach (IXStorage elem in elems) {
            // The text is added before its own LoadFromXml runs, so it is already a member of the
            // collection while it loads.
            GraphicElementText text = new GraphicElementText(elem.Name, parentGraphicElement);
            Add(text);
            text.LoadFromXml(elem);
          }
        }
      }
    }

    public void SaveToXml(IXStorage st) {
      foreach (GraphicElementText element in this) {
        st.SaveAddElementData(element.Name, (IXPersistable)element);
      }
    }
    #endregion

    /// <summary>
    /// Returns false when the counts differ; otherwise each item is paired with the first reference
    /// item of the same name, and the pair is compared. Example: {A,B} against {B,A} is true when
    /// both pairs match. The reference collection must not be null.
    /// </summary>
    public bool ContainsSameText(GraphicElementTextCollection referenceCollection) {
      if (Items.Count != referenceCollection.Items.Count) {
        return false;
      }
      foreach (GraphicElementText text in this) {
        int count = 0;
        foreach (GraphicElementText referenceText in referenceCollection) {
          if (referenceText.Name == text.Name) {
            break;
          }
          count++;
        }
        // The count only reaches Count when the inner loop found no item with the same name.
        if (referenceCollection.Count == count) {
          return false;
        }
        if (!text.ContainsSameText(referenceCollection[count])) {
          return false;
        }
      }
      return true;
    }

    public void CopyFrom(GraphicElementTextCollection sourceCollection) {
      // Copying from itself is skipped because Clear would empty the source before it is read. A
      // null source leaves the collection unchanged.
      if ((this != sourceCollection) && (sourceCollection != null)) {
        Clear();
        foreach (GraphicElementText text in sourceCollection) {
          Add(text.Clone(this.parentGraphicElement));
        }
      }
    }

    /// <summary>
    /// Returns the first item whose name is equal by ordinal comparison, or null when none is.
    /// </summary>
    public GraphicElementText GetTextElement(string name) {
      foreach (GraphicElementText text in this) {
        if (text.Name == name) {
          return text;
        }
      }
      return null;
    }

  }
}
