using System.Collections.Generic;
using System.Linq;
using System.Text;
using calnera.ImageAbstraction;

namespace calnera.browser.filter
{
    /// <summary>
    /// An image filter: reads its source regions and writes its output regions when run.
    /// </summary>
    public abstract class Filter
    {
        protected List<FilterRegion> m_sources = new List<FilterRegion>();

        protected List<FilterRegion> m_outputs = new List<FilterRegion>();

        public virtual uint getNumSources()
        {
            return 1;
        }

        public virtual uint getNumOutputs()
        {
            return 1;
        }

        /// <summary>Sets the (first) source region.</summary>
        public void setSource(FilterRegion region)
        {
            m_sources.Clear();
            m_sources.Add(region);
        }

        /// <summary>Sets the (first) output region.</summary>
        public void setOutput(FilterRegion region)
        {
            m_outputs.Clear();
            m_outputs.Add(region);
        }

        /// <summary>
        /// Checks the regions: as many sources and outputs as the filter takes, each with a
        /// non-empty bounds and the channel count of the first. Reasons go to message.
        /// </summary>
        public virtual bool validateArguments(StringBuilder message)
        {
            if (m_sources.Count != getNumSources() || m_outputs.Count != getNumOutputs())
            {
                message.Append("The filter takes " + getNumSources() + " source(s) and " + getNumOutputs() + " output(s).");
                return false;
            }
            FilterRegion first = m_sources.Count > 0 ? m_sources[0] : (m_outputs.Count > 0 ? m_outputs[0] : null);
            foreach (FilterRegion region in m_sources.Concat(m_outputs))
            {
                if (region == null || region.Bounds.Width <= 0 || region.Bounds.Height <= 0)
                {
                    message.Append("The filter region is empty.");
                    return false;
                }
                if (region.Channels.Count != first.Channels.Count)
                {
                    message.Append("The filter regions have different channel counts.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>Checks the filter's own settings; reasons go to message.</summary>
        public virtual bool validateParameters(StringBuilder message)
        {
            return true;
        }

        public abstract void run(IProgressMonitor monitor);
    }
}
