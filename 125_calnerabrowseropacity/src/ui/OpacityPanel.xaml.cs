/*
 * Code-behind for the opacity panel, passing user actions to the OpacityPanelViewModel in
 * DataContext. The curve editor's start and end events bracket a batch of curve changes on the
 * opacity provider. The settings submenu is rebuilt with the default and custom presets each time
 * it opens, and its items apply, save or manage presets. The channel picker's context menu is
 * filled through one shared adapter.
 */
using static calnera.BrowserUI;
using calnera.shareui.controls;
using BrowserControls;
using System.Xaml.Schema;
using System.Windows;
using System.Windows.Controls;
using calnera.browser.menus;
using System.Windows.Media;
using System;
using System.Linq;
using ShareUI.Contributions.Action;

namespace calnera.browser.opacity.ui
{
    public partial class OpacityPanel
    {
        /// <summary>
        /// Reused for every opening; its viewer context and selection are reassigned each time.
        /// </summary>
        private readonly ContextMenuAdapter m_channelMenuAdapter = new ContextMenuAdapter(ActionIds.CONTEXT_MENU_CHANNEL);

        public OpacityPanel()
        {
            InitializeComponent();
        }

      
        /// <summary>
        /// Pairs with CurveEditor_EditStarted: the provider gets Begin before an edit and End after
        /// it; without a view model or provider neither call is made.
        /// </summary>
        private void CurveEditor_EditCompleted(object sender, RoutedEventArgs e)
        {
            IOpacityCurveProvider provider = (DataContext as OpacityPanelViewModel)?.OpacityProvider;
            if (provider == null)
                return;

            provider.EndOpacityCurveChanges();

        }

        private void CurveEditor_EditStarted(object sender, RoutedEventArgs e)
        {
            IOpacityCurveProvider provider = (DataContext as OpacityPanelViewModel)?.OpacityProvider;
            if (provider == null)
                return;

            provider.BeginOpacityCurveChanges();

        }
        /// <summary>
        /// Rebuilds the preset entries on each opening, so they show the provider's current lists;
        /// entries are disabled while the view model has no data, and a missing provider leaves
        /// both sections empty.
        /// </summary>
        private void settingsMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            OpacityPanelViewModel viewModel = DataContext as OpacityPanelViewModel;
            var presetProvider = viewModel?.PresetProvider;

            var items = settingsMenuItem.Items;

            int defIdx = items.IndexOf(defaultPresets);
            int cusIdx = items.IndexOf(customPresets);

            // Remove existing menu items.
            for (int i = cusIdx - 1; i > defIdx; i--) { items.RemoveAt(i); }
            // Entries are removed back to front so indices stay valid, but that moves the
            // customPresets header: with defIdx 1 and cusIdx 4, indices 3 and 2 go and the header
            // moves to 2.
            cusIdx = items.IndexOf(customPresets);
            for (int i = items.IndexOf(managePresets) - 1; i > cusIdx; i--) { items.RemoveAt(i); }

            bool isEnabled = viewModel != null && viewModel.HasData;

            AddPresets(items, defaultPresets, presetProvider?.DefaultPresets, isEnabled);
            AddPresets(items, customPresets, presetProvider?.CustomPresets, isEnabled);
        }

        /// <summary>
        /// Inserts one item per preset directly after the given header, in the provider's order,
        /// with the preset in Tag for the click handler.
        /// </summary>
        private void AddPresets(ItemCollection items, object insertAfter, System.Collections.Generic.IEnumerable<AtfPreset> presets, bool isEnabled)
        {
            if (presets == null)
                return;

            int idx = items.IndexOf(insertAfter) + 1;

            foreach (var p in presets)
            {
                items.Insert(idx++, new MenuItem()
                {
                    Header = p.Name,
                    Tag = p,
                    IsEnabled = isEnabled
                });
            }
        }

        /// <summary>
        /// Clicks on the inserted items bubble up here, so e.Source is the clicked item; items
        /// without a preset in Tag are ignored.
        /// </summary>
        private void settingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Use selected preset
            if (e.Source is MenuItem mi && mi.Tag is AtfPreset preset)
            {
                (DataContext as OpacityPanelViewModel)?.UsePreset(preset);
            }
        }

        /// <summary>
        /// Saving needs a provider, at least one selected channel and a non-empty curve. The WPF
        /// points are narrowed from double to float for the new preset, which gets a fresh Guid.
        /// </summary>
        private void SavePreset_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is OpacityPanelViewModel viewModel)
            {
                if (viewModel.PresetProvider == null || viewModel.SelectedChannels.Count == 0)
                    return;

                Point[] curvePoints = viewModel.CurvePoints;

                if (curvePoints == null || curvePoints.Length == 0)
                    return;

                AddPresetDialog dlg = new AddPresetDialog("New Preset", viewModel.PresetProvider.CustomPresets);
                if (WindowManager.showDialog(dlg) == System.Windows.Forms.DialogResult.Cancel)
                    return;

                AtfPreset newPreset = new AtfPreset()
                {
                    Id = Guid.NewGuid(),
                    Name = dlg.PresetName,
                    AllowDelete = true,
                    AllowEdit = true,
                    SamplePoints = System.Linq.Enumerable.Select(
                        curvePoints, p => new System.Drawing.PointF((float)p.X, (float)p.Y)
                        ).ToArray()
                };

                // Deleting a custom preset with the same name first makes the save replace it, as
                // the dialog warns; the name match is exact and case-sensitive.
                var oldPreset = System.Linq.Enumerable.FirstOrDefault(viewModel.PresetProvider.CustomPresets, p => p.Name == newPreset.Name);
                if(oldPreset != null)
                {
                    viewModel.PresetProvider.DeleteCustomPreset(oldPreset);
                }
                viewModel.PresetProvider.AddCustomPreset(newPreset);
            }

            e.Handled = true;
        }

        private void ManagePresets_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is OpacityPanelViewModel viewModel)
            {
                if (viewModel.PresetProvider != null)
                {
                    // Shown modally; its changes go straight to the provider and appear in the
                    // settings submenu when it next opens.
                    PresetManager manager = new PresetManager(viewModel.PresetProvider);
                    WindowManager.showDialog(manager);
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// The menu is filled only when a channel, a view model and a stack view model are all
        /// present.
        /// </summary>
        private void ChannelPicker_ContextMenuOpening(object sender, Vision.Wpf.Controls.ChannelContextMenuEventArgs e)
        {
            if (e.Channel == null)
                return;

            if (!(DataContext is OpacityPanelViewModel dataContext))
                return;

            if (dataContext.ViewerContext?.getStackViewModel() == null)
                return;

            m_channelMenuAdapter.ViewerContext = dataContext.ViewerContext;
            m_channelMenuAdapter.Selection = new ChannelModel
            {
                Channel = e.Channel.Id,
                Document = dataContext.ViewerContext.getDocument(),
                Scope = dataContext.ViewerContext.getStackViewModel().getScope()
            };

            m_channelMenuAdapter.UpdateContextMenu(sender, e.ContextMenuEventArgs);

        }


    }
}
