using static calnera.BrowserUI;
using System;

namespace calnera.analysis.ui.wpf.tools
{
    /// <summary>
    /// Tool that runs a single action when clicked instead of staying active as a mouse tool.
    /// </summary>
    public class ActionBasedToolModel : ViewerContextAwareToolModel
    {
        private readonly Action m_activateAction;
        private readonly bool   m_supports2DOnly;

        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="activateAction">called as soon as the tool is activated (or clicked)</param>
        /// <param name="description">tool description</param>
        /// <param name="image">Pack URI of the tool icon</param>
        /// <param name="isEnabled">initial tool availability</param>
        /// <param name="useFlatDesign">toggle flat/normal image button in tool bar</param>
        public ActionBasedToolModel(Action activateAction, string description, string image, bool isEnabled,
                                    bool useFlatDesign, bool supports2DOnly)
        {
            m_activateAction = activateAction ?? throw new ArgumentNullException(nameof(activateAction));

            Description   = description;
            Image         = image;
            IsEnabled     = isEnabled;
            UseFlatDesign = useFlatDesign;
            m_supports2DOnly = supports2DOnly;
        }

        /// <summary>
        /// The action runs first, then the tool drops back to inactive at once, so the button
        /// behaves like a push button rather than a toggle.
        /// </summary>
        protected override void Activate() 
        {
            m_activateAction();
            IsActive = false;
        }

        protected override bool CompatibleWithContext
        {
            get
            {
                // With the 2D-only flag, any viewer whose factory id is not exactly the 2D stack
                // viewer rejects the tool.
                if (m_supports2DOnly && m_context.getViewerFactoryId() != "stackviewmodule.viewer.2D")
                   return false;

                return true;
            }
        }
    }
}
