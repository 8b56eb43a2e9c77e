/*
 * Wraps a pipeline descriptor for display on the home screen, copying its name, description and a
 * formatted timestamp into bindable properties. The constructor that takes a descriptor copies the
 * current values and subscribes to the descriptor's PropertyChanged. From then on
 * Descriptor_PropertyChanged refreshes whichever copied value changed, while a null descriptor
 * leaves the values unset.
 */
using calnera.analysisui.documents;
using Vision.Wpf.Controls;

namespace calnera.analysisui.wpf
{
    internal class PipelineItem : PropertyChangedModel
    {
        private string m_name;
        private string m_description;
        private string? m_timestamp;

        public PipelineItem()
        {
        }

        public PipelineItem(IHomeScreenSite site, PipelineDescriptor? descriptor)
        {
            Site = site;
            PipelineDescriptor = descriptor;
            if (descriptor is not null)
            {
                descriptor.PropertyChanged += Descriptor_PropertyChanged;

                Name = descriptor.Name;
                Description = descriptor.Description;
                Timestamp = GetTimestamp();
            }
        }

        public string Name
        {
            get => m_name;
            private set
            {
                if (m_name != value)
                {
                    m_name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public string Description
        {
            get => m_description;
            set
            {
                if (m_description != value)
                {
                    m_description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        public string? Timestamp
        {
            get => m_timestamp;
            private set
            {
                if (m_timestamp != value)
                {
                    m_timestamp = value;
                    OnPropertyChanged(nameof(Timestamp));
                }
            }
        }

        public PipelineDescriptor? PipelineDescriptor { get; }

        public IHomeScreenSite Site { get; }

        /// <summary>
        /// Both Created and Modified changes rebuild the single combined timestamp text. Any other
        /// property name is ignored.
        /// </summary>
        private void Descriptor_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                    Name = PipelineDescriptor!.Name; // Save because the event is only fired from otherwise valid descriptor.
                    break;
                case "Description":
                    Description = PipelineDescriptor!.Description;
                    break;
                case nameof(calnera.analysisui.documents.PipelineDescriptor.Created):
                case nameof(calnera.analysisui.documents.PipelineDescriptor.Modified):
                    Timestamp = GetTimestamp();
                    break;
            }
        }

        /// <summary>
        /// A date equal to DateTime.MinValue counts as missing. With both dates present, the result
        /// joins "Created: " plus the short date and "Modified: " plus the short date and time with
        /// three spaces; if only one is set, only that part is returned; if neither is set, null.
        /// </summary>
        private string? GetTimestamp()
        {
            if (PipelineDescriptor is null)
            {
                return null;
            }

            DateTime created = PipelineDescriptor.Created;
            DateTime modified = PipelineDescriptor.Modified;

            string? createdText = (created != DateTime.MinValue) ? $"Created: {created:d}" : null;
            string? modifiedText = (modified != DateTime.MinValue) ? $"Modified: {modified:g}" : null;

            if (createdText is not null && modifiedText is not null) { return createdText + "   " + modifiedText; }
            else { return createdText ?? modifiedText; }
        }
    }
}
