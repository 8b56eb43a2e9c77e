/*
 * Holds the style dialog's tag choice: a rule applies to all objects (Mode_All), to an existing
 * tag (Mode_Tag), or to a new tag given by NewTagName (Mode_Selection). Each setter of TagMode,
 * NewTagName and ExistingTagName raises its change notification. It then revalidates both name
 * fields through the DataErrorInfoModel error methods and recomputes EffectiveTagName. Tag
 * existence is checked against the site's AvailableTags, and SetTagModes controls which modes are
 * offered.
 */
using Vision.Wpf.Controls;


namespace calnera.objectstoreui.wpf.dialogs;

internal class ObjectStyleTagModel : DataErrorInfoModel
{
    public const int Mode_All = 0;
    public const int Mode_Tag = 1;
    public const int Mode_Selection = 2;

    /// <summary>
    /// Starts in selection mode; EffectiveTagName stays null until one of the three setters changes
    /// a value.
    /// </summary>
    private int m_tagMode = Mode_Selection;
    private string m_newTagName;
    private string m_existingTagName;
    private bool m_isReadOnly;
    private string m_effectiveTagName;
    private bool m_hasDuplicateName;

    /// <summary>
    /// These flags only say which modes are offered; the TagMode setter does not consult them.
    /// </summary>
    public bool HasModeAll { get; private set; } = true;
    public bool HasModeTag { get; private set; } = true;
    public bool HasModeSelection { get; private set; } = true;

    public ObjectStyleTagModel()
    {
        Site = null;
    }

    public ObjectStyleTagModel(IObjectStyleSite site)
    {
        Site = site;
    }

    /// <summary>
    /// Each flag raises a notification only when its value actually changes.
    /// </summary>
    public void SetTagModes(bool modeAll, bool modeTag, bool modeSelection)
    {
        if (HasModeAll != modeAll)
        {
            HasModeAll = modeAll;
            OnPropertyChanged(nameof(HasModeAll));
        }
        if (HasModeTag != modeTag)
        {
            HasModeTag = modeTag;
            OnPropertyChanged(nameof(HasModeTag));
        }
        if (HasModeSelection != modeSelection)
        {
            HasModeSelection = modeSelection;
            OnPropertyChanged(nameof(HasModeSelection));
        }
    }

    public bool HasDuplicateName
    {
        get
        {
            return m_hasDuplicateName;
        }
        set
        {
            // This class never computes the flag itself; Validate uses it as the last check on the
            // new tag name.
            if (m_hasDuplicateName != value)
            {
                m_hasDuplicateName = value;
                OnPropertyChanged(nameof(HasDuplicateName));
                Validate();
            }
        }
    }

    public int TagMode
    {
        get
        {
            return m_tagMode;
        }
        set
        {
            // Values other than the three constants, e.g. 3, are ignored without error, as is
            // setting the current mode again.
            if (m_tagMode != value && IsValidTagMode(value))
            {
                m_tagMode = value;
                OnPropertyChanged(nameof(TagMode));
                Validate();
                UpdateEffectiveTagName();
            }
        }
    }

    public string NewTagName
    {
        get
        {
            return m_newTagName;
        }
        set
        {
            if (m_newTagName != value)
            {
                m_newTagName = value;
                OnPropertyChanged(nameof(NewTagName));
                Validate();
                UpdateEffectiveTagName();
            }
        }
    }

    public string ExistingTagName
    {
        get
        {
            return m_existingTagName;
        }
        set
        {
            if (m_existingTagName != value)
            {
                m_existingTagName = value;
                OnPropertyChanged(nameof(ExistingTagName));
                Validate();
                UpdateEffectiveTagName();
            }
        }
    }

    public string EffectiveTagName
    {
        get
        {
            return m_effectiveTagName;
        }
        private set
        {
            if (m_effectiveTagName != value)
            {
                m_effectiveTagName = value;
                OnPropertyChanged(nameof(EffectiveTagName));
            }
        }
    }

    public bool IsReadOnly
    {
        get
        {
            return m_isReadOnly;
        }
        set
        {
            if (m_isReadOnly != value)
            {
                m_isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }
    }

    public long[] Selection { get; set; }

    public IObjectStyleSite Site { get; }

    /// <summary>
    /// Returns zero when no selection array is set.
    /// </summary>
    public int SelectionCount
    {
        get
        {
            if (Selection != null)
            {
                return Selection.Length;
            }
            return 0;
        }
    }

    /// <summary>
    /// Only the active mode's field can hold an error; the other field's errors are cleared, so
    /// switching modes leaves no old message behind. New-tag checks run in order (blank, already in
    /// AvailableTags, then HasDuplicateName), and the first one that fails sets the message.
    /// </summary>
    public void Validate()
    {
        // Validate new tag

        if (m_tagMode == Mode_Selection)
        {
            if (string.IsNullOrWhiteSpace(m_newTagName))
            {
                SetError(nameof(NewTagName), "Tag name must not be empty");
            }
            else if (ContainsTag(m_newTagName))
            {
                SetError(nameof(NewTagName), "Tag already exists");
            }
            else if (m_hasDuplicateName)
            {
                SetError(nameof(NewTagName), "Tag name must be unique");
            }
            else
            {
                ClearErrors(nameof(NewTagName));
            }
        }
        else
        {
            ClearErrors(nameof(NewTagName));
        }

        // Validate existing tag

        if (m_tagMode == Mode_Tag)
        {
            if (string.IsNullOrWhiteSpace(m_existingTagName))
            {
                SetError(nameof(ExistingTagName), "Tag name must not be empty");
            }
            else if (!ContainsTag(m_existingTagName))
            {
                SetError(nameof(ExistingTagName), "Tag does not exist");
            }
            else
            {
                ClearErrors(nameof(ExistingTagName));
            }
        }
        else
        {
            ClearErrors(nameof(ExistingTagName));
        }
    }

    private void UpdateEffectiveTagName()
    {
        switch (TagMode)
        {
            case Mode_Tag:
                EffectiveTagName = ExistingTagName;
                break;
            case Mode_Selection:
                EffectiveTagName = NewTagName;
                break;
            default:
                EffectiveTagName = null;
                break;
        }
    }

    /// <summary>
    /// With no site or no tag list this returns false, so existing-tag mode reports "Tag does not
    /// exist" and a new name never counts as already existing.
    /// </summary>
    private bool ContainsTag(string tagName)
    {
        var specifiedTags = Site?.AvailableTags;
        return specifiedTags?.Contains(tagName) == true;
    }

    private static bool IsValidTagMode(int tagMode)
    {
        return tagMode switch
        {
            Mode_All => true,
            Mode_Tag => true,
            Mode_Selection => true,
            _ => false,
        };
    }
}
