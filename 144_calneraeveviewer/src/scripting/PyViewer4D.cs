/*
 * Exposes a 4D viewer to scripts as calnera.Viewer4D and turns each snake_case call into work on
 * one of the viewer model's adapters. Nearly every method looks up its adapter on each call
 * through getAdapter. getAdapter asks the IAdaptable given to the constructor for a type such as
 * EveModelAdapter, BookmarkHandler, ClippingSettingsModel, IOpacityCurveProvider,
 * LightingSettingsModel or RenderService, and throws NotSupportedException when the model has
 * none. This class keeps no state of its own beyond that adaptable. The integer constants declared
 * here are the values scripts pass for rotation axes, light modes and render modes, and the
 * methods map them onto the engine's types.
 */
using calnera.browser;
using calnera.browser.opacity;
using calnera.browser.scripting;
using calnera.core;
using calnera.core.interfaces;
using calnera.core.scripting;
using calnera.eve;
using calnera.eveviewer.actions;
using calnera.eveviewer.Services;
using calnera.eveviewer.bookmarks;
using calnera.eveviewer.core;
using calnera.eveviewer.highres;
using calnera.eveviewer.scripting.enums;
using calnera.eveviewer.segmenttable.scripting;
using calnera.eveviewer.viewer;
using calnera.eveviewer.viewer.statistics;
using calnera.ImageAbstraction;
using ImageCore.Interop;
using Newtonsoft.Json;
using TeltaTec.Export;
using TeltaTec.Scripting;
using TeltaTec.Utils;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using RenderMode = calnera.eve.RenderMode;
using Camera = calnera.eveviewer.model.Camera;

namespace calnera.eveviewer.scripting
{
    /// <summary>
    /// Scripts see this as calnera.Viewer4D with calnera.Viewer as its base type; GetViewerContext,
    /// used by copy_to_clipboard, comes from the PyViewer base class.
    /// </summary>
    [ScriptingType("calnera.Viewer4D", BaseType = "calnera.Viewer")]
    [ScriptingDoc("Represents a viewer with 4D capabilities in calnera Pro.")]
    public class PyViewer4D : PyViewer
    {

        #region Constants

        #region Rotation

        /// <summary>
        /// These axis values are passed unchanged as the first argument of rotate_model, which
        /// hands the int to EveModelAdapter.RotateModel without any mapping here.
        /// </summary>
        [ScriptingDoc("Rotation around the viewer's X axis.")]
        public static readonly int ROTATION_NONE = 0;

        [ScriptingDoc("Rotation around the viewer's Y axis.")]
        public static readonly int ROTATION_HORIZONTAL = 1;

        [ScriptingDoc("Rotation around the viewer's Z axis.")]
        public static readonly int ROTATION_VERTICAL = 2;

        #endregion

        #region Light Mode

        /// <summary>
        /// These light mode values are for set_lighting_properties, which casts the int straight to
        /// LightMode; get_lighting_properties hands back the LightMode value itself, not one of
        /// these ints.
        /// </summary>
        [ScriptingDoc("No lighting effects")]
        public static readonly int NONE = 0;

        [ScriptingDoc("Simple lighting effects")]
        public static readonly int SIMPLE = 1;

        [ScriptingDoc("Full lighting effects")]
        public static readonly int FULL = 2;

        #endregion

        #region Render mode

        /// <summary>
        /// These are declared const, not static readonly like the other groups, because
        /// set_render_mode uses them as switch case labels, and C# only accepts compile-time
        /// constants there.
        /// </summary>
        [ScriptingDoc("Render Mode NONE")]
        public const int RENDER_NONE = 0;

        [ScriptingDoc("Render Mode VOLUMETRIC")]
        public const int VOLUMETRIC = 1;

        [ScriptingDoc("Render Mode MAXIMUM_INTENSITY")]
        public const int MAXIMUM_INTENSITY = 2;

        /// <summary>
        /// TRANSPARENCY has no RenderMode of its own: it is stored as Volumetric plus the
        /// Transparency enhancement mode, and get_render_mode rebuilds it from that pair.
        /// </summary>
        [ScriptingDoc("Render Mode TRANSPARENCY")]
        public const int TRANSPARENCY = 3;
        #endregion

        #endregion


        /// <summary>
        /// This view model backs every adapter-based feature; if it is null, each getAdapter lookup
        /// throws.
        /// </summary>
        private IAdaptable viewer;

        public PyViewer4D(IAdaptable viewModel)
        {
            this.viewer = viewModel;
        }

        #region Utilities

        /// <summary>
        /// Looks up the adapter on every call instead of caching it, so whatever the view model
        /// returns at that moment is used. A null view model and a missing adapter both end in
        /// NotSupportedException, which is what scripts get for any feature this viewer lacks.
        /// </summary>
        private T getAdapter<T>() where T : class
        {
            var viewModel = viewer;
            var adapter = viewModel?.GetAdapter<T>();
            if (adapter != null)
            {
                return adapter;
            }
            throw new NotSupportedException("The current viewer does not support this operation.");
        }

        #endregion

        #region Zoom

        [ScriptingDoc("Sets the current zoom of the viewer.\r\n\r\n:param percent: The zoom in percent")]
        public void set_model_zoom(float percent)
        {
            var scaling = getAdapter<EveModelAdapter>();
            // The percent is stored in ModelScaling as given; no range is checked here.
            scaling.ModelScaling = percent;
        }

        [ScriptingDoc("Returns the current zoom of the viewer.\r\n\r\n:return: The zoom in percent")]
        public float get_model_zoom()
        {
            var scaling = getAdapter<EveModelAdapter>();
            return scaling.ModelScaling;
        }

        #endregion

        #region Rotation

        [ScriptingDoc("Rotates the camera.\r\n\r\n:param axis: The axis to rotate around. See statics in this class for further information\r\n:param degrees: The amount of rotation in degrees")]
        public void rotate_model(int axis, float degrees)
        {
            var rotating = getAdapter<EveModelAdapter>();
            // The axis is expected to be one of the ROTATION_ constants but is not validated here;
            // RotateModel receives it as a raw int.
            rotating.RotateModel(axis, degrees);
        }

        #endregion

        #region Camera

        [ScriptingDoc("Returns the camera object for the viewer.\r\n\r\n:return: The current camera for the viewer")]
        public PyCamera get_camera()
        {
            var camera = getAdapter<Camera>();
            // A new PyCamera wrapper is made on every call around whatever Camera the view model
            // returns.
            return new PyCamera(camera);
        }

        #endregion

        #region Storyboard / Translators

        [ScriptingDoc("Returns the viewer's storyboard.\r\n\r\n:return: The viewer's storyboard")]
        public PyStoryboard get_storyboard()
        {
            var storyboard = getAdapter<ScriptingStoryboardAdapter>();
            // A new PyStoryboard wrapper is made on every call around the current storyboard
            // adapter.
            return new PyStoryboard(storyboard);
        }

        [ScriptingDoc("Opens the storyboard ui.")]
        public void open_storyboard_ui()
        {
            var storyboard = getAdapter<ScriptingStoryboardAdapter>();
            storyboard.OpenStoryboardUI();
        }

        [ScriptingDoc("Closes the storyboard ui.")]
        public void close_storyboard_ui()
        {
            var storyboard = getAdapter<ScriptingStoryboardAdapter>();
            storyboard.CloseStoryboardUI();
        }

        [ScriptingDoc("Export the current storyboard as a movie.\r\n\r\n:param filename: The fully qualified path name\r\n:param export_settings: The export settings. See calnera_4d.MovieExportSettings for further information")]
        public void export_movie(string filename, PyMovieExportSettings export_settings)
        {
            // The local named viewer hides the field and holds the storyboard adapter.
            // export_settings must not be null, because its ExportSettings property is read
            // directly.
            var viewer = getAdapter<ScriptingStoryboardAdapter>();
            viewer.ExportMovie(filename, export_settings.ExportSettings);
        }

        #endregion

        #region Bookmarks Interface

        [ScriptingDoc("Imports bookmarks from a file and adds them to the bookmarks list.\r\n\r\n:param filename: The fully qualified path name")]
        public void import_bookmarks(string filename)
        {
            var bookmarks = getAdapter<BookmarkHandler>();
            bookmarks.ImportBookmarks(filename);
        }

        [ScriptingDoc("Exports current bookmarks to a file.\r\n\r\n:param filename: The fully qualified path name")]
        public void export_bookmarks(string filename)
        {
            var bookmarks = getAdapter<BookmarkHandler>();
            bookmarks.ExportBookmarks(filename);
        }

        [ScriptingDoc("Creates a new bookmark.")]
        public void create_bookmark()
        {
            var bookmarks = getAdapter<BookmarkHandler>();
            bookmarks.CreateBookmark();
        }

        [ScriptingDoc("Removes a bookmark.\r\n\r\n:param position: The position of the bookmark to be removed")]
        public void remove_bookmark(int position)
        {
            var bookmarks = getAdapter<BookmarkHandler>();
            // The position is passed straight to the handler; this method adds no range check of
            // its own.
            bookmarks.RemoveBookmark(position);
        }

        [ScriptingDoc("Returns the number of bookmarks.")]
        public int get_bookmarks_count()
        {
            var bookmarks = getAdapter<BookmarkHandler>();
            return bookmarks.BookmarkCount;
        }

        [ScriptingDoc("Loads a bookmark.\r\n\r\n:param position: The position of the bookmark to be loaded")]
        public void apply_bookmark(int position)
        {
            var bookmarks = getAdapter<BookmarkHandler>();
            bookmarks.ApplyBookmark(position);
        }

        /// <summary>
        /// Applying a bookmark can leave objects and surfaces still loading, so a script can poll
        /// this after apply_bookmark before it works on the scene.
        /// </summary>
        [ScriptingDoc("Checks if loading objects and surfaces from a bookmark is finished.\r\n\r\n:return: True if objects and surfaces finished loading, False otherwise")]
        public bool is_loading_finished()
        {
            var bookmarks = getAdapter<BookmarkHandler>();
            return bookmarks.IsLoadingFinished();
        }

        [ScriptingDoc("Removes all bookmarks.")]
        public void clear_bookmarks()
        {
            var bookmarks = getAdapter<BookmarkHandler>();
            bookmarks.ClearBookmarks();
        }

        #endregion

        #region Image Capture and Export

        /// <summary>
        /// data_resolution defaults to -1 and ui_scaling to 1.0; both, together with filename and
        /// render_resolution, go unchanged to HighresImageExporter.ExportImage.
        /// </summary>
        [ScriptingDoc("Captures the current scene as an image.\r\n\r\n:param render_resolution: The desired width and height of the image\r\n:param data_resolution: The desired resolution of the data in percent. See calnera_4d.MovieExportSettings statics for further information\r\n:param ui_scaling: The desired scaling of ui elements, such as the scalebar, or text")]
        public void capture_and_save_image(string filename, Size render_resolution, int data_resolution = -1, float ui_scaling = 1.0f)
        {
            // The lookup and the export are wrapped in a delegate for BrowserUI.RunUI, so a
            // NotSupportedException from getAdapter is raised inside that call, not before it.
            BrowserUI.RunUI(() =>
            {
                var exporter = getAdapter<HighresImageExporter>();
                exporter.ExportImage(filename, render_resolution, data_resolution, ui_scaling);
            });
        }

        #endregion

        #region ClippingPlanes

        [ScriptingDoc("Returns a specific clipping plane.\r\n\r\n:param clipping_plane: The clipping plane index. Can be 0 for XY, 1 for XZ, and 2 for YZ")]
        public PyClippingPlane get_clipping_plane(int clipping_plane)
        {
            var clipping_settings = getAdapter<ClippingSettingsModel>();
            // The index is cast straight to ClippingPlaneDimension with no range check. 0, 1 and 2
            // are the documented planes; any other value is left to the ClippingPlanes indexer.
            return new PyClippingPlane(clipping_settings.ClippingPlanes[(ClippingPlaneDimension)clipping_plane]);
        }

        [ScriptingDoc("Updates a viewer's clipping plane.\r\n\r\n:param clipping_plane: The clipping plane containing the new settings. See calnera_4d.ClippingPlane for further information")]
        public void set_clipping_plane(PyClippingPlane clipping_plane)
        {
            var clipping_settings = getAdapter<ClippingSettingsModel>();
            // The plane is stored under the dimension given by its own id, so the id carried by
            // the wrapper decides which plane is replaced.
            clipping_settings.ClippingPlanes[(ClippingPlaneDimension)clipping_plane.id] = clipping_plane.ClippingPlane;
        }

        #endregion

        #region Opacity Curves

        [ScriptingDoc("Imports an opacity curve from a file, to use as the current opacity curve.\r\n\r\n:param filename: The fully qualified path name to the file")]
        public void import_opacity_curve(string filename)
        {
            // The file must hold a JSON array of points with X and Y fields, which is the shape
            // export_opacity_curve writes. Each point's X becomes the sample location and its Y
            // the value; for example, {"X":0.5,"Y":0.2} gives Sample(0.5, 0.2).
            var json = File.ReadAllText(filename);
            var points = JsonConvert.DeserializeObject<PointF[]>(json);
            var samples = new List<OpacityCurve.Sample>();
            foreach (var point in points)
            {
                samples.Add(new OpacityCurve.Sample(point.X, point.Y));
            }
            var curve = new OpacityCurve(samples.ToArray());
            var opacity_provider = getAdapter<IOpacityCurveProvider>();
            // Channel -1 is the value set_opacity_curve documents for all channels, and the curve
            // goes through the normalized setter, so the file's values are taken as normalized.
            opacity_provider.SetNormalizedOpacityCurve(-1, curve);
        }

        [ScriptingDoc("Exports the current opacity curve to a file.\r\n\r\n:param filename: The fully qualified path name to the file\r\n:param channel: The channel of the opacity curve.")]
        public void export_opacity_curve(string filename, int channel)
        {
            var opacity_provider = getAdapter<IOpacityCurveProvider>();
            // The normalized curve is always the one exported here, which matches how
            // import_opacity_curve reads the file back.
            var curve = opacity_provider.GetNormalizedOpacityCurve(channel);
            var points = new List<PointF>(curve.Samples.Count());
            foreach (var sample in curve.Samples)
            {
                // Location and value are narrowed with a float cast to fit PointF before being
                // written as JSON.
                points.Add(new PointF((float)sample.Location, (float)sample.Value));
            }
            var json = JsonConvert.SerializeObject(points.ToArray());
            File.WriteAllText(filename, json);
        }

        [ScriptingDoc("Sets the specified opacity curve for the specified channel.\r\n\r\n:param opacity_curve: The opacity curve\r\n:param channel: The channel. Omitting this value indicates all channels\r\n:param is_normalized: True if the curve is normalized, False otherwise. Defaults to True")]
        public void set_opacity_curve(PyOpacityCurve opacity_curve, int channel = -1, bool is_normalized = true)
        {
            var opacity_provider = getAdapter<IOpacityCurveProvider>();
            // is_normalized only chooses which provider setter runs; the curve object is the same
            // either way, so the caller must pass values that fit the flag.
            if (is_normalized)
            {
                opacity_provider.SetNormalizedOpacityCurve(channel, opacity_curve.Curve);
            }
            else
            {
                opacity_provider.SetOpacityCurve(channel, opacity_curve.Curve);
            }
        }

        [ScriptingDoc("Returns the opacity curve for the specified channel.\r\n\r\n:param channel: The channel\r\n:param is_normalized: True if the returned curve should be normalized, False otherwise. Defaults to True")]
        public PyOpacityCurve get_opacity_curve(int channel, bool is_normalized = true)
        {
            var opacity_provider = getAdapter<IOpacityCurveProvider>();
            // As in set_opacity_curve, the flag only chooses between the normalized and the raw
            // getter on the provider.
            if (is_normalized)
            {
                var curve = opacity_provider.GetNormalizedOpacityCurve(channel);
                return new PyOpacityCurve(curve);
            }
            else
            {
                var curve = opacity_provider.GetOpacityCurve(channel);
                return new PyOpacityCurve(curve);
            }
        }

        [ScriptingDoc("Creates an impromptu opacity curve with the given values.\r\nThe resulting opacity curve can either be normalized or non-normalized.\r\n\r\n:param threshold: The lowest intensity value of the ramp\r\n:param ramp: The length of the ramp\r\n:param max_opacity: The maximum opacity value reached at the end of the ramp\r\n:return: The newly created opacity curve")]
        public PyOpacityCurve create_opacity_ramp(float threshold, float ramp, float max_opacity)
        {
            // The ramp is four samples: zero up to threshold, then a straight rise to max_opacity
            // at threshold + ramp, then flat to 1. For example, threshold 0.2, ramp 0.3 and max
            // 0.8 give (0,0), (0.2,0), (0.5,0.8), (1,0.8). Nothing is applied to the viewer; pass
            // the result to set_opacity_curve.
            var curve = new OpacityCurve(new OpacityCurve.Sample[] { new OpacityCurve.Sample(0, 0), new OpacityCurve.Sample(threshold, 0), new OpacityCurve.Sample(threshold + ramp, max_opacity), new OpacityCurve.Sample(1, max_opacity) });
            return new PyOpacityCurve(curve);
        }

        [ScriptingDoc("Returns a specific opacity curve preset.\r\n\r\n:param name: The name of the preset. This is used for both, standard and custom presets. Standard Presets can be found as constants in calnera4D.OpacityCurve")]
        public PyOpacityCurve get_preset(string name)
        {
            var presetProvider = getAdapter<IOpacityPresetProvider>();

            // Default presets are searched before custom ones, so a custom preset that shares a
            // default's name is never returned. The string == match is exact and case-sensitive.
            var preset = presetProvider.DefaultPresets
                .Where(p => p.Name == name)
                .FirstOrDefault();
            if (preset == null)
            {
                preset = presetProvider.CustomPresets
                .Where(p => p.Name == name)
                .FirstOrDefault();
            }

            if (preset != null)
            {
                // A new OpacityCurve is built from the preset's SamplePoints, with X as location
                // and Y as value, in the same way import_opacity_curve reads points.
                var points = preset.SamplePoints;
                var samples = new List<OpacityCurve.Sample>(points.Length);
                foreach (var point in points)
                {
                    samples.Add(new OpacityCurve.Sample(point.X, point.Y));
                }
                return new PyOpacityCurve(new OpacityCurve(samples.ToArray()));
            }

            // An unknown name gives null rather than an exception, so scripts must check the
            // result.
            return null;
        }

        #endregion

        #region Lighting

        [ScriptingDoc("Sets several lighting properties.\r\n\r\n:param effects: Optional Parameter. Sets the lighting constants in this class.\r\n:param intensity: Optional Parameter. Set the lighting's intensity.\r\n:param azimuth: Optional Parameter. Set the lighting's azimuth.\r\n:param elongation: Optional Parameter. Set the lighting's elongation.\r\n:param volume_shininess: Optional Parameter. Set the lighting's volumne shininess.\r\n:param geometry_shininess: Optional Parameter. Set the lighting's geometry shininess.")]
        public void set_lighting_properties(int effects = -1, float intensity = -1, float azimuth = -1, float elongation = -1, float volume_shininess = -1, float geometry_shininess = -1)
        {
            var lighting_settings = getAdapter<LightingSettingsModel>();

            // -1 means "leave unchanged", so each property is written only when its argument
            // differs from -1, and a real value of -1 can't be set through this method. For
            // example, set_lighting_properties(intensity=0.5) changes only Intensity.
            if (effects is not -1)
            {
                lighting_settings.LightMode = (LightMode)effects;
            }
            if (intensity is not -1)
            {
                lighting_settings.Intensity = intensity;
            }
            if (azimuth is not -1)
            {
                lighting_settings.Azimuth = azimuth;
            }
            if (elongation is not -1)
            {
                lighting_settings.Elongation = elongation;
            }
            if (volume_shininess is not -1)
            {
                lighting_settings.VolumeShininess = volume_shininess;
            }
            if (geometry_shininess is not -1)
            {
                lighting_settings.GeometryShininess = geometry_shininess;
            }
        }

        [ScriptingDoc("Gets several lighting properties. See set_lighting_properties for more information.")]
        public object[] get_lighting_properties()
        {
            var lighting_settings = getAdapter<LightingSettingsModel>();
            // The values come back in the same order as the parameters of set_lighting_properties,
            // with the light mode as a boxed LightMode rather than an int.
            return [lighting_settings.LightMode, lighting_settings.Intensity, lighting_settings.Azimuth, lighting_settings.Elongation, lighting_settings.VolumeShininess, lighting_settings.GeometryShininess];
        }

        #endregion

        #region ZScaling

        [ScriptingDoc("Sets the z scaling.\r\n\r\n:param scaling: The new z scaling.")]
        public void set_z_scaling(float scaling)
        {
            var render_service = getAdapter<RenderService>();
            // The scaling goes to RenderService unchanged; any limits on it are the service's.
            render_service.SetZScale(scaling);
        }

        [ScriptingDoc("Gets the z scaling.\r\n\r\n:return: The current z scaling.")]
        public float get_z_scaling()
        {
            var render_service = getAdapter<RenderService>();
            return render_service.GetZScale();
        }

        #endregion

        #region ROI

        [ScriptingDoc("Reset region of interest to default.")]
        public void reset_roi()
        {
            var clipping_settings = getAdapter<ClippingSettingsModel>();
            clipping_settings.ResetRoi();
        }

        [ScriptingDoc("Set region of interest.\r\n\r\n:param x: x coordinate of roi.\r\n:param y: y coordinate of roi.\r\n:param z: z coordinate of roi.\r\n:param width: width of roi.\r\n:param height: height of roi.\r\n:param depth: depth of roi.")]
        public void set_roi(int x, int y, int z, int width, int height, int depth)
        {
            var clipping_settings = getAdapter<ClippingSettingsModel>();
            // A new ClippingRegion replaces the current one in a single assignment, so all six
            // values must be given each time. x, y and z go to X, Y and Z; width, height and depth
            // go to SizeX, SizeY and SizeZ.
            clipping_settings.ClippingRegion = new ClippingRegion()
            {
                X = x,
                Y = y,
                Z = z,
                SizeX = width,
                SizeY = height,
                SizeZ = depth,
            };
        }

        [ScriptingDoc("Get roi values.")]
        public int[] get_roi()
        {
            var clipping_settings = getAdapter<ClippingSettingsModel>();
            // The order matches the parameters of set_roi, so this result can be passed back to
            // set_roi unpacked in order.
            return [clipping_settings.ClippingRegion.X, clipping_settings.ClippingRegion.Y, clipping_settings.ClippingRegion.Z, clipping_settings.ClippingRegion.SizeX, clipping_settings.ClippingRegion.SizeY, clipping_settings.ClippingRegion.SizeZ];
        }

        #endregion

        #region Render Mode

        [ScriptingDoc("Sets the render mode.\r\n\r\n:param render_mode: The new render mode")]
        public void set_render_mode(int render_mode)
        {
            var render_service = getAdapter<RenderService>();
            // Values other than the four render constants match no case and leave the mode
            // unchanged, without an error.
            switch (render_mode)
            {
                case RENDER_NONE:
                    render_service.SetRenderMode(RenderMode.None);
                    break;
                case VOLUMETRIC:
                    render_service.SetRenderMode(RenderMode.Volumetric);
                    break;
                case MAXIMUM_INTENSITY:
                    render_service.SetRenderMode(RenderMode.MaximumIntensity);
                    break;
                case TRANSPARENCY:
                    render_service.SetRenderMode(RenderMode.Volumetric, VolumetricEnhancementMode.Transparency);
                    break;
            }
        }

        [ScriptingDoc("Gets the current render mode.")]
        public int get_render_mode()
        {
            var render_service = getAdapter<RenderService>();
            // The checks run in order: None, then MaximumIntensity, then Volumetric with
            // Transparency. Any other state, including Volumetric with a different enhancement
            // mode, is reported as VOLUMETRIC.
            if (render_service.GetRenderMode() == RenderMode.None)
            {
                return RENDER_NONE;
            }
            else if (render_service.GetRenderMode() == RenderMode.MaximumIntensity)
            {
                return MAXIMUM_INTENSITY;
            }
            else if (render_service.GetRenderMode() == RenderMode.Volumetric && render_service.GetVolumetricEnhancementMode() == VolumetricEnhancementMode.Transparency)
            {
                return TRANSPARENCY;
            }
            else
            {
                return VOLUMETRIC;
            }
        }
        #endregion

        #region Clipboard

        [ScriptingDoc("Copies the viewer's content as a screenshot to the clipboard.")]
        public void copy_to_clipboard()
        {
            // Runs through the action manager instead of an adapter: the screenshot action is
            // called with the viewer context from the base class and "scripting" as the last
            // argument. No getAdapter check happens here.
            BrowserUI.ActionManager.runActionWithLogging(ScreenshotScriptingAction.Id, GetViewerContext(), null, "scripting");
        }

        #endregion
    }
}
