/*
 * Backs a rename dialog. It holds the edited text and its display strings, and checks the text
 * with a pluggable function that returns an error message or null. ValidateValue stores that
 * result under the key "Value" in the inherited error store, which drives HasErrors, FirstError
 * and ErrorsChanged. Setting either Value or ValidationFunction runs validation again.
 */
using System;
using System.Collections.Generic;

namespace Vision.Wpf.Controls;

public class EditNameModel : DataErrorInfoModel
{
    private string m_value;
    private int m_helpId;
    private Func<string, string> m_validateFunc;
    private string m_title = "Rename";
    private string m_displayName = "Name";
    private string m_buttonText = "OK";

    public Func<string, string> ValidationFunction
    {
        get => m_validateFunc;
        set
        {
            // Validation runs again on assignment, so text that was already entered is checked
            // against the new rule at once.
            if (m_validateFunc != value)
            {
                m_validateFunc = value;
                ValidateValue();
            }
        }
    }

    public string Title
    {
        get => m_title;
        set
        {
            if (m_title != value)
            {
                m_title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
    }

    public string DisplayName
    {
        get => m_displayName;
        set
        {
            if (m_displayName != value)
            {
                m_displayName = value;
                OnPropertyChanged(nameof(DisplayName));
            }
        }
    }

    public string PrimaryButtonText
    {
        get => m_buttonText;
        set
        {
            if (m_buttonText != value)
            {
                m_buttonText = value;
                OnPropertyChanged(nameof(PrimaryButtonText));
            }
        }
    }

    public string Value
    {
        get => m_value;
        set
        {
            if (m_value != value)
            {
                m_value = value;
                // Validation runs before PropertyChanged for Value is raised, so error
                // notifications fire first. Listeners that react to the new text then already see
                // the updated error state.
                ValidateValue();
                OnPropertyChanged(nameof(Value));
            }
        }
    }

    public int HelpId
    {
        get => m_helpId;
        set
        {
            if (m_helpId != value)
            {
                m_helpId = value;
                OnPropertyChanged(nameof(HelpId));
            }
        }
    }

    protected virtual void ValidateValue()
    {
        // When no function is set, the error is null, so any earlier error on Value is cleared.
        string error = m_validateFunc?.Invoke(Value);
        if (error != null)
        {
            SetError(nameof(Value), error);
        }
        else
        {
            ClearErrors(nameof(Value));
        }
    }

    /// <summary>
    /// Create a function that validates names
    /// </summary>
    /// <param name="blockedNames">List of names that are not allowed</param>
    /// <returns>Validation function which return an error message as string or null if no error is thrown</returns>
    public static Func<string, string> ValidateName(ICollection<string> blockedNames, bool trimValue = false)
        {
            // no names to check, do not do anything
            if (blockedNames == null || blockedNames.Count == 0)
            {
                // With nothing blocked, this validator accepts every name, including empty or
                // whitespace ones.
                return _ => null;
            }

            // For example, take blockedNames {"Data"} with trimValue true. " Data " trims to
            // "Data" and is reported as in use, and "  " is reported as empty. Without trimming, "
            // Data " passes, because matching uses the collection's own Contains.
            return (value) =>
            {
                // With trimValue set, a null value stays null and is reported as empty below.
                value = trimValue ? value?.Trim() : value;

                if (string.IsNullOrWhiteSpace(value))
                {
                    return "The name cannot be empty.";
                }

                if (blockedNames.Contains(value))
                {
                    return "The name is already in use.";
                }

                return null;
            };
        }
}
