/*
 * Lets a ToolStripButton take part in Windows Forms data binding by implementing
 * IBindableComponent. The bindings collection and binding context are created on first access. The
 * binding context can also be replaced.
 */
using System.Windows.Forms;

namespace calnera.eveviewer.tools;

internal class ToolStripBindableButton : ToolStripButton, IBindableComponent
{
    private System.Windows.Forms.ControlBindingsCollection dataBindings;
    private System.Windows.Forms.BindingContext bindingContext;

    public System.Windows.Forms.ControlBindingsCollection DataBindings
    {
        get
        {
            // The collection is created on first use with this button as its owner.
            if (this.dataBindings == null)
            {
                this.dataBindings = new System.Windows.Forms.ControlBindingsCollection(this);
            }

            return this.dataBindings;
        }
    }

    public System.Windows.Forms.BindingContext BindingContext
    {
        get
        {
            if (this.bindingContext == null)
            {
                this.bindingContext = new System.Windows.Forms.BindingContext();
            }

            return this.bindingContext;
        }
        set { this.bindingContext = value; }
    }
}
