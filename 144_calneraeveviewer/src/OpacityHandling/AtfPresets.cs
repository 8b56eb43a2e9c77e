/*
 * Supplies opacity transfer-function presets: a fixed default set built once per process, and a
 * user set stored as JSON strings under one preferences node. Every change to the user set goes
 * through the preferences store and then LoadCustomPresets. LoadCustomPresets rebuilds
 * CustomPresets from the stored keys, seeds two presets when none are found, and raises
 * CustomPresetCollectionChanged. Static helpers convert sample points between the normalized 0..1
 * form the presets use and values scaled to an 8-bit range, and compare point lists within a
 * tolerance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Microsoft.Extensions.Logging;
using calnera.browser;
using calnera.browser.opacity;
using Newtonsoft.Json;

namespace calnera.eveviewer.OpacityHandling {
  internal class AtfPresets : IOpacityPresetProvider {
    /// <summary>
    /// These two Ids are fixed, so the two seeded presets are written under the same preference
    /// keys each time they are seeded.
    /// </summary>
    private static readonly Guid IsoSurfacePresetGuid = new Guid("f1a439ca-133c-41b7-b6bc-2b019d1c220a");
    private static readonly Guid BandpassPresetGuid = new Guid("986cfb3f-f33b-4729-8bb3-b25ed2e6ef02");
    private const string PreferenceId = "eveviewer.custompresets";

    /// <summary>
    /// Lazy in its default mode builds the instance once, even under concurrent first access. The
    /// constructor reads preferences, so nothing is loaded until Instance is first used.
    /// </summary>
    private static Lazy<AtfPresets> s_instance = new Lazy<AtfPresets>(() => new AtfPresets());

    /// <summary>
    /// Each preset is a list of (intensity, opacity) points with both axes in 0..1. MapToRange
    /// scales X into an intensity range and Y to 0..255.
    /// </summary>
    internal static readonly PointF[] ThresholdMIP = new PointF[] {
      new PointF(0, 0), new PointF(0.057f, 0.6f), new PointF(0.175f, 0.888f), new PointF(0.36f, 0.955f), new PointF(0.652f, 1.0f), new PointF(1, 1)
    };

    internal static readonly PointF[] ThresholdVOL = new PointF[] {
      new PointF(0.247f, 0), new PointF(1f, 1)
    };

    internal static readonly PointF[] ThresholdEM = new PointF[] {
      new PointF(0.05f, 0), new PointF(0.25f, 1)
    };

    private static PointF[] Bandpass = new PointF[] {
      new PointF(0.196f, 0), new PointF(0.427f, 0), new PointF(0.432f, 1), new PointF(0.565f, 1), new PointF(0.57f, 0), new PointF(0.784f, 0)
    };

    private static PointF[] IsoSurface = new PointF[] {
      new PointF(0.31f, 0), new PointF(0.32f, 1)
    };

    public static PointF[] Maximum = new PointF[] {
      new PointF(0, 1), new PointF(1, 1)
    };

    /// <summary>
    /// Default presets get fresh Ids on each construction and are never persisted, so their Ids
    /// stay stable only for the lifetime of the singleton.
    /// </summary>
    private AtfPresets() {
      DefaultPresets = new List<AtfPreset> {
        new AtfPreset {Id = Guid.NewGuid(), Name = "Volumetric", SamplePoints = ThresholdVOL},
        new AtfPreset {Id = Guid.NewGuid(), Name = "Maximum Intensity", SamplePoints = ThresholdMIP},
        new AtfPreset {Id = Guid.NewGuid(), Name = "Transparency", SamplePoints = ThresholdEM},
        new AtfPreset {Id = Guid.NewGuid(), Name = "Maximum", SamplePoints = Maximum}
      };
      LoadCustomPresets();
    }

    public static AtfPresets Instance => s_instance.Value;

    public IEnumerable<AtfPreset> DefaultPresets { get; private set; }

    public IEnumerable<AtfPreset> CustomPresets { get; private set; }

    public event EventHandler CustomPresetCollectionChanged;

    /// <summary>
    /// Failures are logged and swallowed, so callers get no signal. On success, the reload raises
    /// CustomPresetCollectionChanged.
    /// </summary>
    public void AddCustomPreset(AtfPreset preset) {
      try {
        InternalAddPreset(preset);
        LoadCustomPresets();
      } catch (Exception e) {
        Log4NetCompatibility.Error(LogManager.GetLogger(typeof(AtfPresets)), "Error while adding custom opacity preset.", e);
      }
    }

    public void DeleteCustomPreset(AtfPreset preset) {
      try {
        var node = Browser.PreferencesService.getPreferencesRootNode(PreferenceId);
        node.removeValue(preset.Id.ToString());
        Browser.PreferencesService.getPreferences(PreferenceId).save();
        LoadCustomPresets();
      } catch (Exception e) {
        Log4NetCompatibility.Error(LogManager.GetLogger(typeof(AtfPresets)), "Error while deleting custom opacity preset.", e);
      }
    }

    private void InternalAddPreset(AtfPreset preset) {
      var node = Browser.PreferencesService.getPreferencesRootNode(PreferenceId);
      var serialized = JsonConvert.SerializeObject(preset);
      node.setString(preset.Id.ToString(), serialized);
      Browser.PreferencesService.getPreferences(PreferenceId).save();
    }

    /// <summary>
    /// Rebuilds the list from scratch on every call. If reading or deserializing throws, the error
    /// is logged and the entries read so far are kept. If none were read, the two seed presets are
    /// added and written back, so deleting the last custom preset brings them back on the next
    /// load.
    /// </summary>
    private void LoadCustomPresets() {
      var list = new List<AtfPreset>();
      try {
        var node = Browser.PreferencesService.getPreferencesRootNode(PreferenceId);
        var keys = node.getAllKeys();
        var serializedPresets = keys.Select(subnode => node.getString(subnode, ""));

        foreach (var serialized in serializedPresets) {
          // Keys with no value come back as the empty default and are skipped.
          if (serialized == "") continue;
          var deserialized = JsonConvert.DeserializeObject<AtfPreset>(serialized);
          list.Add(deserialized);
        }
      } catch (Exception e) {
        Log4NetCompatibility.Error(LogManager.GetLogger(typeof(AtfPresets)), $"Error while loading opacity presets from node {PreferenceId}", e);
      }

      if (list.Count == 0) {
        list.Add(new AtfPreset {Id = BandpassPresetGuid, Name = "Bandpass", AllowDelete = true, AllowEdit = true, SamplePoints = Bandpass});
        list.Add(new AtfPreset {Id = IsoSurfacePresetGuid, Name = "Isosurface", AllowDelete = true, AllowEdit = true, SamplePoints = IsoSurface});
        InternalAddPreset(list[0]);
        InternalAddPreset(list[1]);
      }
      // OrderBy is deferred, so CustomPresets is a name-sorted view over the local list that is
      // evaluated on each enumeration.
      CustomPresets = list.OrderBy(p => p.Name);
      CustomPresetCollectionChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Inverse of MapTo8Bit. With bit8 set, X is shifted by minInt and divided by maxInt - minInt;
    /// otherwise X is divided by 255. Y is always divided by 255. Example: minInt 10, maxInt 110,
    /// bit8 true, point (60, 51) gives (0.5, 0.2).
    /// </summary>
    internal static PointF[] Normalize(PointF[] samplePoints, float minInt, float maxInt, bool bit8) {
      var range = bit8 ? maxInt - minInt : 255f;
      minInt = bit8 ? minInt : 0f;
      return samplePoints.Select(p => new PointF((p.X - minInt) / range, p.Y / 255f)).ToArray();
    }

    /// <summary>
    /// Chooses the target X range: minInt..maxInt when bit8 is set, else 0..255. Example: with bit8
    /// true, minInt 10 and maxInt 110, X 0.5 maps to 60.
    /// </summary>
    internal static PointF[] MapTo8Bit(PointF[] preset, float minInt, float maxInt, bool bit8) {
      if (bit8) {
        return MapToRange(preset, minInt, maxInt);
      } else {
        return MapToRange(preset, 0f, 255f);
      }
    }

    /// <summary>
    /// Maps X linearly from 0..1 onto minInt..maxInt. Y is scaled by 255 whatever the range.
    /// </summary>
    internal static PointF[] MapToRange(PointF[] preset, float minInt, float maxInt) {
      var mapped = new PointF[preset.Length];
      var delta = maxInt - minInt;
      for (int i = 0; i < preset.Length; i++) {
        mapped[i] = new PointF(minInt + preset[i].X * delta, preset[i].Y * 255f);
      }
      return mapped;
    }

    /// <summary>
    /// Both sequences are enumerated more than once, by Count and by Zip. Every pair must differ by
    /// strictly less than epsilon on both axes. Two nulls are equal through the reference check; a
    /// single null is not.
    /// </summary>
    public static bool AreEqual(IEnumerable<PointF> points1, IEnumerable<PointF> points2, float epsilon) {
      if (ReferenceEquals(points1, points2)) return true;
      if (points1 == null || points2 == null) return false;
      if (points1.Count() != points2.Count()) return false;
      return points1.Zip(points2, (p1, p2) => Math.Abs(p1.X - p2.X) < epsilon && Math.Abs(p1.Y - p2.Y) < epsilon).All(v => v);
    }
  }
}
