/*
 * Adapts one transformation descriptor to a list-view entry and a property provider, and keeps the
 * descriptor's property array in step with the selected source. setSource compares the new range
 * with the last one. Only when a changed aspect is one the descriptor's properties depend on does
 * createProperties ask the descriptor for a new array and point each property's Provider at this
 * wrapper. Edits come back through PropertyChanged, which forwards them to the descriptor and then
 * refreshes the cached control and raises OnChanged, unless a complex update signalled by the
 * configuration properties or the tool is in progress.
 */
using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.util;
// using calnera.communication; (not in this code base; nothing of it is used here)
using calnera.data.transformation.control;
using calnera.data.transformation.control.interaction;
using System.Windows.Forms;
// using calnera.data.transformation.control.ui; (not in this code base; nothing of it is used here)
// using DataTransformationType = calnera.data.transformation.interfaces.DataTransformationType; (not in this code base; nothing of it is used here)
namespace calnera.data.transformation;

internal class DataTransformationDescriptorWrapper : ListViewItem, IPropertyProvider
{
    public event EventHandler? OnChanged;
    
    public DataTransformationDescriptor Descriptor { get; private set; }
    public int HelpId => Descriptor.HelpId;

    /// <summary>
    /// Clone of the range from the last setSource call. It is null before the first call or after a
    /// null range, and either case makes the next call skip the field-by-field comparison.
    /// </summary>
    private DataTransformationRange? m_lastRange = null;
    private DataTransformationConfigurationProperties m_properties;
    
    private Control? m_control = null;
    /// <summary>
    /// Guards PropertyChanged against nested calls that arrive while the descriptor is still
    /// handling one edit.
    /// </summary>
    private bool m_updating = false;
    /// <summary>
    /// True between the start and finish events of a complex update; while it is set, property
    /// edits neither refresh the control nor raise OnChanged.
    /// </summary>
    private bool m_complexUpdate = false;

    public DataTransformationDescriptorWrapper(DataTransformationDescriptor descriptor)
    {
        Name = descriptor.Name;
        this.Descriptor = descriptor;
        Text = Descriptor.Name;
        ToolTipText = Descriptor.Description;
        m_properties = new DataTransformationConfigurationProperties();
        m_properties.OnComplexUpdateStarted += complexUpdateStarted;
        m_properties.OnComplexUpdateFinished += complexUpdateFinished;
        // Builds the initial property array with no range and an empty dependency set; m_lastRange
        // is still null, so the descriptor sees no previous range either.
        createProperties(null, new PropertyDependencySet());
    }

    public string getSuffix()
    {
        return Descriptor.GetSuffix();
    }

    private void invokeChange()
    {
        if (m_control != null)
        {
            m_control.Refresh();
        }
        OnChanged?.Invoke(this, EventArgs.Empty);        
    }
    
    public DataTransformation? createNewTransformation()
    {
        return Descriptor.createTransformation(m_properties.Properties);
    }
    
    /// <summary>
    /// Returns true only when the descriptor was asked for properties and returned a different
    /// array instance.
    /// </summary>
    public bool setSource(DataTransformationRange range)
    {
        var changedDependencies = new PropertyDependencySet();
        // With no previous range or no new one there is nothing to compare field by field, so only
        // the set's isSet flag is raised.
        if (m_lastRange == null || range == null)
        {
            changedDependencies.isSet = true;
        }
        else
        {
            // Document and image are compared by reference, so an equal but distinct object still
            // counts as a change.
            if (! ReferenceEquals(m_lastRange.Document, range.Document))
            {
                changedDependencies[PropertyDependency.Document] = true;
            }
            if (! ReferenceEquals(m_lastRange.Image, range.Image))
            {
                changedDependencies[PropertyDependency.Scope] = true;                
            }
            // Bounds, planes and frames all map to the Range dependency; channels and the analysis
            // flag each have their own dependency.
            if (! m_lastRange.Bounds.Equals(range.Bounds)
                || ! DataTransformationRangeExtensions.equalRange(m_lastRange.Planes, range.Planes)
                || ! DataTransformationRangeExtensions.equalRange(m_lastRange.Frames, range.Frames))
            {
                changedDependencies[PropertyDependency.Range] = true;
            }
            if (! DataTransformationRangeExtensions.equalRange(m_lastRange.Channels, range.Channels))
            {
                changedDependencies[PropertyDependency.Channels] = true;                
            }
            if (m_lastRange.UseAnalysis != range.UseAnalysis)
            {
                changedDependencies[PropertyDependency.Annotations] = true;
            }
        }
        var couldChange = false;
        if (changedDependencies.isSet)
        {
            var set = false;
            // A single dependency that both changed and is one the descriptor depends on is enough
            // to rebuild.
            foreach (PropertyDependency dependency in Enum.GetValues(typeof(PropertyDependency)))
            {
                if (changedDependencies[dependency] && Descriptor.arePropertiesDependingOn(dependency))
                {
                    set = true;
                    break;
                }
            }
            if (set)
            {
                // m_lastRange still holds the previous range here and is passed to the descriptor
                // as the old range, so it may only be replaced after this call.
                couldChange = createProperties(range, changedDependencies);
            }
        }
        m_lastRange = range?.clone();
        return couldChange;
    }

    public void setPreviewRange(DataTransformationPreviewRange previewRange)
    {
        m_properties.PreviewRange = previewRange;
    }
    
    private bool createProperties(DataTransformationRange? range, PropertyDependencySet? changedDependencies)
    {
        // Old properties are detached before the descriptor builds the new set, which may reuse
        // the old array; any property it returns is attached again below.
        var oldProperties = m_properties.Properties;
        if (oldProperties != null)
        {
            foreach (var property in oldProperties)
            {
                property.Provider = null;
            }
        }
        
        var properties = Descriptor.createProperties(range, m_lastRange, oldProperties, changedDependencies);
        if (properties != null)
        {
            foreach (var property in properties)
            {
                property.Provider = this;
            }   
        }
        m_properties.setProperties(range, properties);
        
        // A returned array that is the same instance counts as no change, even if the descriptor
        // altered the properties inside it.
        if (ReferenceEquals(oldProperties, properties))
        {
            return false;
        }
        return true;
    }
    
    public void reset()
    {
        Descriptor.resetProperties(m_properties.Range, m_properties.Properties);
    }

    public bool hasCustomUI()
    {
        return Descriptor.hasCustomUI();
    }
    
    public Control? getConfigurationControl()
    {
        // Built once, on first request, from the shared configuration properties, and kept until
        // cleanUp disposes it.
        if (m_control == null && hasCustomUI())
        {
            m_control = Descriptor.createConfigurationControl(m_properties);
            m_control.Dock = DockStyle.Fill;
        }
        return m_control;
    }
    
    public bool hasCustomTool()
    {
        return Descriptor.hasCustomTool();
    }
    
    public DataTransformationConfigurationTool? getConfigurationTool()
    {
        if (m_properties.Tool == null && hasCustomTool())
        {
            // Created once and stored in the configuration properties; its complex-update events
            // drive the same flag as those of the properties.
            m_properties.Tool = Descriptor.createConfigurationTool();
            m_properties.Tool.OnComplexUpdateStarted += complexUpdateStarted;
            m_properties.Tool.OnComplexUpdateFinished += complexUpdateFinished;
        }
        return m_properties.Tool;
    }
    
    public Property[] CreateProperties()
    {
        return m_properties.Properties;
    }

    public bool arePropertiesInfluencing(PropertyInfluence influence)
    {
        return Descriptor.arePropertiesInfluencing(influence);
    }

    public void PropertyChanged(Property prop)
    {
        if (m_updating)
        {
            return;
        }
        m_updating = true;
        
        // The descriptor receives the current range and the whole array so that it can adjust
        // dependent properties during this call.
        Descriptor.PropertyChanged(m_properties.Range, m_properties.Properties, prop);
        if (!m_complexUpdate)
        {
            invokeChange();
        }

        m_updating = false;
    }

    public void ReleaseProperties(Property[] properties)
    {
    }

    public void complexUpdateStarted(object? sender, EventArgs args)
    {
        m_complexUpdate = true;
    }

    public void complexUpdateFinished(object? sender, EventArgs args)
    {
        m_complexUpdate = false;
        // One notification covers every edit made during the complex update.
        invokeChange();
    }

    public void cleanUp()
    {
        if (m_control != null)
        {
            m_control.Dispose();
            m_control = null;
        }
    }

    /// <summary>
    /// This is the list-view item's Name, which the constructor sets from the descriptor's name.
    /// </summary>
    string IPropertyProvider.Name => base.Name;
}
