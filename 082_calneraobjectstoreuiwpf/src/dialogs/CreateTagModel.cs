/*
 * Bindable model for entering a new tag name and checking it against the existing names. Setting
 * TagName trims it and reruns validation, which sets IsTagValid and ErrorMessage; each of these
 * raises a change notification only when its value actually changes. Validation also runs in the
 * constructor, so a new model starts invalid with the empty-name message.
 */
using System.Collections.Generic;
using Vision.Wpf.Controls;

namespace calnera.objectstoreui.wpf.dialogs
{
  class CreateTagModel : PropertyChangedModel
  {
    private string m_tagName;
    private SortedSet<string> m_tags;
    private bool m_isTagValid;
    private string m_errorMessage;

    public CreateTagModel(IEnumerable<string> existingTagNames)
    {
      // A SortedSet argument is kept by reference rather than copied, so later changes to it
      // affect validation. Any other sequence is copied into a new set.
      m_tags = existingTagNames as SortedSet<string> ?? new SortedSet<string>(existingTagNames);
      ValidateTagName();
    }

    private string m_headerMessage;
    public string HeaderMessage
    {
      get => m_headerMessage;
      set {
        if (m_headerMessage != value)
        {
          m_headerMessage = value;
          OnPropertyChanged(nameof(HeaderMessage));
        }
      }
    }

    public string TagName
    {
      get => m_tagName;
      set
      {
        // Null becomes empty and surrounding whitespace is removed, so "  " is rejected as empty.
        // Because the comparison uses the trimmed value, setting "a " after "a" raises nothing.
        string tagName = (value ?? string.Empty).Trim();
        if (m_tagName != tagName)
        {
          m_tagName = tagName;
          OnPropertyChanged(nameof(TagName));
          ValidateTagName();
        }
      }
    }

    public bool IsTagValid
    {
      get => m_isTagValid;
      private set
      {
        if (m_isTagValid != value)
        {
          m_isTagValid = value;
          OnPropertyChanged(nameof(IsTagValid));
        }
      }
    }

    public string ErrorMessage
    {
      get => m_errorMessage;
      set
      {
        if (m_errorMessage != value)
        {
          m_errorMessage = value;
          OnPropertyChanged(nameof(ErrorMessage));
        }
      }
    }

    private void ValidateTagName()
    {
      if (string.IsNullOrEmpty(m_tagName))
      {
        IsTagValid = false;
        ErrorMessage = "The tag name must not be empty.";
      }
      else if (m_tags.Contains(m_tagName))
      {
        IsTagValid = false;
        ErrorMessage = "The tag name does already exist.";
      }
      else
      {
        IsTagValid = true;
        ErrorMessage = null;
      }
    }
  }
}
