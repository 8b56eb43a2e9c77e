using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Vision.ProductUsage;

namespace calnera.browser
{
    /// <summary>
    /// The actions the plug-ins registered, by id, with the enabler and validator each came with.
    /// </summary>
    public class ActionManager
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(ActionManager));

        private readonly List<Registration> m_actions = new List<Registration>();

        private class Registration
        {
            public UIContributionInfo Info;
            public UIContributionEnabler Enabler;
            public UIContributionValidator Validator;
        }

        /// <summary>
        /// Registers the action. A later action with the id of an earlier one replaces it.
        /// </summary>
        public void addAction(UIContributionInfo info, UIContributionEnabler enabler = null, UIContributionValidator validator = null)
        {
            if (info == null)
                throw new ArgumentNullException(nameof(info));
            m_actions.RemoveAll(r => r.Info.id != null && r.Info.id == info.id);
            m_actions.Add(new Registration { Info = info, Enabler = enabler, Validator = validator });
        }

        /// <summary>The action with the id, or null.</summary>
        public UIContributionInfo getAction(string id)
        {
            return Find(id)?.Info;
        }

        /// <summary>All actions in the order they were registered.</summary>
        public IList<UIContributionInfo> getAllActions()
        {
            return m_actions.Select(r => r.Info).ToList();
        }

        private Registration Find(string id)
        {
            return m_actions.FirstOrDefault(r => r.Info.id == id);
        }

        private Registration Find(UIContributionInfo info)
        {
            return m_actions.FirstOrDefault(r => r.Info == info);
        }

        /// <summary>The validator the action was registered with, or null.</summary>
        public UIContributionValidator getValidator(UIContributionInfo info)
        {
            return Find(info)?.Validator;
        }

        /// <summary>The enabler the action was registered with, or null.</summary>
        public UIContributionEnabler getEnabler(UIContributionInfo info)
        {
            return Find(info)?.Enabler;
        }

        /// <summary>Whether the action applies to the context (no validator: always).</summary>
        public bool isValid(UIContributionInfo info, ViewerContext viewerContext)
        {
            UIContributionValidator validator = Find(info)?.Validator;
            return validator == null || validator.isValid(viewerContext);
        }

        /// <summary>Whether the action can run in the context now (no enabler: always).</summary>
        public bool isEnabled(UIContributionInfo info, ViewerContext viewerContext)
        {
            UIContributionEnabler enabler = Find(info)?.Enabler;
            return enabler == null || enabler.isEnabled(viewerContext);
        }

        /// <summary>Whether the action shows as checked in the context.</summary>
        public bool isActive(UIContributionInfo info, ViewerContext viewerContext)
        {
            UIContributionEnabler enabler = Find(info)?.Enabler;
            return enabler != null && enabler.isActive(viewerContext);
        }

        /// <summary>
        /// Runs the action with the id when it is valid and enabled in the context; returns whether
        /// it ran.
        /// </summary>
        public bool runAction(string id, ViewerContext viewerContext, object userData = null)
        {
            Registration registration = Find(id);
            if (registration == null)
            {
                Log.Warn("No action with id " + id);
                return false;
            }
            if (!isValid(registration.Info, viewerContext) || !isEnabled(registration.Info, viewerContext))
                return false;
            registration.Info.Run(viewerContext, userData);
            return true;
        }

        /// <summary>
        /// As <see cref="runAction"/>, and logs the use of the action with the source it was
        /// started from (menu, shortcut, scripting …).
        /// </summary>
        public bool runActionWithLogging(string id, ViewerContext viewerContext, object userData, string source)
        {
            bool ran = runAction(id, viewerContext, userData);
            if (ran)
                ProductUsage.LogEvent("action_run", id, source);
            return ran;
        }
    }
}
