/*
 * View-model row for one operation in a selectable list, holding fixed descriptive data plus
 * change-notifying SubCategory and IsEnabled values. Its openness and colour come from its
 * groupings, and GetSearchableTexts supplies the strings a filter can match against.
 */
using System.Collections.Generic;
using System.Windows.Media;
using calnera.analysis.core;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf;

public class OperationDescriptorViewItem : PropertyChangedModel
{
    private bool m_isEnabled;
    private OperationGrouping m_subCategory;

    public string Id { get; init; }
    public OperationGrouping Category { get; init; }
    /// <summary>
    /// Raises PropertyChanged only when the reference actually changes, so assigning the same
    /// grouping again triggers no UI update.
    /// </summary>
    public OperationGrouping SubCategory
    {
        get => m_subCategory;
        set
        {
            if (m_subCategory != value)
            {
                m_subCategory = value;
                OnPropertyChanged(nameof(SubCategory));
            }
        }
    }
    public string Name { get; init; }
    public string Description { get; init; }
    public int Order { get; init; }
    public bool IsDeprecated { get; init; }
    public bool IsExperimental { get; init; }
    public bool IsEnabled
    {
        get => m_isEnabled; set
        {
            if (m_isEnabled != value)
            {
                m_isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }
    }
    public bool IsVisible { get; init; }
    public string[] KeyWords { get; init; }
    /// <summary>
    /// A missing subcategory counts as open, so only the category then decides.
    /// </summary>
    public bool IsOpen => Category.IsOpen && (SubCategory == null || SubCategory.IsOpen);

    public Brush Brush => Category.Brush;

    /// <summary>
    /// Always yields the name and category name, then yields the description, subcategory name and
    /// keywords only when they are present, in that order.
    /// </summary>
    public IEnumerable<string> GetSearchableTexts()
    {
        yield return Name;
        yield return Category.Name;
        if (!string.IsNullOrEmpty(Description))
        {
            yield return Description;
        }

        if (SubCategory != null)
        {
            yield return SubCategory.Name;
        }
        if (KeyWords != null && KeyWords.Length > 0)
        {
            foreach (var keyWord in KeyWords)
            {
                yield return keyWord;
            }
        }
    }
}
