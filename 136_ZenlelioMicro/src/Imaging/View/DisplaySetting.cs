/*
 * Holds the display state of a multichannel image: the channel settings, how channels are selected
 * and merged, tone mapping, lambda coding, range and threshold indicators, histogram options and
 * one viewer rotation per scene. Channels are created lazily, and every item change goes through
 * ChannelsItemPropertyChanged, which keeps the selection consistent and marks the setting
 * modified. Several mode flags interlock: turning the range indicator on, or lambda coding off,
 * stores the merge state and forces merging off, and the reverse step ORs the stored state back.
 * Loops work on CachedChannels, a snapshot taken under syncObject, and tone mapping is read and
 * written under the same lock. The state is copied by Clone, persisted by LoadFromXml and
 * SaveToXml, merged from other settings and refreshed from an image container by SynchronizeFrom.
 */
namespace Zenlelio.Micro.Imaging.View
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Linq;
  using System.Collections.Specialized;
  using System.Windows.Media.Imaging;

  using Zenlelio.Micro;
  using Zenlelio.Micro.Annotations;
  using System.Runtime.CompilerServices;
  using Zenlelio.Micro.Utilities;

  /// <summary>
  /// Defines a channel setting
  /// </summary>
  [Serializable]
  public class DisplaySetting : BindableObject, IXPersistable, IChannelDisplayInfoProvider
  {
    /// <summary>
    /// Lock for the tone mapping object and for creating and snapshotting the channel collection;
    /// the tone mapping setters release it before they raise their notifications.
    /// </summary>
    private readonly object syncObject = new object();
    /// <summary>
    /// Channels that were selected when merge mode was switched off; MergeChannels selects them
    /// again when merge mode is switched back on, and SynchronizeFrom adds newly arrived channels
    /// here while merge mode is off.
    /// </summary>
    private readonly List<ChannelSetting> mergedChannelSelection = new List<ChannelSetting>();

    /// <summary>
    /// Merging is on by default; SaveToXml writes the attribute only when merging is off, and
    /// LoadFromXml falls back to the current value, so an absent attribute means merging stays as
    /// it is.
    /// </summary>
    private bool mergeChannels = true;
    private bool showChannelColors = true;
    private bool isHistogramRangeUpdateEnabled = true;

    /// <summary>
    /// Never null: the ToneMappingSetting setter replaces a null value with a new default object.
    /// </summary>
    private ToneMappingSetting toneMapping = new ToneMappingSetting();

    /// <summary>
    /// Viewer rotations, one entry per scene.
    /// </summary>
    [NonSerialized]
    private List<double> viewerRotations = new List<double>();

    /// <summary>
    /// Reports active for any mode other than None. Assigning true always selects Enhance, so
    /// setting true while another non-None mode is active switches that mode to Enhance; assigning
    /// false selects None. The comparison and the write happen together under the lock, and the
    /// notification is raised only after a change, outside the lock.
    /// </summary>
    public bool IsToneMappingActive
    {
      get
      {
        lock(this.syncObject)
        {
          return this.toneMapping.ToneMappingMode != ToneMappingMode.None;
        }
      }

      set
      {
        var settingToSet = value ? ToneMappingMode.Enhance : ToneMappingMode.None;
        var changed      = false;

        lock(this.syncObject)
        {
          changed = !(settingToSet == this.toneMapping.ToneMappingMode);

          if(changed)
          {
            this.toneMapping.ToneMappingMode = value ? ToneMappingMode.Enhance : ToneMappingMode.None;
          }
        }

        if(changed)
        {
          this.OnPropertyChanged(nameof(IsToneMappingActive));
        }
      }
    }

    /// <summary>
    /// The getter hands out a clone, so edits to the returned object have no effect until it is
    /// assigned back. The setter keeps the object it is given and maps null to a default setting.
    /// It always raises notifications for the four properties derived from it, even when nothing
    /// changed.
    /// </summary>
    public ToneMappingSetting ToneMappingSetting
    {
      get
      {
        lock(this.syncObject)
        {
          return this.toneMapping.Clone();
        }
      }

      set
      {
        lock(this.syncObject)
        {
          this.toneMapping = value ?? new ToneMappingSetting();
        }

        this.OnPropertyChanged(nameof(this.ToneMappingSetting));
        this.OnPropertyChanged(nameof(this.IsToneMappingActive));
        this.OnPropertyChanged(nameof(this.EnhanceClipLimit));
        this.OnPropertyChanged(nameof(this.EnhanceRegionSizePercentage));
      }
    }

    /// <summary>
    /// Exact double equality decides whether a new value is stored and notified, so any difference,
    /// however small, counts. EnhanceRegionSizePercentage below follows the same pattern.
    /// </summary>
    public double EnhanceClipLimit
    {
      get
      {
        lock(this.syncObject)
        {
          return this.toneMapping.EnhanceClipLimit;
        }
      }

      set
      {
        var changed = false;

        lock(this.syncObject)
        {
          changed = !(this.toneMapping.EnhanceClipLimit == value);

          if(changed)
          {
            this.toneMapping.EnhanceClipLimit = value;
          }
        }

        if(changed)
        {
          this.OnPropertyChanged(nameof(EnhanceClipLimit));
        }
      }
    }

    public double EnhanceRegionSizePercentage
    {
      get
      {
        lock(this.syncObject)
        {
          return this.toneMapping.EnhanceRegionSizePercentage;
        }
      }

      set
      {
        var changed = false;

        lock(this.syncObject)
        {
          changed = !(this.toneMapping.EnhanceRegionSizePercentage == value);

          if(changed)
          {
            this.toneMapping.EnhanceRegionSizePercentage = value;
          }
        }

        if(changed)
        {
          this.OnPropertyChanged(nameof(EnhanceRegionSizePercentage));
        }
      }
    }

    /// <summary>
    /// Created lazily by Channels, assigned directly by SetAndConnectChannels, and may stay null;
    /// members that must not create the collection read this field instead of the property.
    /// </summary>
    private ChannelSettingCollection channels;

    public ChannelSettingCollection Channels
    {
      get
      {
        // Double-checked creation: the outer test skips the lock once the collection exists, and
        // both handlers are attached before the field is assigned, so the collection is never
        // published without its handlers.
        if(this.channels == null)
        {
          lock(this.syncObject)
          {
            if(this.channels == null)
            {
              var channels = new ChannelSettingCollection();

              channels.CollectionChanged         += this.ChannelsCollectionChanged;
              channels.CollectionItemPropertyChanged += this.ChannelsItemPropertyChanged;

              this.channels = channels;
            }
          }
        }

        return this.channels;
      }
    }

    /// <summary>
    /// Lets callers test for channels without triggering the lazy creation in Channels.
    /// </summary>
    public bool AreChannelsNull
    {
      get
      {
        return this.channels == null;
      }
    }

    private ChannelSetting selectedChannel;

    /// <summary>
    /// While true, ChannelsItemPropertyChanged returns at once; SelectRange and the handler itself
    /// set it so that their own IsSelected writes do not re-enter the selection rules.
    /// </summary>
    [NonSerialized]
    private bool lockEvents;

    private QuickColorSetup colorSetup;

    public QuickColorSetup ColorSetup
    {
      get
      {
        // The default mode is computed once, from the channels present at first access; later
        // changes to channel color modes do not alter an existing setup. Creation here is not
        // locked.
        if(this.colorSetup == null)
        {
          var defaultMode = this.GetDefaultQuickColorMode();

          this.colorSetup = new QuickColorSetup(defaultMode);

          // necessary to update the color setting after setting the highvalue
          this.colorSetup.SetOwnerReference(new WeakReference(this));
        }

        return this.colorSetup;
      }
    }

    private string histogramRange;

    private LookupTableCollection lookupTables;

    private double thresholdIndicatorLowerThreshold;
    private double thresholdIndicatorHigherThreshold;
    private int    highLowThresholdSourceChannelIndex;
    private bool   showHighLowThreshold;

    /// <summary>
    /// Works as a change counter: incrementing it, as SelectedChannel and the item handler do,
    /// raises a notification that tells histogram views to repaint. The setter notifies even when
    /// the value is unchanged.
    /// </summary>
    public int HistogramAppearanceModificationId
    {
      get
      {
        return this.histogramAppearanceModificationId;
      }

      set
      {
        this.histogramAppearanceModificationId = value;
        this.OnPropertyChanged(nameof(this.HistogramAppearanceModificationId));
      }
    }

    /// <summary>
    /// When true, the selection rules in SelectedChannel, MergeChannels and
    /// ChannelsItemPropertyChanged are skipped, and channels keep whatever IsSelected values they
    /// are given.
    /// </summary>
    public bool IsSingleChannelSelectable { get; set; }

    /// <summary>
    /// When true, LoadFromXml leaves the setting untouched.
    /// </summary>
    public bool IsUpdateOnLoadLocked { get; set; }

    public bool IsLambdaCoded { get; set; }

    private bool showLambdaCoded;

    public bool ShowLambdaCoded
    {
      get
      {
        return this.showLambdaCoded;
      }

      // Turning lambda coding on restores merging if mergeChannelsStore holds true and hides the
      // range indicator. Turning it off while no range indicator is shown stores the merge state
      // and switches merging off. Example: with merging on, lambda off stores true and merging
      // goes off; lambda on again sets merging back to true. Every channel then gets
      // MolecularPalette or Grayscale as its color mode.
      set
      {
        if(this.showLambdaCoded == value)
        {
          return;
        }

        // The field is written before the cascade, so the nested ShowRangeIndicator setter, which
        // itself assigns ShowLambdaCoded, sees the new value and returns early instead of
        // recursing.
        this.showLambdaCoded = value;

        if(this.showLambdaCoded)
        {
          this.MergeChannels          |= this.mergeChannelsStore;
          this.ShowRangeIndicator     =  false;
        }
        else
        {
          // Skipped while the range indicator is shown, because ShowRangeIndicator has already
          // stored the merge state and forced merging off; overwriting mergeChannelsStore here
          // would lose that stored state.
          if(!this.ShowRangeIndicator)
          {
            this.mergeChannelsStore = this.MergeChannels;
            this.MergeChannels      = false;
          }
        }

        this.OnPropertyChanged(nameof(IsMergeChannelsEnabled));

        var channelColorMode = this.showLambdaCoded ? ChannelColorModes.MolecularPalette : ChannelColorModes.Grayscale;

        foreach(var setting in this.CachedChannels)
        {
          setting.ColorMode = channelColorMode;
        }

        this.OnPropertyChanged(nameof(ShowLambdaCoded));
      }
    }

    private bool showMask;

    public bool ShowMask
    {
      get
      {
        return this.showMask;
      }

      set
      {
        this.showMask = value;
        this.OnPropertyChanged(nameof(ShowMask));
      }
    }

    public bool TransparentBackground { get; set; }

    /// <summary>
    /// Stored inverted so that the field's default of false means masks are used.
    /// </summary>
    private bool dontUseMask;

    public bool UseMask
    {
      get
      {
        return !this.dontUseMask;
      }

      set
      {
        this.dontUseMask = !value;
        this.OnPropertyChanged(nameof(UseMask));
      }
    }

    private bool showRangeIndicator;

    /// <summary>
    /// Merge state saved by ShowRangeIndicator or ShowLambdaCoded before they force merging off;
    /// both restore it with OR, so a restore never turns merging off.
    /// </summary>
    private bool mergeChannelsStore;

    /// <summary>
    /// Lambda state saved when the range indicator is turned on and ORed back when it is turned
    /// off.
    /// </summary>
    private bool showLambdaStore;

    /// <summary>
    /// Set by the outermost PerformAtomicMultiChannelsUpdate call; while it is true, channel
    /// property changes do not call SetModified one by one.
    /// </summary>
    private bool isUpdatingMultipleChannels;

    private int histogramAppearanceModificationId;

    public ChannelSetting SelectedChannel
    {
      get
      {
        return this.selectedChannel;
      }

      // Null and the current channel are ignored. Unless single-channel selection is allowed, a
      // new channel becomes the only selected one when merging is off and is added to the existing
      // selection when merging is on. These IsSelected writes pass through
      // ChannelsItemPropertyChanged unless lockEvents is set.
      set
      {
        if(this.selectedChannel != value && value != null)
        {
          this.selectedChannel = value;

          //Need for histogram appearance has changed e.g. the "SelectedChannel Painting fading"
          this.HistogramAppearanceModificationId++;

          if(!this.IsSingleChannelSelectable)
          {
            foreach(var setting in this.CachedChannels)
            {
              if(!this.mergeChannels)
              {
                setting.IsSelected = setting == this.SelectedChannel;
              }
              else if(setting == this.SelectedChannel)
              {
                setting.IsSelected = true;
              }
            }
          }

          this.OnPropertyChanged(nameof(SelectedChannel));
        }
      }
    }

    public bool MergeChannels
    {
      get
      {
        return this.mergeChannels;
      }

      // Switching off records every selected channel in mergedChannelSelection, keeps the first as
      // selectedChannel (written to the field, so no notification) and deselects the rest;
      // switching on selects the recorded channels again. Example: with A and C selected, merge
      // off records A and C, keeps A selected and clears C; merge on selects C again.
      set
      {
        if(this.mergeChannels != value)
        {
          this.mergeChannels = value;

          if(!this.IsSingleChannelSelectable)
          {
            if(!value)
            {
              this.mergedChannelSelection.Clear();
              var selectedSet = false;

              foreach(var ch in this.CachedChannels)
              {
                if(ch.IsSelected)
                {
                  this.mergedChannelSelection.Add(ch);

                  if(!selectedSet)
                  {
                    this.selectedChannel = ch;
                    selectedSet          = true;
                  }
                  else
                  {
                    ch.IsSelected = false;
                  }
                }
              }
            }
            else
            {
              foreach(var setting in this.CachedChannels)
              {
                if(this.mergedChannelSelection.Contains(setting))
                {
                  setting.IsSelected = true;
                }
              }
            }
          }

          this.OnPropertyChanged(nameof(MergeChannels));
        }
      }
    }

    public bool ShowChannelColors
    {
      get
      {
        return this.showChannelColors;
      }

      set
      {
        if(this.showChannelColors != value)
        {
          this.showChannelColors = value;
          this.OnPropertyChanged(nameof(ShowChannelColors));
        }
      }
    }

    public bool IsMultiChannel
    {
      get
      {
        if(this.channels == null)
        {
          return false;
        }

        return this.channels.Count > 1;
      }
    }

    /// <summary>
    /// Merging is offered only for more than one channel, without the range indicator and, for
    /// lambda-coded images, only while lambda coding is shown. Example: three channels, no range
    /// indicator, IsLambdaCoded true and ShowLambdaCoded false give false.
    /// </summary>
    public bool IsMergeChannelsEnabled
    {
      get
      {
        return this.IsMultiChannel && !this.ShowRangeIndicator && (!this.IsLambdaCoded || this.ShowLambdaCoded);
      }
    }

    public bool ShowRangeIndicator
    {
      get
      {
        return this.showRangeIndicator;
      }

      // Turning on stores the merge and lambda states and forces both off; turning off ORs them
      // back. The field is written first, so the nested ShowLambdaCoded setter neither overwrites
      // mergeChannelsStore nor calls back into this setter.
      set
      {
        if(this.showRangeIndicator != value)
        {
          this.showRangeIndicator = value;

          if(this.showRangeIndicator)
          {
            this.mergeChannelsStore = this.mergeChannels;
            this.showLambdaStore    = this.showLambdaCoded;

            // The chained assignment sets MergeChannels first, then ShowLambdaCoded.
            this.ShowLambdaCoded = this.MergeChannels = false;
          }
          else
          {
            this.MergeChannels   |= this.mergeChannelsStore;
            this.ShowLambdaCoded |= this.showLambdaStore;
          }

          this.OnPropertyChanged(nameof(ShowRangeIndicator));
          this.OnPropertyChanged(nameof(IsMergeChannelsEnabled));
        }
      }
    }

    public double ThresholdIndicatorLowerThreshold
    {
      get
      {
        return this.thresholdIndicatorLowerThreshold;
      }

      set
      {
        this.SetProperty(ref this.thresholdIndicatorLowerThreshold, value);
      }
    }

    public double ThresholdIndicatorHigherThreshold
    {
      get
      {
        return this.thresholdIndicatorHigherThreshold;
      }

      set
      {
        this.SetProperty(ref this.thresholdIndicatorHigherThreshold, value);
      }
    }

    public bool ShowHighLowThreshold
    {
      get
      {
        return this.showHighLowThreshold;
      }

      set
      {
        this.SetProperty(ref this.showHighLowThreshold, value);
      }
    }

    public int HighLowThresholdSourceChannelIndex
    {
      get
      {
        return this.highLowThresholdSourceChannelIndex;
      }

      set
      {
        this.SetProperty(ref this.highLowThresholdSourceChannelIndex, value);
      }
    }

    /// <summary>
    /// SaveToXml writes this value only when it is non-empty.
    /// </summary>
    public string HistogramRange
    {
      get
      {
        return histogramRange;
      }

      set
      {
        if(this.histogramRange != value)
        {
          this.histogramRange = value;
          this.OnPropertyChanged(nameof(HistogramRange));
        }
      }
    }

    private bool? isHistogramLogScaled;

    /// <summary>
    /// Three-state: null is kept distinct from false. Clone copies it, but SaveToXml does not write
    /// it.
    /// </summary>
    public bool? IsHistogramLogScaled
    {
      get
      {
        return this.isHistogramLogScaled;
      }

      set
      {
        if(this.isHistogramLogScaled != value)
        {
          this.isHistogramLogScaled = value;
          this.OnPropertyChanged(nameof(IsHistogramLogScaled));
        }
      }
    }

    /// <summary>
    /// True only in merge mode with at least two selected channels; counting stops at the second.
    /// ChannelsItemPropertyChanged raises its notification on every selection change.
    /// </summary>
    public bool IsWeightEnabled
    {
      get
      {
        if(this.mergeChannels)
        {
          var count = 0;

          foreach(var channel in this.CachedChannels)
          {
            if(channel.IsSelected)
            {
              count++;

              if(count > 1)
              {
                return true;
              }
            }
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Built on first access from ContainerAttachments and stays null while those are null.
    /// SynchronizeFrom replaces it when the container carries a lookup table attachment, and Clone
    /// shares the same object.
    /// </summary>
    public LookupTableCollection LookupTables
    {
      get
      {
        if(this.lookupTables == null && this.ContainerAttachments != null)
        {
          this.lookupTables = new LookupTableCollection();
          this.lookupTables.TryInitialize(this.ContainerAttachments);
        }

        return this.lookupTables;
      }
    }

    /// <summary>
    /// OBSOLETE: DO NOT USE THIS PROPERTY ANYMORE.
    /// Enables histogram range update for new images within the display setting
    /// </summary>
    public bool IsHistogramRangeUpdateEnabled
    {
      get
      {
        return this.isHistogramRangeUpdateEnabled;
      }

      set
      {
        if(this.isHistogramRangeUpdateEnabled != value)
        {
          this.isHistogramRangeUpdateEnabled = value;
          this.OnPropertyChanged(nameof(this.IsHistogramRangeUpdateEnabled));
        }
      }
    }

    /// <summary>
    /// Gets the current bounds the image is viewed at, e.g. if user selected a sub range in time
    /// the bound will reflect this
    /// </summary>
    public SubsetBounds CurrentViewBounds { get; private set; }
    
    /// <summary>
    /// GetViewerRotation and SetViewerRotation pad the list with zeros, so even a read makes this
    /// true; ClearViewerRotation makes it false again.
    /// </summary>
    public bool HasViewerRotations
    {
      get
      {
        return this.viewerRotations.Any();
      }
    }

    /// <summary>
    /// Returns IReadOnlyList-Adapter for ChannelSettingCollection.
    /// </summary>
    IReadOnlyList<IChannelDisplayInfo> IChannelDisplayInfoProvider.Channels
    {
      get
      {
        // ChannelCollection is (temporary!) not immutable, so we directly pass the reference.
        return this.Channels;
      }
    }

    bool IChannelDisplayInfoProvider.HasAdvancedSettings
    {
      get
      {
        return true;
      }
    }

    /// <summary>
    /// Selected channel equals selected component in DL viewer.
    /// </summary>
    IChannelDisplayInfo IChannelDisplayInfoProvider.SelectedChannel
    {
      get
      {
        return this.SelectedChannel;
      }
      set
      {
        // A value that is not a ChannelSetting becomes null, which the SelectedChannel setter
        // ignores.
        this.SelectedChannel = value as ChannelSetting;     // Derived class has its own properties (used for binding).
      }
    }

    #region Internal Properties

    internal BinaryDataCollection ContainerAttachments { get; set; }

    #endregion

    /// <summary>
    /// Copies the channels into an array under the lock, so loops can change channel properties and
    /// fire handlers without holding the lock or iterating the live collection. An empty array is
    /// returned when no collection exists, and none is created.
    /// </summary>
    private ChannelSetting[] CachedChannels
    {
      get
      {
        lock(this.syncObject)
        {
          return this.channels == null ? Array.Empty<ChannelSetting>() : this.channels.ToArray();
        }
      }
    }

    /// <summary>
    /// Goes through the Channels property, which creates the collection if needed; the
    /// count-dependent notifications are raised by name, including "ShowSmallChannelButtons".
    /// </summary>
    public void SetChannel(int index, ChannelSetting channel)
    {
      this.Channels.SetAt(index, channel);

      base.OnPropertyChanged(nameof(IsMultiChannel));
      base.OnPropertyChanged(nameof(IsMergeChannelsEnabled));
      base.OnPropertyChanged("ShowSmallChannelButtons");
    }

    /// <summary>
    /// Channels are cloned and wired through SetAndConnectChannels, so the copy has its own
    /// handlers. The flags are copied into fields directly, bypassing the setters' interlocks and
    /// notifications. The rotation list is copied, the tone mapping is cloned and the lookup table
    /// collection is shared. The selected channel, histogram range, thresholds, color setup and the
    /// auto-properties other than IsLambdaCoded are not copied.
    /// </summary>
    public DisplaySetting Clone()
    {
      var setting = new DisplaySetting();

      lock(this.syncObject)
      {
        setting.SetAndConnectChannels(this.Channels.Clone());
      }
      setting.showRangeIndicator = this.showRangeIndicator;
      setting.mergeChannels      = this.mergeChannels;
      setting.showChannelColors  = this.showChannelColors;

      setting.isHistogramLogScaled = this.isHistogramLogScaled;
      setting.IsLambdaCoded        = this.IsLambdaCoded;
      setting.showLambdaCoded      = this.showLambdaCoded;

      setting.showMask    = this.showMask;
      setting.dontUseMask = this.dontUseMask;
      setting.viewerRotations = new List<double> (this.viewerRotations);

      lock(this.syncObject)
      {
        // Reads the source tone mapping under the source lock, while the clone's setter takes the
        // clone's own lock.
        setting.ToneMappingSetting = this.toneMapping.Clone();
      }

      setting.lookupTables = this.lookupTables;

      return setting;
    }

    /// <summary>
    /// Update this setting from another LSM setting.
    /// </summary>
    /// <param name="other">The display setting to update.</param>
    /// <returns>True, if any changes have been made, otherwise false.</returns>
    public bool Update(DisplaySetting other)
    {
      // Channels are paired by Id; only spline mode and spline points are copied, and only these
      // count toward the return value. Merge mode and tone mapping are also taken from other but
      // never affect the result, and the tone mapping assignment always raises its notifications.
      // Channels here with no match in other are left alone.
      var isModified = false;

      lock(this.syncObject)
      {
        if(other != null && other.channels != null && this.channels != null)
        {
          for (int i = 0; i < this.channels.Count; i++)
          {
            ChannelSetting thisChannel = this.channels[i];
            ChannelSetting otherChannel = other.channels.FindById(thisChannel.Id);

            if (otherChannel != null)
            {
              // object.Equals treats two null point sets as equal and otherwise uses the points'
              // own Equals.
              if( thisChannel.IsSplineMode != otherChannel.IsSplineMode || !object.Equals(thisChannel.SplinePoints, otherChannel.SplinePoints) )
              {
                thisChannel.IsSplineMode = otherChannel.IsSplineMode;
                // Cloned so the two settings do not share one point set.
                thisChannel.SplinePoints = otherChannel.SplinePoints?.Clone();
                isModified               = true;
              }
            }
          }
        }

        // Like the channel loop above, these lines skip a null other.
        if(other != null)
        {
          // Goes through the setter, so the selection bookkeeping of MergeChannels runs while the
          // lock is held.
          this.MergeChannels = other.mergeChannels;
        }
      }

      if(other != null)
      {
        this.ToneMappingSetting = other.toneMapping.Clone();
      }

      return isModified;
    }
    
    public void InitializeRange(int componentBitCount, PixelType pixelType)
    {
      foreach(var channel in this.CachedChannels)
      {
        channel.InitializeRange(componentBitCount, pixelType);
      }
    }

    public BitmapSource GetBitmapSource(ImageAccessor imageAccessor, SubsetBounds bounds, double scale)
    {
      return BitmapHelper.CreateBitmapSource(imageAccessor, bounds, this, scale);
    }

    public BitmapSource GetBitmapSourceRotated(ImageAccessor imageAccessor, SubsetBounds bounds, double angle, double scale)
    {
      return BitmapHelper.CreateBitmapSourceRotated(imageAccessor, bounds, this, angle, scale);
    }

    public void TriggerHistogramCurveUpdate(ImageAccessor imageAccessor)
    {
      this.SetCurrentImageAccessor(imageAccessor);

      this.RaisePropertyChanged(nameof(HistogramAppearanceModificationId));
    }

    /// <summary>
    /// Sets the current image accessor into the histogram
    /// </summary>
    /// <param name="imageAccessor">The image accessor</param>
    public void SetCurrentImageAccessor(ImageAccessor imageAccessor)
    {
      // The notification is raised first, even for null. Each channel gets a one-channel accessor
      // whose StartC is its position in the collection, counting from 0 whatever StartC the given
      // bounds had; for three channels these are 0, 1 and 2. Factor and offset are compared before
      // and after with AreClose, and if any channel's mapping moved, an empty property name is
      // raised, which WPF bindings treat as all properties changed.
      this.OnPropertyChanged("CurrentImageAccessor");

      if(imageAccessor != null)
      {
        var startFrame = 0;
        var bounds     = imageAccessor.Bounds.Clone();

        bounds.SizeC = 1;

        var mappingChanged = false;

        foreach(var setting in this.CachedChannels)
        {
          bounds.StartC          = startFrame;

          ImageAccessor frameAccessor = imageAccessor.CreateAccessor(bounds);

          var factor = setting.Factor;
          var offset = setting.Offset;

          setting.SetCurrentImageAccessor(frameAccessor);

          var changed = !DoubleUtility.AreClose(factor, setting.Factor) || !DoubleUtility.AreClose(offset, setting.Offset);

          if(changed)
          {
            mappingChanged = true;
          }

          startFrame++;
        }

        // Records the full bounds of the given accessor, not the one-channel bounds.
        this.CurrentViewBounds = imageAccessor.Bounds.Clone();

        if (mappingChanged)
        {
          // factor or offset for channel has also changed
          // -> trigger display refresh
          OnPropertyChanged(string.Empty);
        }
      }
    }

    /// <summary>
    /// Removes a set current image accessor from the histogram
    /// </summary>
    public void RemoveCurrentImageAccessor()
    {
      // Reverses SetCurrentImageAccessor, but raises the notification after clearing the channels
      // rather than before.
      foreach(var setting in this.CachedChannels)
      {
        setting.SetCurrentImageAccessor(null);
      }

      this.OnPropertyChanged("CurrentImageAccessor");
    }

    /// <summary>
    /// Gets the viewer rotation for a specific scene
    /// </summary>
    /// <param name="sceneIndex">Zero-based scene index.</param>
    public double GetViewerRotation(int sceneIndex = -1)
    {

      // Slot 0 holds the default index -1, and scene k uses slot k+1, so scene 2 reads slot 3. The
      // ensure call pads the list with zeros up to the slot, at most to 101 entries, so a scene
      // index of 100 or more, or below -1, returns 0.
      sceneIndex++;
      this.EnsureViewerRotationIndex(sceneIndex);

      if (sceneIndex < 0 || sceneIndex >= this.viewerRotations.Count)
      {
        return 0d;
      }

      return this.viewerRotations[sceneIndex];
    }

    /// <summary>
    /// Sets the viewer rotation for a specific scene
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="sceneIndex">Zero-based scene index.</param>
    public void SetViewerRotation(double value, int sceneIndex = -1)
    {
      // Same slot mapping and padding as GetViewerRotation; values for slots outside 0 to 100 are
      // dropped without notice.
      sceneIndex++;
      this.EnsureViewerRotationIndex(sceneIndex);

      if (sceneIndex >= 0 && sceneIndex < this.viewerRotations.Count)
      {
        this.viewerRotations[sceneIndex] = value;
      }
    }

    /// <summary>
    /// Caps the requested index at 100 and appends zeros until that slot exists, so this method
    /// never grows the list past 101 entries.
    /// </summary>
    private void EnsureViewerRotationIndex(int index)
    {
      index = Math.Min(index, 100);
      while (index >= this.viewerRotations.Count)
      {
        viewerRotations.Add(0d);
      }
    }

    public void LoadFromXml(IXStorage st)
    {
      // Attributes use the current values as defaults, matching SaveToXml, which writes them only
      // when they are not at their defaults. They go through the setters, MergeChannels before
      // ShowRangeIndicator, so a loaded range indicator stores the loaded merge state and forces
      // merging off.
      if (!this.IsUpdateOnLoadLocked)
      {
        this.MergeChannels    = st.GetAttributeValue(nameof (MergeChannels),     this.mergeChannels);
        this.ShowRangeIndicator = st.GetAttributeValue(nameof (ShowRangeIndicator), this.showRangeIndicator);
        this.HistogramRange     = st.GetAttributeValue(nameof (HistogramRange),     this.histogramRange);

        lock(this.syncObject)
        {
          // Tone mapping and channels are filled in place, so no tone mapping notification is
          // raised here.
          st.LoadElementData("ToneMapping", this.toneMapping);

          st.LoadElementData(nameof (Channels), this.Channels);
        }
        // Initialized with an empty array above, if no data exists.
        if (st.HasElement("ViewerRotations"))
        {
          this.viewerRotations = new List<double>(st.GetConvertedDoubleArrayElementValue("ViewerRotations"));
        }        
      }
    }

    public void SaveToXml(IXStorage st)
    {
      st.RemoveNodes();

      // MergeChannels is written only when false and ShowRangeIndicator only when true, since
      // LoadFromXml keeps the current value for an absent attribute; the element names below must
      // match the ones LoadFromXml reads.
      if(!this.MergeChannels)
      {
        st.SetAttributeValue(nameof (this.MergeChannels), this.mergeChannels);
      }

      if(this.ShowRangeIndicator)
      {
        st.SetAttributeValue(nameof (this.ShowRangeIndicator), this.showRangeIndicator);
      }

      if(!string.IsNullOrEmpty(this.histogramRange))
      {
        st.SetAttributeValue(nameof (this.HistogramRange), this.histogramRange);
      }

      lock(this.syncObject)
      {
        st.SaveElementData(nameof (this.Channels), this.Channels);
        st.SaveElementData("ToneMapping", this.toneMapping);
      }
      // Always written, even when empty; LoadFromXml replaces its list only when this element
      // exists.
      st.SetConvertedElementValue("ViewerRotations", this.viewerRotations.ToArray());
    }

    public void Merge(DisplaySetting other)
    {
      this.Merge(other, true);
    }

    public void Merge(DisplaySetting other, bool addExtraChannels)
    {
      // Flags go through the setters, range indicator first, so MergeChannels ends up with other's
      // value whatever the range indicator restored.
      this.ShowRangeIndicator = other.showRangeIndicator;
      this.MergeChannels      = other.mergeChannels;
      this.ShowChannelColors  = other.showChannelColors;
      // Assigns other's list itself, so both settings share one rotation list afterwards.
      this.viewerRotations    = other.viewerRotations;

      if(other.channels != null)
      {
        lock(this.syncObject)
        {
          this.Channels.Merge(other.channels, addExtraChannels);
        }
      }
    }

    /// <summary>
    /// Pairs channels by position over the shorter collection: with four channels here and two in
    /// other, only the first two are merged. Rotations, tone mapping and extra channels on either
    /// side are untouched.
    /// </summary>
    public void Merge(DisplaySetting other, bool mergeColorSetting, bool mergeSelectionState)
    {
      this.ShowRangeIndicator = other.showRangeIndicator;
      this.MergeChannels      = other.mergeChannels;
      this.ShowChannelColors  = other.showChannelColors;

      var thisChannels  = this.CachedChannels;
      var otherChannels = other.CachedChannels;

      var count = Math.Min(thisChannels.Length, otherChannels.Length);

      for(var i = 0; i < count; i++)
      {
        thisChannels[i].Merge(otherChannels[i], mergeColorSetting, mergeSelectionState);
      }
    }

    /// <summary>
    /// Works in two passes. Each channel of other is merged into the first not-yet-matched channel
    /// here with the same name, and matched channels leave channelsCopy, so duplicate names pair in
    /// order. The unmatched channels of other are then merged, in order, into the remaining local
    /// channels. Example: with Red, Green, Blue here and Green, Far in other, Green pairs with
    /// Green and Far is merged into Red. Selection state is never merged.
    /// </summary>
    public void MergeByName(DisplaySetting other, bool mergeColorSetting)
    {
      var otherChannelsNotFound = new List<ChannelSetting>();

      var channelsCopy = new ChannelSettingCollection();

      foreach(var setting in this.CachedChannels)
      {
        channelsCopy.Add(setting);
      }

      foreach(var otherChannel in other.CachedChannels)
      {
        var thisChannel = GetFirstChannelWithName(channelsCopy, otherChannel.Name);

        if(thisChannel != null)
        {
          thisChannel.Merge(otherChannel, mergeColorSetting, false);
          channelsCopy.Remove(thisChannel);
        }
        else
        {
          otherChannelsNotFound.Add(otherChannel);
        }
      }

      var otherChannelCount = 0;

      foreach(var channel in channelsCopy)
      {
        if(otherChannelCount >= otherChannelsNotFound.Count)
        {
          break;
        }

        channel.Merge(otherChannelsNotFound[otherChannelCount], mergeColorSetting, false);

        otherChannelCount++;
      }
    }

    /// <summary>
    /// Names are compared by ordinal string equality; a null or empty collection, or no match,
    /// gives null.
    /// </summary>
    private static ChannelSetting GetFirstChannelWithName(IReadOnlyCollection<ChannelSetting> channels, string name)
    {
      if(channels==null || channels.Count<1)
      {
        return null;
      }

      foreach(var channel in channels)
      {
        if(channel.Name == name)
        {
          return channel;
        }
      }

      return null;
    }

    public void ResetDataMapping()
    {
      foreach(var channel in this.CachedChannels)
      {
        channel.Reset();
      }
    }

    public void ResetDataMapping(double rangeLow, double rangeHigh)
    {
      foreach(var channel in this.CachedChannels)
      {
        channel.Reset(rangeLow, rangeHigh);
      }
    }

    public void SetHistogramRange(int bitCount)
    {
      // Channels whose ComponentHighValue exceeds 255 get a factor that scales their range into
      // the requested bit depth, capped at 1; the others keep 1. Example: bitCount 12 gives 4095,
      // so a channel with high value 65535 gets 4096/65536 = 0.0625, and one with 1023 would get 4
      // and is capped to 1.
      var requestedMaxValue = Math.Pow(2, bitCount) - 1;

      foreach(var setting in this.CachedChannels)
      {
        double factor = 1;
       
        /* The histogram is sensitive to the actual channel data range. That is,
           for a given channel the histogram range is min..max. To calculate
           the correct histogram we need to transform the data accordingly. */
        if(setting.ComponentHighValue > 255)
        {
          var maxScale = (requestedMaxValue + 1) / (setting.ComponentHighValue + 1);
          factor = Math.Min(1, maxScale);
        }

        setting.SetHistogramRange(0, factor);
      }
    }

    public void SynchronizeFrom(IImageContainer imageContainer, SubsetBounds bounds)
    {
      if(imageContainer == null)
      {
        return;
      }

      // Lookup tables are replaced only when the container carries a "LookupTables" attachment;
      // otherwise the existing collection stays.
      if(imageContainer.Attachments != null)
      {
        var data = imageContainer.Attachments.Find("LookupTables");

        if(data != null)
        {
          this.lookupTables = new LookupTableCollection();

          this.lookupTables.Initialize(data);
        }
      }

      // The snapshot is taken before synchronizing, so channels that appear afterwards can be
      // recognized by Id; when no collection existed yet, no channel counts as new.
      var channelsCopy = this.channels == null ? null : this.channels.Clone();

      this.Channels.SynchronizeFrom(imageContainer, bounds);

      if(!this.MergeChannels && this.channels != null)
      {
        foreach(var channel in this.channels)
        {
          // Remember the channels were not selected so when the user selects them back,
          // we can restore the "IsSelected" state.
          if(channelsCopy != null && channelsCopy.FindById(channel.Id) == null)
          {
            this.mergedChannelSelection?.Add(channel);
            channel.IsSelected = false;
          }
        }
      }

      var thisChannels = this.CachedChannels;

      // If the selected channel is gone, the first selected channel, or failing that the first
      // channel, is chosen through the setter, which applies the selection rules.
      if(this.selectedChannel == null || !thisChannels.Contains(this.selectedChannel))
      {
        if(thisChannels.Length > 0)
        {
          var setOne = false;

          foreach(var channel in thisChannels)
          {
            if(channel.IsSelected)
            {
              this.SelectedChannel = channel;
              setOne               = true;
              break;
            }
          }

          if(!setOne)
          {
            this.SelectedChannel = thisChannels[0];
          }
        }
        else
        {
          this.SelectedChannel = null;
        }
      }

      // CurrentViewBounds is kept as it was when bounds is null.
      if(bounds != null)
      {
        this.CurrentViewBounds = bounds.Clone();
      }
    }

    /// <summary>
    /// Channels in [startC, startC + sizeC) become available, and all others become unavailable and
    /// deselected. lockEvents stays set throughout, so the item handler neither enforces selection
    /// nor marks the setting modified, and the finally block clears it even on failure. A startC at
    /// or past the channel count changes nothing.
    /// </summary>
    public void SelectRange(int startC, int sizeC)
    {
      try
      {
        var channels = this.CachedChannels;
        this.lockEvents = true;

        if(startC < channels.Length)
        {
          // Stays true until the current selected channel is found in the range. If it is found,
          // it stays selected; otherwise merge mode selects the whole range and the channel at
          // startC becomes selected. Example: five channels, startC 1, sizeC 2, channel 0 selected
          // and merging on: channels 1 and 2 are selected, and channel 1 becomes SelectedChannel.
          var foundVisibleChannel = true;

          for(var i = 0; i < channels.Length; i++)
          { 
            var channel = channels[i];

            var setting = i >= startC && i < startC + sizeC;

            channel.IsAvailable = setting;

            if(setting)
            {
              if(channel == this.SelectedChannel)
              {
                channel.IsSelected = true;
                foundVisibleChannel    = false;
              }
              else
              {
                // do not change the selected state in merge mode. Changing the IsSelected to false will change the selected channel internally
                if(!this.mergeChannels)
                {
                  channel.IsSelected = false;
                }
              }
            }
            else
            {
              channel.IsSelected = false;
            }
          }

          if(foundVisibleChannel)
          {
            if(this.MergeChannels)
            {
              var minIndex = Math.Max(0, startC);
              var maxIndex = Math.Min(channels.Length, startC + sizeC);

              for(var i = minIndex; i < maxIndex; i++)
              {
                channels[i].IsSelected = true;
              }
            }

            this.SelectedChannel = channels[startC];
          }
        }
      }
      finally
      {
        this.lockEvents = false;
      }
    }

    public void UpdateHistogram()
    {
      foreach(var channel in this.CachedChannels)
      {
        channel.UpdateHistogram();
      }
    }

    public void ClearViewerRotation ()
    {
      this.viewerRotations?.Clear();
    }


    /// <summary>
    /// Perform an update of all channels / the whole setting atomically.
    /// Events are collected and {OnPropertyChanged} is called once after everything is updated.
    /// </summary>
    /// <param name="updateAction"></param>
    public void PerformAtomicMultiChannelsUpdate(Action updateAction)
    {
      // Events are frozen only if nothing has frozen them yet, and only the call that set
      // isUpdatingMultipleChannels clears it and calls SetModified, so nested calls leave both
      // steps to the outermost one. Example: an outer call freezes and sets the flag; an inner
      // call does neither; the outer finally block unfreezes and calls SetModified once, even if
      // the action throws.
      var wasFrozen = false;
      if (!this.AreEventsFrozen)
      {
        this.FreezeEvents(true);
        wasFrozen = true;
      }

      var weStartedAtomicOperation = false;

      if (!this.isUpdatingMultipleChannels)
      {
        this.isUpdatingMultipleChannels   = true;
        weStartedAtomicOperation = true;
      }
      
      try
      {
        updateAction();
      }
      finally
      {
        if (wasFrozen)
        {
          this.FreezeEvents(false);
        }

        if (weStartedAtomicOperation)
        {
          this.isUpdatingMultipleChannels = false;
          this.SetModified();
        }
      }

    }

    /// <summary>
    /// DisplaySetting events can be frozen as a whole.
    /// So we must ensure that the channel settings are frozen too.
    /// </summary>
    /// <param name="freeze"></param>
    protected override void FreezeEventsCore(bool freeze)
    {
      // Freezes or unfreezes the channel collection along with this object, so item events are
      // held back too; reading Channels creates the collection if it does not exist.
      base.FreezeEventsCore(freeze);

      if(this.Channels != null)
      {
        this.Channels.FreezeEvents(freeze);
      }
    }

    private void ChannelsItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if(this.lockEvents)
      {
        return;
      }

      var setting = sender as ChannelSetting;

      if(setting != null && !this.IsSingleChannelSelectable)
      {
        // With merging off, selecting a channel deselects all others and makes it SelectedChannel.
        // If a change then leaves no channel selected and the channel does not allow full
        // deselection, it is selected again, so at least one channel stays selected. lockEvents
        // keeps these nested IsSelected writes from re-entering this handler.
        if(e.PropertyName == "IsSelected")
        {
          this.lockEvents = true;

          // deselect all other channels if this one is selected
          if(setting.IsSelected && !this.mergeChannels)
          {
            foreach(var setting1 in this.CachedChannels)
            {
              if(setting1 != setting)
              {
                setting1.IsSelected = false;
              }
            }

            this.SelectedChannel = setting;
          }

          // check if another one is already selected. if not do not deselect the channel completely
          var isOneSelected = false;

          foreach(var setting1 in this.CachedChannels)
          {
            if(setting1.IsSelected)
            {
              isOneSelected = true;
              break;
            }
          }

          if(!setting.IsSelected && !isOneSelected && !setting.CanAlwaysBeDeselected)
          {
            setting.IsSelected = true;
          }

          // Cleared before the notifications, so selection changes made by listeners go through
          // the rules again.
          this.lockEvents = false;

          if(this.MergeChannels)
          {
            // Raised in merge mode although SelectedChannel itself is unchanged, so its listeners
            // re-read it after the set of selected channels changed.
            this.OnPropertyChanged(nameof(SelectedChannel));
          }

          this.OnPropertyChanged("IsWeightEnabled");
        }

        // The listed properties, including IsSelected and an empty name, mark the setting modified
        // unless an atomic update is running, which calls SetModified once at its end.
        // ActualPalette and HistogramRange only bump the histogram counter, and other names are
        // ignored.
        switch(e.PropertyName)
        {
          case nameof (ChannelSetting.Low):
          case nameof (ChannelSetting.High):
          case nameof (ChannelSetting.Name):
          case nameof (ChannelSetting.Gamma):
          case nameof(ChannelSetting.Color):
          case nameof(ChannelSetting.Weight):
          case nameof(ChannelSetting.Threshold):
          case nameof(ChannelSetting.ColorMode):
          case nameof(ChannelSetting.PaletteName):
          case nameof(ChannelSetting.Description):
          case nameof(ChannelSetting.IsSelected):
          case nameof(ChannelSetting.SplinePoints):
          case nameof(ChannelSetting.IsSplineMode):
          case nameof(ChannelSetting.IsAutoApplyEnabled):
          case nameof(ChannelSetting.LowerBestFitThreshold):
          case nameof(ChannelSetting.UpperBestFitThreshold):
          case "":
            if(!this.isUpdatingMultipleChannels)
            {
              this.SetModified();
            }

            break;

          case nameof(ChannelSetting.ActualPalette):
          case nameof(ChannelSetting.HistogramRange):
            this.HistogramAppearanceModificationId++;
            break;
        }

      }
    }

    /// <summary>
    /// Unhooks the item handler from any previous collection, wires both handlers to the new one
    /// and raises the count-dependent notifications. Clone calls it on a fresh instance, which has
    /// no collection yet.
    /// </summary>
    private void SetAndConnectChannels(ChannelSettingCollection channels)
    {
      if(this.channels != null)
      {
        this.channels.CollectionItemPropertyChanged -= this.ChannelsItemPropertyChanged;
      }

      this.channels = channels;
      this.channels.CollectionChanged += this.ChannelsCollectionChanged;

      if(this.channels != null)
      {
        this.channels.CollectionItemPropertyChanged += this.ChannelsItemPropertyChanged;
      }

      this.OnPropertyChanged(nameof(IsMultiChannel));
      this.OnPropertyChanged(nameof(IsMergeChannelsEnabled));
    }

    private void ChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // A change whose old and new item lists have equal length, as a replace carries, leaves the
      // count unchanged and raises nothing; adds, removes and resets leave one list null and raise
      // the count-dependent notifications.
      if(e.OldItems == null || e.NewItems == null || e.NewItems.Count != e.OldItems.Count)
      {
        this.OnPropertyChanged(nameof(IsMultiChannel));
        this.OnPropertyChanged(nameof(IsMergeChannelsEnabled));
      }
    }

    private QuickColorSetupMode GetDefaultQuickColorMode()
    {
      // Each iteration overwrites mode, so only the last channel decides: None if its color mode
      // is None, otherwise Custom; with no channels the result is Custom.
      var mode = QuickColorSetupMode.Custom;

      foreach(var setting in this.CachedChannels)
      {
        var color = setting.ColorMode;

        if(color == ChannelColorModes.None)
        {
          mode = QuickColorSetupMode.None;
        }
        else
        {
          mode = QuickColorSetupMode.Custom;
        }
      }

      return mode;
    }
  }
}
