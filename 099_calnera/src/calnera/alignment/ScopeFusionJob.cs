/*
 * Background document job that carries the outcome of an image-set fusion: the result scope, the
 * add-scope command, the ids of created markers and any error description, which
 * ScopeFusionCommand reads after the job ends.
 */
using System;
using System.Runtime.CompilerServices;

using calnera.ImageAbstraction;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.filter;
using calnera.browser.image;
using calnera.browser.jobs;
using calnera.browser.runtime;

namespace calnera.alignment
{
    public partial class ScopeFusionJob : DocumentJob
    {
        private IImage5D m_resultScope;
        private AddScopeCommand m_addScopeCommand;
        private long[] m_createdMarkerIds;
        private IProgressMonitor m_monitor;
        private ErrorDescription m_errorDescription;
        RegistrationDescriptor m_registrationDescriptor;


        public ScopeFusionJob(Document document, RegistrationDescriptor registrationDescriptor)
            : base(document)
        {
            m_addScopeCommand = null;
            m_registrationDescriptor = registrationDescriptor;
            Name = "Image Set Fusion";
            // The scheduling rule is tied to this job's document.
            Rule = new DocumentSchedulingRule(document);
        }

        public ErrorDescription ErrorDescription
        {
            get { return m_errorDescription; }
        }

        public IImage5D ResultScope
        {
            get { return m_resultScope; }
        }
        
        public AddScopeCommand AddScopeCommand
        {
            get { return m_addScopeCommand; }
        }

        public long[] CreatedMarkerIds
        {
            get { return m_createdMarkerIds; }
        }

        public override bool belongsTo(object family)
        {
            // Matches only the ScopeFusionJob type object, so all fusion jobs form one family.
            bool sResult = (family == typeof(ScopeFusionJob));

            GC.KeepAlive(this);

            return sResult;
        }

        private string TaskName
        {
            set
            {
                // The task text is forwarded to the progress monitor when one is set; the getter
                // returns an empty string otherwise.
                if (m_monitor != null)
                {
                    m_monitor.Task = value;
                }

                GC.KeepAlive(this);
            }
            get
            {
                if (m_monitor != null)
                {
                    string sResult = m_monitor.Task;

                    GC.KeepAlive(this);

                    return sResult;
                }

                GC.KeepAlive(this);

                return "";
            }
        }
    }
}
