using System;

namespace calnera.browser
{
    /// <summary>
    /// What a viewer context reports about its viewer: the trainers follow a switch of the viewer
    /// type (2D/3D) through it.
    /// </summary>
    public interface ViewerContextEventHandler : StackViewModelEventHandler
    {
        event EventHandler ViewerTypeChanged;
    }
}
