using System;
using System.Windows.Forms;

namespace BrowserControls
{
  /// <summary>
  /// Combo box that lists its items as accessible children with the ListItem role.
  /// </summary>
  public class ComboBoxLight : SafeComboBox
  {
    public ComboBoxLight()
    {
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
      // Clears any text selection before the enabled state changes.
      Select(0, 0);
      base.OnEnabledChanged(e);
    }

    protected override System.Windows.Forms.AccessibleObject CreateAccessibilityInstance()
    {
      // Items are exposed through a custom accessible object so accessibility tools can list them.
      return new ComboBoxLightAccessibleObject(this);
    }

    public class ComboBoxLightAccessibleObject : Control.ControlAccessibleObject
    {
      public ComboBoxLightAccessibleObject(Control ownerControl) : base(ownerControl)
      {
      }

      public ComboBoxLight Owner
      {
        get
        {
          // The cast holds because this object is only created by
          // ComboBoxLight.CreateAccessibilityInstance.
          return (ComboBoxLight)base.Owner;
        }        
      }
      /// <summary>
      /// Returns the number of children in the object
      /// </summary>
      public override int GetChildCount()
      {
        // Here we return the number of items in the list
        return Owner.Items.Count;
      }     
      /// <summary>
      /// Retrieves the object of child at the supplied index.
      /// </summary>
      public override AccessibleObject GetChild(int index)
      {
        // Return a child item at the supplied index:
        return new ComboBoxItemAccessibleObject(this, Owner.Items[index], index);
      }
      
      public override AccessibleRole Role
      {
        get
        {
          // Here we return the role of the combobox (ComboBox),
          // this lets the accessibility framwork know what kind
          // of control this is:
          return AccessibleRole.ComboBox;
        }
      }      
    }

    public class ComboBoxItemAccessibleObject : AccessibleObject
    {
      /// <summary>
      /// Reference to the actual item being accessed
      /// </summary>      
      private object item;
      /// <summary>
      /// Reference to the parent accessible object
      /// </summary>
      private ComboBoxLightAccessibleObject parent;            
      /// <summary>
      /// The index of the item in the list
      /// </summary>
      private int index;      
      /// <summary>
      /// Initialization
      /// </summary>
      internal ComboBoxItemAccessibleObject(ComboBoxLightAccessibleObject parent, object item, int index)
      {
        // The index is fixed when the object is created. If the item list changes later, this
        // object may refer to a different item.
        this.item = item;
        this.parent = parent;
        this.index = index;
      }
      /// <summary>
      /// Overrides default Role 
      /// Returns the role of this object, in this case it's a ListItem
      /// </summary>
      public override AccessibleRole Role
      {
        get
        {
          return AccessibleRole.ListItem;
        }
      }
      /// <summary>
      /// Returns the parent object
      /// </summary>
      public ComboBoxLightAccessibleObject Parent
      {
        get
        {
          return parent;
        }
      }
      /// <summary>
      /// Overrides default Value
      /// Gets or sets the value of this accessible object, this comes in handy when
      /// you have to implement a compound control such as a combo and need to
      /// compose accessibility information about the control so tools can read
      /// out data from your kind of control correctly
      /// </summary>
      public override string Value 
      {
        get
        {
          // The value reports whether this item is the current selection, not the item's text.
          if (Parent.Owner.SelectedIndex == index )
            return "Selected";
          else
            return "Not selected";
        }
        // Setting the value is ignored, since the selection changes only through DoDefaultAction
        // or Select.
        set
        {
        }
      }
      /// <summary>
      /// Overrides default Name
      /// Gets the name of the accessible object instance
      /// </summary>
      public override string Name
      {
        get
        {
          // Item text comes from ToString, so it depends on how the item type overrides it.
          return item.ToString();
        }
      }
      /// <summary>
      /// Overrides default State
      /// This returns the current state according to the enumeration AccessibleState
      /// </summary>
      public override AccessibleStates State
      {
        get
        {
          // Always reports read-only and selectable, without a Selected flag. Selection is
          // reported through Value instead.
          return  AccessibleStates.ReadOnly | 
                  AccessibleStates.Selectable;
        }
      }      
      /// <summary>
      /// Overrides default DoDefaultAction
      /// This comes in handy for example when you want mapp a command
      /// to an voicetag, when the accessibility framework asks the owner control
      /// if it supports a specific command this object will return this control if
      /// you put the logic of the actual 'handling of the request' in youre control
      /// handling this command here in this method, so if you fx have a voicecommand saying
      /// load items and the owner control of this object is a listview, this method
      /// is the right place to call .LoadItems() on the parent control 
      /// </summary>
      public override void DoDefaultAction()
      {
        // When this method is activated, just mark this
        // combobox item as selected
        Parent.Owner.SelectedIndex = index;
      }      
      /// <summary>
      /// Overrides default Selection
      /// Implements the logic when selecting an accessible object
      /// it could be an list item, where you would highlight the item
      /// </summary>
      public override void Select(AccessibleSelection flags)
      {
        // Here you can ofcourse change the selection behavior of your items
        // By using flags.
        Parent.Owner.SelectedIndex = index;      
      }
    }
  }
}
