/*
 * Holds a script file's name, operation type, operation name and active flag, raising
 * PropertyChanged with the property's name only when a setter receives a different value.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using calnera.browser;

namespace calnera.analysis.ui.python;

public class ScriptFileDefinitionImpl : IScriptFileDefinition, INotifyPropertyChanged
{
    private string m_filename;

    private OperationType m_opType;

    private bool m_isActive;

    private string m_opName;

    public string Filename
    {
        get
        {
            return m_filename;
        }
        set
        {
            // String inequality compares by value, so assigning an equal path raises nothing and
            // does not mark the script as changed in the view model.
            if (m_filename != value)
            {
                m_filename = value;
                OnPropertyChanged("Filename");
            }
        }
    }

    public OperationType OpType
    {
        get
        {
            return m_opType;
        }
        set
        {
            if (m_opType != value)
            {
                m_opType = value;
                OnPropertyChanged("OpType");
            }
        }
    }

    public string OpName
    {
        get
        {
            return m_opName;
        }
        set
        {
            if (m_opName != value)
            {
                m_opName = value;
                OnPropertyChanged("OpName");
            }
        }
    }

    public bool IsActive
    {
        get
        {
            return m_isActive;
        }
        set
        {
            if (m_isActive != value)
            {
                m_isActive = value;
                OnPropertyChanged("IsActive");
            }
        }
    }

    private void OnPropertyChanged(string propertyName)
    {
        // The null-conditional call makes a change with no subscribers raise nothing.
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
