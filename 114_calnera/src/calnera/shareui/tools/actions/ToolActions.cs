using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace calnera.shareui.tools.actions
{
    /// <summary>
    /// One action of a tool: a button of its tool bar, an entry of its context menu and a
    /// shortcut key. The action works on its tool through <see cref="Context"/>.
    /// </summary>
    public interface IToolAction
    {
        IActionContext Context { get; }

        string Label { get; }

        string Tooltip { get; }

        Image Icon { get; }

        ActionCategory Category { get; }

        /// <summary>Higher priorities come first within a category.</summary>
        int Priority { get; }

        bool Enabled { get; }

        bool Hidden { get; }

        bool ShowInToolbar { get; }

        bool ShowInContextMenu { get; }

        Keys ShortcutKeys { get; }

        /// <summary>Runs the action; returns whether it did something.</summary>
        bool RunAction();

        /// <summary>Raised when the label, icon, state or value of the action may have changed.</summary>
        event EventHandler RefreshVisuals;
    }

    public delegate void ValueChangedEventHandler(object sender, EventArgs e);

    /// <summary>An action that holds a value (an option).</summary>
    public interface ValueBasedAction<T>
    {
        T Value { get; set; }

        event ValueChangedEventHandler ValueChanged;
    }

    /// <summary>How a choice is shown.</summary>
    public enum ChoiceUiElementHint
    {
        DropDown,
        ListBox,
    }

    /// <summary>An action whose value is one of several choices.</summary>
    public interface ChoiceBasedAction
    {
        int[] Choices { get; }

        string NameOfChoice(int choice);

        Image IconOfChoice(int choice);

        Keys ShortcutKeyOfChoice(int choice);

        ChoiceUiElementHint UiElementHint { get; }

        /// <summary>Whether the action is left out while it offers a single choice only.</summary>
        bool HiddenIfSingleChoice { get; }
    }

    /// <summary>The model of a tool, whose properties the options of the tool are bound to.</summary>
    public interface IToolModel : INotifyPropertyChanged
    {
    }

    /// <summary>Base of the tool actions.</summary>
    public abstract class AbstractToolAction : IToolAction
    {
        protected AbstractToolAction(IActionContext context)
        {
            Context = context;
        }

        public IActionContext Context { get; }

        public abstract string Label { get; }

        public virtual string Tooltip => null;

        public virtual Image Icon => null;

        public virtual ActionCategory Category => ActionCategories.Edit;

        public virtual int Priority => 0;

        public virtual bool Enabled => true;

        public virtual bool Hidden => false;

        public virtual bool ShowInToolbar => true;

        public virtual bool ShowInContextMenu => true;

        public virtual Keys ShortcutKeys => Keys.None;

        public abstract bool RunAction();

        public event EventHandler RefreshVisuals;

        protected void FireRefreshVisuals()
        {
            RefreshVisuals?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>An entry that only informs (a label with an icon); running it does nothing.</summary>
    public abstract class AppInformation : AbstractToolAction
    {
        protected AppInformation(IActionContext context) : base(context)
        {
        }

        public override ActionCategory Category => ActionCategories.Application;

        /// <summary>Whether the label names the edits of the tool.</summary>
        public virtual bool UseAsEditLabel => false;

        public override bool RunAction()
        {
            return false;
        }
    }

    /// <summary>A drop-down entry whose items are made each time it opens.</summary>
    public abstract class LazyCallbackAction : AbstractToolAction
    {
        protected LazyCallbackAction(IActionContext context) : base(context)
        {
        }

        public abstract void UpdateItems(ToolStripItemCollection items);

        /// <summary>Runs the action for one of the items made by <see cref="UpdateItems"/>.</summary>
        public abstract bool RunAction(object sender, object args);

        public override bool RunAction()
        {
            return false;
        }
    }

    /// <summary>An option: an action with a value.</summary>
    public abstract class ToolOption<T> : AbstractToolAction, ValueBasedAction<T>
    {
        protected ToolOption(IActionContext context) : base(context)
        {
        }

        public override ActionCategory Category => ActionCategories.Settings;

        public abstract T Value { get; set; }

        public event ValueChangedEventHandler ValueChanged;

        protected virtual void OnValueChanged(T value)
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
            FireRefreshVisuals();
        }

        public override bool RunAction()
        {
            return true;
        }
    }

    /// <summary>An option bound to a property of the tool's model.</summary>
    public abstract class ToolModelOption<T> : ToolOption<T>
    {
        private readonly PropertyInfo m_property;

        protected ToolModelOption(IActionContext context, IToolModel model, string modelPropertyName) : base(context)
        {
            Model = model;
            ModelPropertyName = modelPropertyName;
            m_property = model?.GetType().GetProperty(modelPropertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (model != null)
                model.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == ModelPropertyName)
                        OnModelPropertyChanged(e);
                };
        }

        protected IToolModel Model { get; }

        protected string ModelPropertyName { get; }

        /// <summary>Called when the bound property changed (with no argument: when it may have).</summary>
        protected virtual void OnModelPropertyChanged(PropertyChangedEventArgs e = null)
        {
            OnValueChanged(Value);
        }

        public override T Value
        {
            get { return (T)ConvertTo(typeof(T), m_property.GetValue(Model)); }
            set { m_property.SetValue(Model, ConvertTo(m_property.PropertyType, value)); }
        }

        internal static object ConvertTo(Type type, object value)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (value is Enum)
                return Convert.ChangeType(Convert.ToInt64(value), type);
            return Convert.ChangeType(value, type);
        }
    }

    /// <summary>An on/off option bound to a boolean property of the tool's model.</summary>
    public abstract class BooleanOption : ToolModelOption<bool>
    {
        protected BooleanOption(IActionContext context, IToolModel model, string modelPropertyName) : base(context, model, modelPropertyName)
        {
        }

        /// <summary>Whether the option is on while the property is false.</summary>
        public virtual bool Inverted => false;

        public override bool Value
        {
            get { return base.Value != Inverted; }
            set { base.Value = value != Inverted; }
        }

        /// <summary>Toggles the option.</summary>
        public override bool RunAction()
        {
            Value = !Value;
            return true;
        }
    }

    /// <summary>A whole-number option bound to a property of the tool's model.</summary>
    public abstract class ToolModelIntegerOption : ToolModelOption<int>
    {
        protected ToolModelIntegerOption(IActionContext context, IToolModel model, string modelPropertyName) : base(context, model, modelPropertyName)
        {
        }

        public virtual int Min => 0;

        public virtual int Max => 100;

        public virtual int Increment => 1;
    }

    /// <summary>
    /// One mode of a tool: choosing it sets the mode property of the tool's model to
    /// <see cref="ToolMode"/>; it shows as checked while the model is in that mode.
    /// </summary>
    public abstract class ToolModeAction<T> : ToolModelOption<T>
    {
        protected ToolModeAction(IActionContext context, IToolModel model, string modelPropertyName, T mode) : base(context, model, modelPropertyName)
        {
            ToolMode = mode;
        }

        public T ToolMode { get; }

        public override ActionCategory Category => ActionCategories.Modes;

        public bool Checked => Equals(Value, ToolMode);

        public override bool RunAction()
        {
            Value = ToolMode;
            return true;
        }
    }

    /// <summary>An option whose value is one of several choices, bound to an integer property of the tool's model.</summary>
    public abstract class ToolModelChoiceOption : ToolModelOption<int>, ChoiceBasedAction
    {
        protected ToolModelChoiceOption(IActionContext context, IToolModel model, string modelPropertyName) : base(context, model, modelPropertyName)
        {
        }

        public abstract int[] Choices { get; }

        public virtual string NameOfChoice(int choice)
        {
            return choice.ToString();
        }

        public virtual Image IconOfChoice(int choice)
        {
            return null;
        }

        public virtual Keys ShortcutKeyOfChoice(int choice)
        {
            return Keys.None;
        }

        public virtual ChoiceUiElementHint UiElementHint => ChoiceUiElementHint.DropDown;

        public virtual bool HiddenIfSingleChoice => false;

        /// <summary>Whether the choices are listed by their names rather than in their order.</summary>
        public virtual bool SortedByName => false;
    }

    /// <summary>A choice among the values of an enumeration, bound to a property of that type.</summary>
    public abstract class ToolModelEnumChoiceOption<T> : ToolModelChoiceOption where T : Enum
    {
        protected ToolModelEnumChoiceOption(IActionContext context, IToolModel model, string modelPropertyName) : base(context, model, modelPropertyName)
        {
        }

        public override int[] Choices => Enum.GetValues(typeof(T)).Cast<object>().Select(Convert.ToInt32).ToArray();

        /// <summary>The description of the value, else its name.</summary>
        public override string NameOfChoice(int choice)
        {
            object value = Enum.ToObject(typeof(T), choice);
            string name = Enum.GetName(typeof(T), value);
            if (name == null)
                return choice.ToString();
            DescriptionAttribute description = typeof(T).GetField(name).GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? name;
        }
    }

    /// <summary>An option bound to a static property of a preferences class.</summary>
    public abstract class PreferenceOption<T> : ToolOption<T>
    {
        private readonly PropertyInfo m_property;

        protected PreferenceOption(IActionContext context, Type preferencesType, string preferencePropertyName) : base(context)
        {
            m_property = preferencesType.GetProperty(preferencePropertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }

        public override T Value
        {
            get { return (T)ToolModelOption<T>.ConvertTo(typeof(T), m_property.GetValue(null)); }
            set
            {
                m_property.SetValue(null, ToolModelOption<T>.ConvertTo(m_property.PropertyType, value));
                OnValueChanged(value);
            }
        }
    }

    /// <summary>An on/off option bound to a static boolean property of a preferences class.</summary>
    public abstract class BooleanPreferenceOption : PreferenceOption<bool>
    {
        protected BooleanPreferenceOption(IActionContext context, Type preferencesType, string preferencePropertyName) : base(context, preferencesType, preferencePropertyName)
        {
        }

        /// <summary>Toggles the option.</summary>
        public override bool RunAction()
        {
            Value = !Value;
            return true;
        }
    }
}
