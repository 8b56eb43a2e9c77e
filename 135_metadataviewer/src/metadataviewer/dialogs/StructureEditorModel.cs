/*
 * View model that lists the channels, time points and planes of the selected image set and
 * provides the commands that change them. The editor binds to the observable lists, which are
 * rebuilt from the document image with the selected image set's ScopeId. Each command's
 * can-execute check combines the selection it is passed with IsModificationAllowed. Its execute
 * method shows a dialog or confirmation and then hands a command object to Browser.ExecuteCommand,
 * or runs a time action directly. Document events subscribed in SetDocument refresh the lists for
 * the shown image, and the selected time point decides which planes are listed.
 */
using calnera;
using calnera.browser;
using calnera.browser.commands;
using calnera.browser.labelprovider;
using calnera.ImageAbstraction;
using calnera.units;
using infoview.commands;
using metadataviewer.actions;
using metadataviewer.dialogs;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Vision.Wpf.Controls;

namespace metadataviewer.dialogs
{
    class StructureEditorModel : DocumentViewModel
    {
        public StructureEditorModel()
        {
            CreateEditorCommands();
        }

        /// <summary>
        /// These are ObservableCollections, so bound lists follow the Clear, Add and index
        /// assignments made by the Update and Refresh methods.
        /// </summary>
        IList<ChannelDescriptor> m_channels = new ObservableCollection<ChannelDescriptor>();
        public IList<ChannelDescriptor> Channels => m_channels;

        IList<TimepointDescriptor> m_timepoints = new ObservableCollection<TimepointDescriptor>();
        public IList<TimepointDescriptor> Timepoints => m_timepoints;

        TimepointDescriptor m_selectedTimepoint;
        /// <summary>
        /// Assigning the same reference does nothing. A new value rebuilds the planes and raises
        /// notifications. UpdateTimepoints writes the field directly, so clamping there skips this
        /// path.
        /// </summary>
        public TimepointDescriptor SelectedTimepoint
        {
            get { return m_selectedTimepoint; }
            set
            {
                if (m_selectedTimepoint != value)
                {
                    m_selectedTimepoint = value;
                    OnSelectedTimepointChanged();
                }
            }
        }

        IList<PlaneDescriptor> m_planes = new ObservableCollection<PlaneDescriptor>();
        public IList<PlaneDescriptor> Planes => m_planes;

        /// <summary>
        /// Shows the zero-based T as one-based. For example, T=2 gives "Planes (T=3)". The header
        /// is re-notified from OnSelectedTimepointChanged.
        /// </summary>
        public string PlanesHeader
        {
            get
            {
                var selectedTimepoint = this.m_selectedTimepoint;
                return (selectedTimepoint != null) ? $"Planes (T={selectedTimepoint.T+1})" : "Planes";
            }
        }

        #region Command definition

        /// <summary>
        /// Runs from the constructor, so the command properties are set before the view reads them
        /// in OnInitialized. Set Time and Set Time Interval only need a selected time point and do
        /// not check IsModificationAllowed.
        /// </summary>
        void CreateEditorCommands()
        {
            this.RenameChannelCmd = new RelayCommand(RenameChannel, CanRenameChannel);
            this.RemoveChannelCmd = new RelayCommand(RemoveChannel, CanRemoveChannel);
            this.InsertTimepointsCmd = new RelayCommand(InsertTimepoints, CanInsertTimepoint);
            this.RemoveTimepointsCmd = new RelayCommand(RemoveTimepoints, CanRemoveTimepoint);
            this.SetTimeCmd = new RelayCommand(SetTime, HasAny<TimepointDescriptor>);
            this.SetTimeIntervalCmd = new RelayCommand(SetTimeInterval, HasAny<TimepointDescriptor>);
            this.InsertPlanesCmd = new RelayCommand(InsertPlanes, CanInsertPlane);
            this.RemovePlanesCmd = new RelayCommand(RemovePlanes, CanRemovePlane);
        }

        public ICommand RenameChannelCmd { get; private set; }
        public ICommand RemoveChannelCmd { get; private set; }

        public ICommand RemoveTimepointsCmd { get; private set; }
        public ICommand InsertTimepointsCmd { get; private set; }

        public ICommand SetTimeCmd { get; private set; }
        public ICommand SetTimeIntervalCmd { get; private set; }

        public ICommand RemovePlanesCmd { get; private set; }
        public ICommand InsertPlanesCmd { get; private set; }

        /// <summary>
        /// The parameter is whatever the view bound, normally a list box's SelectedItems. Rename
        /// needs exactly one channel. Inserting time points needs no selection, and inserting
        /// planes needs the model's selected time point rather than the parameter.
        /// </summary>
        bool CanRenameChannel(object parameter) => HasSingle<ChannelDescriptor>(parameter) && IsModificationAllowed(Modifications.Metadata);
        bool CanRemoveChannel(object parameter) => HasAny<ChannelDescriptor>(parameter) && IsModificationAllowed(Modifications.SizeC);
        bool CanInsertTimepoint(object parameter) => IsModificationAllowed(Modifications.SizeT);
        bool CanRemoveTimepoint(object parameter) => HasAny<TimepointDescriptor>(parameter) && IsModificationAllowed(Modifications.SizeT);
        bool CanInsertPlane(object parameter) => HasTimepointSelected() && IsModificationAllowed(Modifications.SizeZ);
        bool CanRemovePlane(object parameter) => HasAny<PlaneDescriptor>(parameter) && IsModificationAllowed(Modifications.SizeZ);

        /// <summary>
        /// Only the first selected channel is renamed, and the dialog starts with its current
        /// label. A result other than OK leaves the document unchanged.
        /// </summary>
        void RenameChannel(object parameter)
        {
            var channels = GetSelection<ChannelDescriptor>(parameter).ToArray();

            if (channels.Length == 0)
                return;

            var dlg = new calnera.browser.RenameDialog();
            dlg.Name = channels[0].Label;
            dlg.WhatToRename = "Channel";

            if (BrowserUI.WindowManager.showDialog(dlg, null) != System.Windows.Forms.DialogResult.OK)
                return;

            var image = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);
            var command = new RenameChannelCommand(m_document, image, channels[0].ChannelIndex, dlg.Name);

            Browser.ExecuteCommand(command);
        }

        void RemoveChannel(object parameter)
        {
            var channels = GetSelection<ChannelDescriptor>(parameter).ToArray();

            if (channels.Length == 0)
                return;

            // The SortedSet drops repeated indices and orders them ascending. For example,
            // selecting channel 4 and then channel 1 gives {1, 4}.
            var indices = new SortedSet<int>(channels.Select(x => x.ChannelIndex));
            
            if (MessageBox.Show("Are you sure you want to delete the selected channel(s)?", "Delete Channel(s)", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            var image = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);
            var command = new DeleteChannelsCommand(m_document, image, indices.ToArray());

            Browser.ExecuteCommand(command);
        }

        /// <summary>
        /// The dialog works in one-based positions. The default is the first selected time point's
        /// number, or 1 if none is selected. MaxPosition allows appending after the last time
        /// point. MaxCount keeps the total at most 1,000,000: 10 time points allow 999,990 more,
        /// and Math.Max stops the limit from going negative.
        /// </summary>
        void InsertTimepoints(object parameter)
        {
            if (m_selectedScope == null)
                return;

            var timepoint = GetSelection<TimepointDescriptor>(parameter).FirstOrDefault();
            var image = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);
            var timepointCount = image.Bounds.SizeT;

            var insertItemModel = new InsertItemModel
            {
                Count = 1,
                Position = timepoint != null ? timepoint.T + 1 : 1,
                MaxPosition = timepointCount + 1,
                MaxCount = Math.Max(0, 1000000 - timepointCount),
            };

            var dlg = new InsertTimepointDialog { DataContext = insertItemModel };

            // ShowDialog returns a nullable bool, and a null result is treated as a cancel.
            if (!BrowserUI.WindowManager.ShowDialog(dlg).GetValueOrDefault())
                return;

            // Position - 1 turns the one-based position back into a zero-based index. For example,
            // selecting T=3 gives Position 4 and index 3.
            var command = new InsertFramesCommand(m_document, image, insertItemModel.Position - 1, insertItemModel.Count) { FillTimepoints = true };

            Browser.ExecuteCommand(command);
        }

        /// <summary>
        /// All selected time points are passed to one command as their zero-based T indices, after
        /// the user confirms.
        /// </summary>
        void RemoveTimepoints(object parameter)
        {
            var timepoints = GetSelection<TimepointDescriptor>(parameter).ToArray();
            
            if (timepoints.Length == 0)
                return;
            
            if (MessageBox.Show("Are you sure you want to delete the selected time point(s)?", "Delete Time Point(s)", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;
            
            var image = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);
            var command = new RemoveFrameRangeCommand(m_document, image, timepoints.Select(x => x.T));
            
            Browser.ExecuteCommand(command);
        }

        /// <summary>
        /// Works like InsertTimepoints, but on the planes of the selected time point. The plane
        /// count comes from GetSizeZ for that T, and the command is also given the image's 2D
        /// bounds.
        /// </summary>
        void InsertPlanes(object parameter)
        {
            if (m_selectedScope == null || m_selectedTimepoint == null)
                return;

            var plane = GetSelection<PlaneDescriptor>(parameter).FirstOrDefault();
            var image = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);
            var planeCount = image.GetSizeZ(m_selectedTimepoint.T);

            var insertItemModel = new InsertItemModel
            {
                Count = 1,
                Position = plane != null ? plane.Z + 1 : 1,
                MaxPosition = planeCount + 1,
                MaxCount = Math.Max(0, 1000000 - planeCount),
            };

            var dlg = new InsertPlanesDialog { DataContext = insertItemModel };

            if (!BrowserUI.WindowManager.ShowDialog(dlg).GetValueOrDefault())
                return;

            var command = new InsertPlanesCommand(m_document, image, m_selectedTimepoint.T, insertItemModel.Position - 1, insertItemModel.Count, image.Bounds.Bounds2D);

            Browser.ExecuteCommand(command);
        }

        /// <summary>
        /// Removes planes only from the selected time point. The selection is checked first, then
        /// the scope and time point, and only then is the user asked to confirm.
        /// </summary>
        void RemovePlanes(object parameter)
        {
            var planes = GetSelection<PlaneDescriptor>(parameter).ToArray();

            if (planes.Length == 0)
                return;

            if (m_selectedScope == null || m_selectedTimepoint == null)
                return;

            if (MessageBox.Show("Are you sure you want to delete the selected plane(s)?", "Delete Plane(s)", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK)
                return;


            var image = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);
            var command = new RemovePlaneRangeCommand(m_document, image, m_selectedTimepoint.T, planes.Select(x => x.Z));
            Browser.ExecuteCommand(command);
        }

        /// <summary>
        /// Unlike the structural edits, this runs SetFrameTimeAction directly with the selected T
        /// indices instead of going through Browser.ExecuteCommand.
        /// </summary>
        void SetTime(object parameter)
        {
            var timepoints = GetSelection<TimepointDescriptor>(parameter).ToArray();

            if (timepoints.Length == 0)
                return;

            var image = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);
            var framesToChangeTime = timepoints.Select(x => x.T).ToList();

            var command = new SetFrameTimeAction();
            command.Run(m_document, image, framesToChangeTime);
        }

        /// <summary>
        /// Same flow as SetTime, but runs SetFrameIntervalAction.
        /// </summary>
        void SetTimeInterval(object parameter)
        {
            var timepoints = GetSelection<TimepointDescriptor>(parameter).ToList();

            if (timepoints.Count == 0)
                return;

            var image = m_document.ImageContainer.GetImage(SelectedImageset.ScopeId);
            var framesToChangeTime = timepoints.Select(x => x.T).ToList();

            var command = new SetFrameIntervalAction();
            command.Run(m_document, image, framesToChangeTime);
        }

        /// <summary>
        /// A single item of type T is wrapped in a one-element array. An IList is filtered with
        /// OfType, so items of other types are skipped. Any other parameter, including null, gives
        /// null rather than an empty sequence.
        /// </summary>
        static IEnumerable<T> GetSelection<T>(object parameter)
        {
            if (parameter is T)
            {
                var value = (T)parameter;
                return new T[] { value };
            }

            if (parameter is IList list)
                return list.OfType<T>();

            return null;
        }

        /// <summary>
        /// A single T-typed item counts as one. A list must hold exactly one element of type T,
        /// whatever else it contains.
        /// </summary>
        static bool HasSingle<T>(object parameter)
        {
            if (parameter is T)
            {
                _ = (T)parameter;
                return true;
            }

            return parameter is IList list && list.OfType<T>().Count() == 1;
        }

        static bool HasAny<T>(object parameter)
        {
            if (parameter is T)
            {
                _ = (T)parameter;
                return true;
            }

            return parameter is IList list && list.OfType<T>().Any();
        }
        #endregion

        /// <summary>
        /// Reads the property, which holds the same value as m_selectedTimepoint.
        /// </summary>
        bool HasTimepointSelected() => SelectedTimepoint != null;


        /// <summary>
        /// Handlers are removed from the previous document before the base call replaces
        /// m_document, and are added to the new one afterwards. Without the removal, the previous
        /// document's events would keep refreshing this model. The m_document read after the base
        /// call is the new document.
        /// </summary>
        public override void SetDocument(Document document)
        {
            if (m_document != null)
            {
                m_document.ChannelNameChanged -= HandleChannelNameChanged;
                m_document.StructureChanged -= HandleDocumentStructureChanged;
                m_document.FrameTimeChanged -= HandleFrameTimeChanged;
            }

            base.SetDocument(document);

            if (m_document != null)
            {
                m_document.ChannelNameChanged += HandleChannelNameChanged;
                m_document.StructureChanged += HandleDocumentStructureChanged;
                m_document.FrameTimeChanged += HandleFrameTimeChanged;
            }
        }

        /// <summary>
        /// Channels and time points are rebuilt first, so the choice below sees the new image set.
        /// If no time point is selected, the one at the viewer's current tick is picked when it is
        /// in range, otherwise the first one (null if the list is empty). For example, tick 3 with
        /// 10 time points selects "Time Point 4", and tick 12 falls back to the first. Picking
        /// through the property also rebuilds the planes.
        /// </summary>
        protected override void OnSelectedScopeChanged()
        {
            UpdateChannels();
            UpdateTimepoints();

            if (SelectedTimepoint == null)
            {
                uint? tick = m_viewerContext?.getStackViewModel()?.getTick();
                if (tick.HasValue && tick.Value < Timepoints.Count)
                {
                    SelectedTimepoint = Timepoints[(int)tick.Value];
                }
                else
                {
                    SelectedTimepoint = Timepoints.FirstOrDefault();
                }
            }

            base.OnSelectedScopeChanged();
        }

        /// <summary>
        /// The planes are rebuilt before the notifications, so the header and the selection binding
        /// update along with the new plane list.
        /// </summary>
        protected virtual void OnSelectedTimepointChanged()
        {
            UpdatePlanes();
            OnPropertyChanged("PlanesHeader");
            OnPropertyChanged("SelectedTimepoint");
        }

        /// <summary>
        /// Events for other images, or when no image set is selected, are ignored. The rebuild goes
        /// through BrowserUI.RunUI rather than changing the bound list in the handler itself.
        /// </summary>
        void HandleFrameTimeChanged(object sender, ScopeEventArgs e)
        {
            if (e.Image == null || m_selectedScope == null || e.Image.Id != m_selectedScope.ScopeId)
                return;

            BrowserUI.RunUI(UpdateTimepoints);
        }

        /// <summary>
        /// Only labels change here, so RefreshChannels replaces entries in place instead of
        /// rebuilding the list.
        /// </summary>
        void HandleChannelNameChanged(object sender, ChannelNameEventArgs e)
        {
            if (e.Image == null || m_selectedScope == null || e.Image.Id != m_selectedScope.ScopeId)
                return;

            BrowserUI.RunUI(RefreshChannels);
        }

        /// <summary>
        /// One event can carry several change flags. Each matching list is rebuilt in a separate
        /// RunUI call, in the order channels, time points, planes.
        /// </summary>
        void HandleDocumentStructureChanged(object sender, DocumentStructureChangedEventArgs e)
        {
            if (e.Image == null || m_selectedScope == null || e.Image.Id != m_selectedScope.ScopeId)
                return;

            if (e.IsChannelChange)
                BrowserUI.RunUI(UpdateChannels);

            if (e.IsFrameChange)
                BrowserUI.RunUI(UpdateTimepoints);

            if (e.IsPlaneChange)
                BrowserUI.RunUI(UpdatePlanes);
        }

        /// <summary>
        /// The list is cleared before the guard, so without a document or image set it stays empty
        /// instead of showing the previous image's channels.
        /// </summary>
        void UpdateChannels()
        {
            m_channels.Clear();

            var scope = this.SelectedImageset;
            if (m_document == null || scope == null)
                return;

            foreach (var channel in ChannelLabelProvider.GetChannelDescriptors(m_document.ImageContainer.GetImage(scope.ScopeId)))
            {
                m_channels.Add(channel);
            }
        }

        /// <summary>
        /// Walks the entries already in the list and compares each with the new descriptor at the
        /// same index. Only entries whose label changed are assigned, so the others keep their
        /// identity in the bound list.
        /// </summary>
        void RefreshChannels()
        {
            var scope = this.SelectedImageset;
            if (m_document == null || scope == null)
                return;

            var channels = ChannelLabelProvider.GetChannelDescriptors(m_document.ImageContainer.GetImage(scope.ScopeId));
            for (int i = 0; i < m_channels.Count; ++i)
            {
                if (m_channels[i].Label != channels[i].Label)
                    m_channels[i] = channels[i];
            }
        }

        /// <summary>
        /// Each entry keeps its zero-based index in T and a one-based label. For example, i=0 is
        /// "Time Point 1". Time is DeltaT formatted by TickLabelProvider.FormatRelative.
        /// </summary>
        void UpdateTimepoints()
        {
            m_timepoints.Clear();

            var scope = this.SelectedImageset;
            if (m_document == null || scope == null)
                return;

            var image = m_document.ImageContainer.GetImage(scope.ScopeId);
            var count = image.Bounds.SizeT;

            for (int i = 0; i < count; i++)
            {
                var deltaT = image.GetTime(i);

                var timepoint = new TimepointDescriptor
                {
                    T = i,
                    DeltaT = deltaT,
                    Label = $"Time Point {i + 1}",
                    Time= TickLabelProvider.FormatRelative(deltaT),
                };

                m_timepoints.Add(timepoint);
            }

            // Clamps the selection to the new range through the field, so neither
            // OnSelectedTimepointChanged nor a notification runs. For example, with T=7 and 5
            // frames left the selection becomes T=4. If no frames are left, the selection becomes
            // null.
            if (m_selectedTimepoint != null)
            {
                var t = Math.Max(0, Math.Min(m_selectedTimepoint.T, count - 1));
                m_selectedTimepoint = count > 0 ? m_timepoints[t] : null;
            }
        }

        /// <summary>
        /// The selected T is checked against the image's current SizeT because the selection can be
        /// stale after frames were removed. Planes carry only their Z index, from 0 to countZ - 1.
        /// </summary>
        void UpdatePlanes()
        {
            m_planes.Clear();

            var scope = this.SelectedImageset;
            if (m_document == null || scope == null)
                return;

            var timepoint = m_selectedTimepoint;
            if (timepoint == null)
                return;

            var image = m_document.ImageContainer.GetImage(scope.ScopeId);
            var count = image.Bounds.SizeT;

            if (timepoint.T < 0 || timepoint.T >= count)
                return;

            var countZ = image.GetSizeZ(timepoint.T);

            for (int i = 0; i < countZ; i++)
            {
                m_planes.Add(new PlaneDescriptor { Z = i });
            }
        }
    }

    /// <summary>
    /// T is the zero-based frame index used by the commands. DeltaT is the raw time from GetTime,
    /// and Time is its formatted text.
    /// </summary>
    class TimepointDescriptor
    {
        public int T { get; set; }
        public TimeSpan DeltaT { get; set; }

        public String Label { get; set; }
        public String Time { get; set; }


        /// <summary>
        /// Returns Label, so a list showing this item without a template displays "Time Point n".
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
    }
}
