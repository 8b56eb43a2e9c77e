using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrowserControls;

namespace calnera.shareui.tools.actions
{
    /// <summary>The tool bar of a tool's actions, shown in the options bar above the viewer.</summary>
    public class ActionToolbarControl : UserControl
    {
        public ActionToolbarControl()
        {
            ToolStrip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden };
            Controls.Add(ToolStrip);
        }

        public ToolStrip ToolStrip { get; }

        /// <summary>The help topic of the tool.</summary>
        public int ContextHelpId { get; set; }

        internal List<IToolAction> Actions { get; } = new List<IToolAction>();

        /// <summary>The label in front of the actions naming what the tool works on (the trace tool, 086).</summary>
        public string EditTargetText
        {
            get => m_editTarget.Text;
            set { m_editTarget.Text = value; if (!ToolStrip.Items.Contains(m_editTarget)) ToolStrip.Items.Insert(0, m_editTarget); }
        }

        private readonly ToolStripLabel m_editTarget = new ToolStripLabel();

        /// <summary>Brings the state, checks and values of the items up to date with their actions.</summary>
        public void RefreshItems()
        {
            foreach (ToolStripItem item in ToolStrip.Items)
                ActionUiBuilder.RefreshItem(item);
        }
    }

    /// <summary>
    /// Builds the tool bar and the context menu of a tool from its actions, grouped by the given
    /// categories in their order and by priority within a category, and runs the actions of
    /// shortcut keys.
    /// </summary>
    public static class ActionUiBuilder
    {
        public static ActionToolbarControl CreateActionToolbar(IToolAction[] actions, ActionCategory[] categories, bool showCategoryLabels)
        {
            ActionToolbarControl toolbar = new ActionToolbarControl();
            UpdateActionToolbar(toolbar, actions, categories, showCategoryLabels);
            return toolbar;
        }

        public static void UpdateActionToolbar(ActionToolbarControl toolbar, IToolAction[] actions, ActionCategory[] categories, bool showCategoryLabels)
        {
            foreach (IToolAction action in toolbar.Actions)
                action.RefreshVisuals -= OnRefreshToolbar(toolbar);
            toolbar.Actions.Clear();
            toolbar.ToolStrip.Items.Clear();
            foreach (ActionCategory category in categories)
            {
                IToolAction[] group = Group(actions, category, a => a.ShowInToolbar && !IsHidden(a));
                if (group.Length == 0)
                    continue;
                if (toolbar.ToolStrip.Items.Count > 0)
                    toolbar.ToolStrip.Items.Add(new ToolStripSeparator());
                if (showCategoryLabels && category.LabelVisibility == LabelVisibility.Visible)
                    toolbar.ToolStrip.Items.Add(new ToolStripLabel(category.Name));
                foreach (IToolAction action in group)
                {
                    toolbar.ToolStrip.Items.Add(CreateToolbarItem(action, toolbar));
                    toolbar.Actions.Add(action);
                    action.RefreshVisuals += OnRefreshToolbar(toolbar);
                }
            }
            toolbar.RefreshItems();
        }

        private static readonly HashSet<ToolStripComboBox> s_updating = new HashSet<ToolStripComboBox>();

        private static readonly Dictionary<ActionToolbarControl, EventHandler> s_refreshHandlers = new Dictionary<ActionToolbarControl, EventHandler>();

        private static EventHandler OnRefreshToolbar(ActionToolbarControl toolbar)
        {
            lock (s_refreshHandlers)
            {
                if (!s_refreshHandlers.TryGetValue(toolbar, out EventHandler handler))
                {
                    handler = (s, e) => toolbar.RefreshItems();
                    s_refreshHandlers[toolbar] = handler;
                    toolbar.Disposed += (s, e) => { lock (s_refreshHandlers) s_refreshHandlers.Remove(toolbar); };
                }
                return handler;
            }
        }

        public static ContextMenuStrip CreateMenu(IToolAction[] actions, ActionCategory[] categories)
        {
            return CreateMenu(actions, categories, false, true);
        }

        /// <summary>
        /// The context menu of the actions; null when no action is shown in it.
        /// </summary>
        public static ContextMenuStrip CreateMenu(IToolAction[] actions, ActionCategory[] categories, bool hideDisabledItems, bool showCategoryHeaders)
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            foreach (ActionCategory category in categories)
            {
                IToolAction[] group = Group(actions, category, a => a.ShowInContextMenu && !IsHidden(a) && (!hideDisabledItems || a.Enabled));
                if (group.Length == 0)
                    continue;
                if (showCategoryHeaders && category.LabelVisibility == LabelVisibility.Visible)
                    menu.Items.Add(new ToolStripMenuCategory(category.Name));
                else if (menu.Items.Count > 0)
                    menu.Items.Add(new ToolStripSeparator());
                foreach (IToolAction action in group)
                    AddMenuItems(menu.Items, action);
            }
            if (menu.Items.Count == 0)
            {
                menu.Dispose();
                return null;
            }
            return menu;
        }

        /// <summary>
        /// Runs the enabled, shown action whose shortcut is the key (a choice's own shortcut picks
        /// that choice). Returns whether an action took the key.
        /// </summary>
        public static bool HandleShortcuts(IToolAction[] actions, Keys keyCode, Keys modifiers)
        {
            Keys keys = keyCode | modifiers;
            if (keyCode == Keys.None)
                return false;
            foreach (IToolAction action in actions.Where(a => a.Enabled && !IsHidden(a)))
            {
                if (action.ShortcutKeys == keys)
                {
                    return action.RunAction();
                }
                if (action is ChoiceBasedAction choices && action is ValueBasedAction<int> value)
                {
                    foreach (int choice in choices.Choices)
                    {
                        if (choices.ShortcutKeyOfChoice(choice) == keys)
                        {
                            value.Value = choice;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static IToolAction[] Group(IToolAction[] actions, ActionCategory category, Func<IToolAction, bool> shown)
        {
            return actions.Where(a => a.Category == category && shown(a)).OrderByDescending(a => a.Priority).ToArray();
        }

        private static bool IsHidden(IToolAction action)
        {
            if (action.Hidden)
                return true;
            return action is ChoiceBasedAction choices && choices.HiddenIfSingleChoice && choices.Choices.Length <= 1;
        }

        private static string TextOf(IToolAction action)
        {
            return action.ShortcutKeys == Keys.None ? action.Tooltip : action.Tooltip + " (" + action.ShortcutKeys + ")";
        }

        private static ToolStripItem CreateToolbarItem(IToolAction action, ActionToolbarControl toolbar)
        {
            ToolStripItem item;
            if (action is AppInformation)
            {
                item = new ToolStripLabel(action.Label, action.Icon);
            }
            else if (action is LazyCallbackAction lazy)
            {
                ToolStripDropDownButton button = new ToolStripDropDownButton(action.Label, action.Icon);
                button.DropDownOpening += (s, e) => lazy.UpdateItems(button.DropDownItems);
                button.DropDownItems.Add(new ToolStripMenuItem());
                item = button;
            }
            else if (action is ChoiceBasedAction choices && action is ValueBasedAction<int> choiceValue)
            {
                ToolStripComboBox combo = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                combo.SelectedIndexChanged += (s, e) =>
                {
                    if (s_updating.Contains(combo))
                        return;
                    if (combo.SelectedItem is ChoiceItem selected && selected.Choice != choiceValue.Value)
                        choiceValue.Value = selected.Choice;
                };
                item = combo;
            }
            else if (action is ToolModelIntegerOption integer)
            {
                NumericUpDown upDown = new NumericUpDown { Width = 60 };
                upDown.ValueChanged += (s, e) =>
                {
                    if ((int)upDown.Value != integer.Value)
                        integer.Value = (int)upDown.Value;
                };
                item = new ToolStripControlHost(upDown);
            }
            else
            {
                ToolStripButton button = new ToolStripButton(action.Label, action.Icon);
                button.DisplayStyle = action.Icon != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
                button.Click += (s, e) =>
                {
                    action.RunAction();
                    toolbar.RefreshItems();
                };
                item = button;
            }
            item.ToolTipText = TextOf(action) ?? action.Label;
            item.Tag = action;
            return item;
        }

        internal static void RefreshItem(ToolStripItem item)
        {
            IToolAction action = item.Tag as IToolAction;
            if (action == null)
                return;
            item.Enabled = action.Enabled;
            if (item is ToolStripButton button)
            {
                button.Text = action.Label;
                button.Image = action.Icon;
                if (action is ValueBasedAction<bool> toggle)
                    button.Checked = toggle.Value;
                else
                    button.Checked = IsCheckedMode(action);
            }
            else if (item is ToolStripLabel label)
            {
                label.Text = action.Label;
                label.Image = action.Icon;
            }
            else if (item is ToolStripComboBox combo && action is ChoiceBasedAction choices && action is ValueBasedAction<int> value)
            {
                s_updating.Add(combo);
                combo.Items.Clear();
                IEnumerable<ChoiceItem> items = choices.Choices.Select(c => new ChoiceItem(c, choices.NameOfChoice(c)));
                if (action is ToolModelChoiceOption option && option.SortedByName)
                    items = items.OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase);
                foreach (ChoiceItem choice in items)
                {
                    combo.Items.Add(choice);
                    if (choice.Choice == value.Value)
                        combo.SelectedItem = choice;
                }
                s_updating.Remove(combo);
            }
            else if (item is ToolStripControlHost host && host.Control is NumericUpDown upDown && action is ToolModelIntegerOption integer)
            {
                upDown.Minimum = integer.Min;
                upDown.Maximum = integer.Max;
                upDown.Increment = integer.Increment;
                upDown.Value = Math.Max(integer.Min, Math.Min(integer.Max, integer.Value));
            }
        }

        private static bool IsCheckedMode(IToolAction action)
        {
            Type type = action.GetType();
            while (type != null)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ToolModeAction<>))
                    return (bool)type.GetProperty("Checked").GetValue(action);
                type = type.BaseType;
            }
            return false;
        }

        private static void AddMenuItems(ToolStripItemCollection items, IToolAction action)
        {
            if (action is AppInformation)
            {
                items.Add(new ToolStripMenuItem(action.Label, action.Icon) { Enabled = false });
                return;
            }
            if (action is LazyCallbackAction lazy)
            {
                ToolStripMenuItem parent = new ToolStripMenuItem(action.Label, action.Icon) { Enabled = action.Enabled };
                lazy.UpdateItems(parent.DropDownItems);
                items.Add(parent);
                return;
            }
            if (action is ChoiceBasedAction choices && action is ValueBasedAction<int> value)
            {
                ToolStripMenuItem parent = new ToolStripMenuItem(action.Label, action.Icon) { Enabled = action.Enabled };
                ToolStripItemCollection target = choices.UiElementHint == ChoiceUiElementHint.ListBox ? items : parent.DropDownItems;
                foreach (int choice in choices.Choices)
                {
                    int chosen = choice;
                    ToolStripMenuItem entry = new ToolStripMenuItem(choices.NameOfChoice(choice), choices.IconOfChoice(choice))
                    {
                        Checked = value.Value == choice,
                        Enabled = action.Enabled,
                        ShortcutKeyDisplayString = choices.ShortcutKeyOfChoice(choice) == Keys.None ? null : choices.ShortcutKeyOfChoice(choice).ToString(),
                    };
                    entry.Click += (s, e) => value.Value = chosen;
                    target.Add(entry);
                }
                if (target == parent.DropDownItems)
                    items.Add(parent);
                return;
            }
            ToolStripMenuItem item = new ToolStripMenuItem(action.Label, action.Icon)
            {
                Enabled = action.Enabled,
                ToolTipText = action.Tooltip,
                ShortcutKeyDisplayString = action.ShortcutKeys == Keys.None ? null : action.ShortcutKeys.ToString(),
                Checked = action is ValueBasedAction<bool> toggle ? toggle.Value : IsCheckedMode(action),
            };
            item.Click += (s, e) => action.RunAction();
            items.Add(item);
        }

        private class ChoiceItem
        {
            public ChoiceItem(int choice, string name)
            {
                Choice = choice;
                Name = name;
            }

            public int Choice { get; }

            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
