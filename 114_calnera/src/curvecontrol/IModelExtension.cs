using System;
using System.Windows.Forms;

namespace calnera.curvecontrol
{
    /// <summary>
    /// Defines required members for model extension
    /// </summary>
    public interface IModelExtension
    {
        /// <summary>
        /// Draws the extension.
        /// </summary>
        /// <param name="e">The <see cref="PaintEventArgs"/> instance containing the event data.</param>
        void PaintExtension(PaintEventArgs e);

        /// <summary>
        /// Gets or sets the base control.
        /// </summary>
        MultiCurveModel Base
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IModelExtension"/> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        Boolean Active
        {
            get;
            set;
        }

        /// <summary>
        /// Raised with ModelChangedEventArgs to report changes to the model.
        /// </summary>
        event EventHandler<ModelChangedEventArgs> ModelChanged;
    }

}
