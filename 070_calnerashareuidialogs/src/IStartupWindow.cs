using System;
using System.Windows.Forms;

namespace calnera.shareui.dialogs
{
    /// <summary>
    /// Interface to a Startup Wizard to be implemented by a TargetAdapter.
    /// <remarks>
    /// The startup window has no knowledge about the product it is created for, so we created this interface to avoid hard-coding an implementation of a startup wizard in the ViP framwork (<c>calnera.shareui.dialogs.StartupWindow</c>).
    ///</remarks>
    /// </summary>
    public interface IStartupWindow
    {
        /// <summary>
        /// Returns a progress monitor to show the progress of asynchronous processes.
        /// </summary>
        calnera.ImageAbstraction.IProgressMonitor ProgressMonitor { get; }

        /// <summary>
        /// Initializes the TargetAdapter with product context information
        /// </summary>
        /// <param name="product">Context information of the instance creation</param>
        void Initialize(browser.runtime.IProduct product);

        /// <summary>
        /// Shows the created window(s)
        /// </summary>
        void Show();

        /// <summary>
        /// Closes underlying window if possible.
        /// </summary>
        void Close();

        /// <summary>
        /// Provides a synchronous action call method, to make sure the code is executed on the GUI thread
        /// </summary>
        /// <seealso cref="System.Windows.Forms.Control.Invoke(System.Action)"/>
        /// <param name="startupAction">The action to be performed </param>
        void Invoke(Action startupAction);

        /// <summary>
        /// Provides a reference to the underlying Form
        /// </summary>
        Form Form { get; }
    }
}
