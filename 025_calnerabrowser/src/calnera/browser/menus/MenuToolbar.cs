using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using calnera.browser.ui;

namespace calnera.browser.menus
{
    public enum MenuToolBarKind
    {
        Menu,
        primary,
        Context,
        ContextMenu,
        SelectionContextMenu,
        Statusbar,
    }

    /// <summary>
    /// A menu, tool bar or status bar being filled: its id and the context its entries act on.
    /// </summary>
    public interface IMenuToolBar
    {
        /// <summary>Unique id of this bar, e.g. "mainmenu".</summary>
        string Id { get; }

        /// <summary>The context the entries act on, e.g. the active viewer context.</summary>
        ViewerContext ViewerContext { get; }

        /// <summary>The window of the bar; may be null.</summary>
        IBrowserWindow Window { get; }

        /// <summary>The selection in the context of this bar; may be null.</summary>
        object Selection { get; }

        MenuToolBarKind Kind { get; }

        Size IconSize { get; }
    }

    /// <summary>
    /// An entry that adds its items to a bar each time the bar is filled.
    /// </summary>
    public interface IMenuToolbarEntry
    {
        string Id { get; }

        void FillMenubar(IMenuToolBar menubar, ToolStripItemCollection itemCollection);
    }

    public enum Placements
    {
        Before,
        After,
    }

    /// <summary>
    /// Where an entry goes: the id of the bar's manager and the path of menus and group in it
    /// (the last part is the group).
    /// </summary>
    public class MenuToolbarLocation
    {
        public MenuToolbarLocation(string managerId, params string[] path)
        {
            ManagerId = managerId;
            Path = path ?? new string[0];
        }

        /// <summary>A place relative to the entry with the id <paramref name="relativeTo"/>.</summary>
        public MenuToolbarLocation(string managerId, Placements placement, string relativeTo)
        {
            ManagerId = managerId;
            Path = new string[0];
            Placement = placement;
            RelativeTo = relativeTo;
        }

        public string ManagerId { get; }
        public string[] Path { get; }
        public Placements? Placement { get; }
        public string RelativeTo { get; }

        public override string ToString() => ManagerId + ":" + string.Join("/", Path);
    }

    public static class MenuEntryIds
    {
        /// <summary>Joins path parts into a menu bar path ("Objects/Edit").</summary>
        public static string Combine(params string[] parts)
        {
            return string.Join("/", parts);
        }
    }

    /// <summary>
    /// A group of entries: fills in the entries registered at its location, in registration
    /// order.
    /// </summary>
    public partial class GroupMenuManager : IMenuToolbarEntry
    {
        private readonly List<IMenuToolbarEntry> m_entries = new List<IMenuToolbarEntry>();

        public GroupMenuManager(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public IList<IMenuToolbarEntry> Entries => m_entries;

        public virtual void Add(IMenuToolbarEntry entry)
        {
            m_entries.Add(entry);
        }

        public virtual void FillMenubar(IMenuToolBar menubar, ToolStripItemCollection itemCollection)
        {
            foreach (IMenuToolbarEntry entry in m_entries.ToList())
                entry.FillMenubar(menubar, itemCollection);
        }
    }

    /// <summary>
    /// The entries of one bar (menu, context menu, status bar) by group; groups are separated.
    /// </summary>
    public partial class MenuToolbarManager : GroupMenuManager
    {
        public MenuToolbarManager(string id) : base(id)
        {
        }

        /// <summary>The group or sub-manager with the id at this level; null if none.</summary>
        public GroupMenuManager GetGroup(string id)
        {
            return Entries.OfType<GroupMenuManager>().FirstOrDefault(g => g.Id == id);
        }

        /// <summary>
        /// Adds the entry at the path below this manager: each part but the last names a group
        /// or sub-manager (created when missing); the entry goes into the last.
        /// </summary>
        public void AddAt(string[] path, IMenuToolbarEntry entry)
        {
            GroupMenuManager group = this;
            foreach (string part in path)
            {
                GroupMenuManager next = (group as MenuToolbarManager)?.GetGroup(part) ?? group.Entries.OfType<GroupMenuManager>().FirstOrDefault(g => g.Id == part);
                if (next == null)
                {
                    next = new MenuToolbarManager(part);
                    group.Add(next);
                }
                group = next;
            }
            group.Add(entry);
        }

        public override void FillMenubar(IMenuToolBar menubar, ToolStripItemCollection itemCollection)
        {
            foreach (IMenuToolbarEntry entry in Entries.ToList())
            {
                int before = itemCollection.Count;
                if (entry is GroupMenuManager && before > 0 && !(itemCollection[before - 1] is ToolStripSeparator))
                {
                    itemCollection.Add(new ToolStripSeparator());
                    entry.FillMenubar(menubar, itemCollection);
                    // A group that adds nothing leaves no separator.
                    if (itemCollection.Count == before + 1)
                        itemCollection.RemoveAt(before);
                }
                else
                {
                    entry.FillMenubar(menubar, itemCollection);
                }
            }
        }
    }

    /// <summary>
    /// The bars' managers and the entries registered for them.
    /// </summary>
    public interface IMenuToolbarRegistry
    {
        void RegisterMenuToolbarManager(MenuToolbarManager manager);

        void AddEntry(MenuToolbarLocation location, IMenuToolbarEntry entry);

        /// <summary>The manager with the id; created when none was registered.</summary>
        MenuToolbarManager GetMenuToolbarManager(string id);
    }

    /// <summary>
    /// A plug-in's extension object that contributes bar managers and entries.
    /// </summary>
    public interface IMenuToolbarProvider
    {
        void RegisterMenuToolbarManager(IMenuToolbarRegistry menuToolbarRegistry);

        void RegisterMenuToolbarEntries(IMenuToolbarRegistry menuToolbarRegistry);
    }

    public class MenuToolbarRegistry : IMenuToolbarRegistry
    {
        private readonly Dictionary<string, MenuToolbarManager> m_managers = new Dictionary<string, MenuToolbarManager>();

        public void RegisterMenuToolbarManager(MenuToolbarManager manager)
        {
            m_managers[manager.Id] = manager;
        }

        public MenuToolbarManager GetMenuToolbarManager(string id)
        {
            if (!m_managers.TryGetValue(id, out MenuToolbarManager manager))
            {
                manager = new MenuToolbarManager(id);
                m_managers[id] = manager;
            }
            return manager;
        }

        public void AddEntry(MenuToolbarLocation location, IMenuToolbarEntry entry)
        {
            MenuToolbarManager manager = GetMenuToolbarManager(location.ManagerId);
            if (location.Placement.HasValue)
            {
                int index = manager.Entries.ToList().FindIndex(e => e.Id == location.RelativeTo);
                if (index >= 0)
                {
                    manager.Entries.Insert(location.Placement == Placements.Before ? index : index + 1, entry);
                    return;
                }
            }
            manager.AddAt(location.Path, entry);
        }
    }
}
