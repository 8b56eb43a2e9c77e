/*
 * Code-behind for the structure editor, which puts commands in menus for image sets, channels,
 * time points and planes. After InitializeComponent, OnInitialized passes each command from
 * m_model to CreateCommand. CreateCommand wires the command into the given menu, into a keyboard
 * shortcut and into the context menu of its list box. Channel, time point and plane commands take
 * their list box's SelectedItems as the parameter, so each command sees whatever is selected when
 * it runs or checks whether it can run.
 */
using calnera.ImageAbstraction;
using calnera.ImageAbstraction.Sis;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using metadataviewer.actions;
using metadataviewer.dialogs;
using Vision.Wpf.Controls;
using calnera.browser;
using calnera.browser.commands;
using infoview.commands;
using Microsoft.Win32;
using calnera.browser.labelprovider;

namespace metadataviewer.dialogs
{
    /// <summary>
    /// Interaction logic for StructureEditor.xaml
    /// </summary>
    public partial class StructureEditor : System.Windows.Controls.UserControl
    {
        public StructureEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passes the viewer context to the model, which reads the current tick from it when it
        /// picks a default time point.
        /// </summary>
        public void SetViewerContext(ViewerContext viewerContext)
        {
            this.m_model.SetViewerContext(viewerContext);
        }

        /// <summary>
        /// Menu entries appear in the order of these calls. The image set commands pass no
        /// parameter. For the other lists, the parameter is the SelectedItems collection itself
        /// rather than a copy, so the command sees the current selection. The list box and menu
        /// fields used here are set up by InitializeComponent in the constructor.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            CreateCommand("Rename", this.m_model.RenameScopeCmd, this.m_scopeMenu, this.m_scopeListBox, Key.F2);
            CreateCommand("Delete Image Set", this.m_model.RemoveScopeCmd, this.m_scopeMenu, this.m_scopeListBox, Key.Delete);
            
            CreateCommand("X/Y Offset...", this.m_model.ScopeOffsetCmd, this.m_scopeMenu, this.m_scopeListBox);
            CreateCommand("Set as Default Image Set", this.m_model.DefaultScopeCmd, this.m_scopeMenu, this.m_scopeListBox);

            CreateCommand("Rename", this.m_model.RenameChannelCmd, this.m_channelMenu, this.m_channelListBox, Key.F2, this.m_channelListBox.SelectedItems);
            CreateCommand("Delete Channel(s)", this.m_model.RemoveChannelCmd, this.m_channelMenu, this.m_channelListBox, Key.Delete, this.m_channelListBox.SelectedItems);

            CreateCommand("Insert Time points(s)", this.m_model.InsertTimepointsCmd, this.m_timepointMenu, this.m_timeListBox, commandParameter: this.m_timeListBox.SelectedItems);
            CreateCommand("Delete Time points(s)", this.m_model.RemoveTimepointsCmd, this.m_timepointMenu, this.m_timeListBox, Key.Delete, this.m_timeListBox.SelectedItems);
           
            CreateCommand("Set Time...", this.m_model.SetTimeCmd, this.m_timepointMenu, this.m_timeListBox, commandParameter: this.m_timeListBox.SelectedItems);
            CreateCommand("Set Time Interval...", this.m_model.SetTimeIntervalCmd, this.m_timepointMenu, this.m_timeListBox, commandParameter: this.m_timeListBox.SelectedItems);

            CreateCommand("Insert Plane(s)", this.m_model.InsertPlanesCmd, this.m_planesMenu, this.m_planeListBox, commandParameter: this.m_planeListBox.SelectedItems);
            CreateCommand("Delete Plane(s)", this.m_model.RemovePlanesCmd, this.m_planesMenu, this.m_planeListBox, Key.Delete, this.m_planeListBox.SelectedItems);
        }

        /// <summary>
        /// Adds the command in three places that share the same command and parameter: a new entry
        /// in menu, a KeyBinding on uiElement, and an entry in uiElement's context menu. Because
        /// all three share the command, its CanExecute enables or disables all of them together.
        /// The gesture's display string for the current UI culture is shown as the entries'
        /// shortcut text. Calling this twice with the same element adds two entries.
        /// </summary>
        internal static void CreateCommand(string name, ICommand command, MenuItem menu, FrameworkElement uiElement, Key key = Key.None, object commandParameter = null)
        {
            var keyGesture = new KeyGesture(key).GetDisplayStringForCulture(CultureInfo.CurrentUICulture);

            menu.Items.Add(new MenuItem { Header = name, Command = command, CommandParameter = commandParameter, InputGestureText = keyGesture });
            uiElement.InputBindings.Add(new KeyBinding { Command = command, CommandParameter = commandParameter, Key = key });

            // The context menu is created on first use so that later calls for the same list add
            // to one shared menu.
            if (uiElement.ContextMenu == null)
            {
                uiElement.ContextMenu = new ContextMenu();
            }

            uiElement.ContextMenu.Items.Add(new MenuItem { Header = name, Command = command, CommandParameter = commandParameter, InputGestureText = keyGesture });
        }
    }
}
