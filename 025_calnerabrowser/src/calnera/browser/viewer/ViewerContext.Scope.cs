using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class ViewerContext
    {
        /// <summary>Shows the scope (image) in this viewer; false without a stack view model.</summary>
        public bool SetScope(IImage5D scope)
        {
            return commands.StackViewModelCommands.SetScope(this, scope);
        }
    }
}
