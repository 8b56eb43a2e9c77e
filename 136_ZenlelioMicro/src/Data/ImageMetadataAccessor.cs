/*
 * Turns data paths and metadata ids into display values for images and other objects, and writes
 * values back along a path. Each GetData overload lets EvaluatePathForData handle URLs, '/'-rooted
 * and application paths first; for image accessors the path is then mapped to a pool id that
 * GetDataFromId dispatches to private metadata formatters. If that yields null, IGetData.GetData,
 * a retry with the id's value path, reflection via GetDataRecursively and, only after the id
 * switch's default branch, IResolvePathService are tried in turn. GetDataFromId may rewrite the
 * path by reference for those later steps. The class keeps no state of its own.
 */
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Data;
using Zenlelio.Micro.Imaging.View;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.SharedPatterns.Collections;
using Zenlelio.Micro.Utilities;

using DocumentBase = Zenlelio.Micro.Document.DocumentBase;
using Scaling = Zenlelio.Micro.Document.Scaling;
using Resources = Zenlelio.Micro.Imaging.Resources;

namespace Zenlelio.Micro.Data
{
    public static class ImageMetadataAccessor
    {
        /// <summary>
        /// Resolves a path against an IGetData source. A null path returns null at once; otherwise
        /// the steps run in a fixed order and the first non-null result wins, so an earlier step
        /// that returns an empty string hides every later one.
        /// </summary>
        public static object? GetData(IGetData getDataObject, string? path)
        {
            if (path == null)
            {
                return null;
            }

            // Kept so the caller's text can be restored if the id step leaves the path null; a
            // non-null rewrite from that step is kept and used by all later lookups.
            string originalPath = path;

            // Web URLs, '/'-rooted namespace paths and application paths end the lookup here, and
            // their result is returned even when it is null. The call may also replace an
            // 'Application/' path with its pool id and still return false.
            if (EvaluatePathForData(getDataObject, ref path, out object? dataFromPath))
            {
                return dataFromPath;
            }

            // Only accessor objects take part in the id switch; any other IGetData skips straight
            // to the direct lookup.
            ImageAccessor? imageAccessor = getDataObject as ImageAccessor;

            // After the call for GetDataFromId the path might be changed.
            // In IResolvePathService.ResolvePath method we have to look for an positive or negative answer
            bool tryResolvePathService = false;

            if (imageAccessor != null)
            {
                // If there is a direct conversation id id/path wie call here
                string id = GetIdFromPath(path);

                // GetDataFromId returns a formatted value for known ids, or null; in the null case
                // it may have replaced path with a metadata path, for example for the document
                // title, and may have set the flag that allows the resolve service at the end.
                var returnedData = GetDataFromId(id, imageAccessor, ref path, ref tryResolvePathService);
                if (returnedData != null)
                {
                    return returnedData;
                }
            }

            if (path == null)
            {
                path = originalPath;
            }

            // First we try to get the value from the provided path.
            object? retValue = null;

            if (getDataObject != null)
            {
                // First direct lookup, with the path as it stands after the id step.
                retValue = getDataObject.GetData(path);
            }

            // If the path is itself a pool id with a value path, the retry reads that value path
            // instead; for an undefined id GetPathFromId returns the text unchanged and the same
            // lookup simply runs a second time.
            if (retValue == null && getDataObject != null)
            {
                // if we search again we check the id to path caversion
                path = GetPathFromId(path);
                retValue = getDataObject.GetData(path);
            }

            // Check for recursively if all fails.
            if (retValue == null)
            {
                // The last local attempt walks the object's own properties by reflection;
                // getDataObject may be null here, and GetDataRecursively then returns null.
                path = GetPathFromId(path);
                retValue = GetDataRecursively(getDataObject, path);
            }

            if (tryResolvePathService && retValue == null)
            {
                // The service is asked only when the id fell into the default branch of
                // GetDataFromId and every other step returned null; without a registered service
                // the result stays null.
                var resolvePathService = ApplicationServiceProvider.Instance.TryGetService<IResolvePathService>();
                if (resolvePathService != null)
                {
                    retValue = resolvePathService.ResolvePath(getDataObject, path);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Same chain as the IGetData overload, but for an image document: an accessor created from
        /// the document serves the id switch and the direct lookups, while reflection and the
        /// resolve service receive the document itself.
        /// </summary>
        public static object? GetData(ImageDocument? imageDocument, string? path)
        {
            if (path == null)
            {
                return null;
            }

            string originalPath = path;

            if (EvaluatePathForData(imageDocument, ref path, out object? dataFromPath))
            {
                return dataFromPath;
            }

            // A fresh accessor is created on each call that gets past the prefix checks; the
            // document must not be null at this point.
            ImageAccessor? imageAccessor = imageDocument!.CreateAccessor();

            // After the call for GetDataFromId the path might be changed.
            // In IResolvePathService.ResolvePath method we have to look for an positive or negative answer
            bool tryResolvePathService = false;

            if (imageAccessor != null)
            {
                // If there is a direct conversation id id/path wie call here
                string id = GetIdFromPath(path);

                object? returnedData = GetDataFromId(id, imageAccessor, ref path, ref tryResolvePathService);

                if (returnedData != null)
                {
                    return returnedData;
                }
            }

            if (path == null)
            {
                path = originalPath;
            }

            // First we try to get the value from the provided path.
            object? retValue = null;

            // Direct lookups go through the accessor only if it implements IGetData; otherwise
            // they are skipped and reflection on the document is the next step.
            var getData = imageAccessor as IGetData;
            if (getData != null)
            {
                retValue = getData.GetData(path);
            }

            if (retValue == null && getData != null)
            {
                // if we search again we check the id to path caversion
                path = GetPathFromId(path);
                retValue = getData.GetData(path);
            }

            // Check for recursively if all fails.
            if (retValue == null)
            {
                path = GetPathFromId(path);
                // Reflection runs on the document, not on the accessor, so property paths in this
                // step are relative to the document.
                retValue = GetDataRecursively(imageDocument, path);
            }

            if (tryResolvePathService && retValue == null)
            {
                var resolvePathService = ApplicationServiceProvider.Instance.TryGetService<IResolvePathService>();
                if (resolvePathService != null)
                {
                    retValue = resolvePathService.ResolvePath(imageDocument, path);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Forwards to GetDataFromObject, which picks the image document or accessor handling by
        /// the object's runtime type; a null path returns null before that.
        /// </summary>
        public static object? GetData(DocumentBase? document, string? path)
        {
            if (path == null)
            {
                return null;
            }
            return GetDataFromObject(document, path);
        }

        /// <summary>
        /// Same chain for an image accessor, which serves both as the target of the id switch and
        /// as the IGetData source; reflection and the resolve service also receive it.
        /// </summary>
        public static object? GetData(ImageAccessor root, string? path)
        {
            if (path == null)
            {
                return null;
            }

            string originalPath = path;

            if (EvaluatePathForData(root, ref path, out object? dataFromPath))
            {
                return dataFromPath;
            }

            ImageAccessor? imageAccessor = root;

            // After the call for GetDataFromId the path might be changed.
            // In IResolvePathService.ResolvePath method we have to look for an positive or negative answer
            bool tryResolvePathService = false;

            if (imageAccessor != null)
            {
                // If there is a direct conversation id id/path wie call here
                string id = GetIdFromPath(path);

                object? returnedData = GetDataFromId(id, imageAccessor, ref path, ref tryResolvePathService);

                if (returnedData != null)
                {
                    return returnedData;
                }
            }

            if (path == null)
            {
                path = originalPath;
            }

            // First we try to get the value from the provided path.
            object? retValue = null;

            // ImageAccessor converts to IGetData here, so root is the lookup source; the fallback
            // to imageAccessor only matters if root is null, and the two refer to the same object.
            IGetData? getData = root;
            if (getData == null)
            {
                getData = imageAccessor;
            }

            if (getData != null)
            {
                retValue = getData.GetData(path);
            }

            if (retValue == null && getData != null)
            {
                // if we search again we check the id to path caversion
                path = GetPathFromId(path);
                retValue = getData.GetData(path);
            }

            // Check for recursively if all fails.
            if (retValue == null)
            {
                path = GetPathFromId(path);
                // Reflection on the accessor itself, with the id-to-path mapping applied to the
                // path once more.
                retValue = GetDataRecursively(root, path);
            }

            if (tryResolvePathService && retValue == null)
            {
                var resolvePathService = ApplicationServiceProvider.Instance.TryGetService<IResolvePathService>();
                if (resolvePathService != null)
                {
                    retValue = resolvePathService.ResolvePath(root, path);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Walks a '/'-separated path from root: an IXStorage tree is asked for the whole path
        /// first, bracketed collection paths go to ResolveCollectionPath, and otherwise the first
        /// token is read as a property or invoked as a method and the rest is resolved on that
        /// result. For example 'Metadata/Information/Document/Title' reads Metadata, then recurses
        /// with 'Information/Document/Title'. A null root or path, or a missing property anywhere
        /// on the way, gives null.
        /// </summary>
        public static object? GetDataRecursively(object? root, string? path)
        {
            if (root == null)
            {
                return null;
            }

            if (path == null)
            {
                return null;
            }

            object? retValue = null;
            string? remainingPath = null;

            // First we check if the object supports IXStorage and try to retrieve the data from there.
            if (root is IXStorage rootIStorage)
            {
                // FindPath gets the whole path, so a storage hit consumes every segment;
                // remainingPath stays null and no recursion follows.
                var rootStorage = rootIStorage.FindPath(path);
                if (rootStorage != null)
                {
                    retValue = rootStorage.Value;
                }
            }

            // check for collection
            if (retValue == null &&
                (path.Contains('[')))
            {
                // ResolveCollectionPath returns an empty string rather than null when nothing
                // matches, so a path containing '[' never reaches the property lookup below.
                retValue = ResolveCollectionPath(root, path);
            }

            // Do the regular lookup if all fails
            if (retValue == null)
            {
                // A leading '?' marks a query left over from GetNextPathToken: 'Count?x' yields
                // the token 'Count' and the remainder '?x', and this branch then returns the Count
                // value itself, so the query text is ignored.
                if (path.StartsWith("?"))
                {
                    return root;
                }

                // Splits off the first segment; remainingPath becomes an empty string or the rest,
                // and drives the recursion at the end.
                string nextToken = GetNextPathToken(path, out remainingPath);
                // A token with '(' is taken as a method call. Splitting 'Format(a, b)' on '(', ')'
                // and ',' gives 'Format', 'a', ' b' and an empty string; the name is the first
                // piece and the arguments are the trimmed non-empty rest, here 'a' and 'b'.
                if (nextToken.Contains('('))
                {
                    //get propert for path
                    string[] token = nextToken.Split(new char[] { '(', ')', ',' });
                    // GetMethod by name alone throws AmbiguousMatchException on overloaded names;
                    // that case yields the exception text, like a failing call.
                    MethodInfo? method;
                    try
                    {
                        method = root.GetType().GetMethod(token[0]);
                    }
                    catch (AmbiguousMatchException e)
                    {
                        method = null;
                        retValue = e.Message;
                    }
                    if (method != null)
                    {
                        // Arguments reach Invoke as strings, so only methods taking that many
                        // string parameters can succeed; a count or type mismatch, or an exception
                        // thrown inside the method, is caught and the caught exception's message
                        // becomes the value.
                        var parameterList = new List<string>();
                        for (int i = 1; i < token.Length; i++)
                        {
                            string parameter = token[i].Trim();
                            if (!string.IsNullOrEmpty(parameter))
                            {
                                parameterList.Add(parameter);
                            }
                        }

                        try
                        {
                            retValue = method.Invoke(root, parameterList.ToArray());
                        }
                        catch (Exception e)
                        {
                            retValue = e.Message;
                        }
                    }
                }
                else
                {
                    // Without parentheses the token is a public property name, matched
                    // case-sensitively; a missing property leaves retValue null and the recursion
                    // below then returns null.
                    var property = root.GetType().GetProperty(nextToken);
                    if (property != null)
                    {
                        retValue = property.GetValue(root, null);
                    }
                }                
            }

            // Continues on the value just read; a null value ends the walk with null through the
            // root check at the top.
            if (!string.IsNullOrEmpty(remainingPath))
            {
                retValue = GetDataRecursively(retValue, remainingPath);
            }

            return retValue;
        }

        /// <summary>
        /// Writes value at the end of a path and reports whether a target was found. '/'-rooted
        /// paths switch root to the namespace object; an IXStorage root opens the path and stores
        /// the value there; otherwise every segment but the last is read as a property and the last
        /// is assigned. A null root returns false; the path itself is dereferenced before any
        /// check, so callers must pass one.
        /// </summary>
        public static bool SetData(object? root, string? path, object? value)
        {
            if (root == null)
            {
                return false;
            }

            bool retValue = false;

            // Ordinal comparison, as in EvaluatePathForData; the path after the namespace key is
            // then written on the resolved object.
            if (path.StartsWith("/", StringComparison.Ordinal))
            {
                var nsObject = ResolveObjectNamespace(path, out string nsPath);

                if (nsObject == null)
                {
                    return false;
                }
                return SetData(nsObject, nsPath, value);
            }

            // First we check if the object supports IXStorage and try to retrieve the data from there.
            if (root is IXStorage rootIStorage)
            {
                // OpenPath is used here, where the read side uses FindPath; a non-null node counts
                // as success once SetValue has been called on it.
                var rootStorage = rootIStorage.OpenPath(path);
                if (rootStorage != null)
                {
                    rootStorage.SetValue(value);
                    retValue = true;
                }
            }

            if (!retValue)
            {
                // Reflection fallback: each call consumes one segment, so 'A/B' reads property A
                // and recurses with 'B' on its value.
                string nextToken = GetNextPathToken(path, out string? remainingPath);
                var property = root.GetType().GetProperty(nextToken);
                if (property != null)
                {
                    if (!string.IsNullOrEmpty(remainingPath))
                    {
                        // A null intermediate value makes the recursive call return false.
                        retValue = SetData(property.GetValue(root), remainingPath, value);
                    }
                    else
                    {
                        // SetValue throws for a property without a setter or for an incompatible
                        // value; such exceptions are not caught here and reach the caller.
                        property.SetValue(root, value, null);
                        retValue = true;
                    }
                }
            }

            return retValue;
        }

        /// <summary>
        /// Formats one exposure time or a 'start-end' range. The text is split on '-', at most two
        /// parts are read as invariant doubles and truncated to whole numbers, and each non-zero
        /// part becomes a TimeSpan of value/100 ticks rounded to nearest. For '2000000-4000000'
        /// this gives 20000 and 40000 ticks, formatted by GetFormattedTime and joined with ' - '; a
        /// zero part is left out, and null or empty input gives an empty string.
        /// </summary>
        public static string GetFormattedExposureTimeString(string exposureTimeString)
        {
            string timeString = string.Empty;
            if (!string.IsNullOrEmpty(exposureTimeString))
            {
                string[] exposureTimes = exposureTimeString.Split('-');
                // Parts beyond the second are ignored.
                int length = Math.Min(exposureTimes.Length, 2);
                for (int i = 0; i < length; ++i)
                {
                    // The cast to long drops any fraction before scaling, so '150.9' counts as
                    // 150.
                    long exposureTime = (long)PropertyConverter.GetDoubleFromInvariantString(exposureTimes[i]);
                    if (exposureTime != 0)
                    {
                        if (!string.IsNullOrEmpty(timeString))
                        {
                            timeString += " - ";
                        }
                        timeString += GetFormattedTime(TimeSpan.FromTicks((long)(exposureTime * 1e-2 + 0.5))); //1/100us -> ns
                    }
                }
            }
            return timeString;
        }

        /// <summary>
        /// Uses the left edge of the element's bounds as the X value; a null element gives an empty
        /// string.
        /// </summary>
        public static string GetPositionX(GraphicElement? element, ImageAccessor? imageAccessor)
        {
            if (element == null)
            {
                return string.Empty;
            }
            return GetPosition(element.Bounds.Left, ImageDimension.X, imageAccessor);
        }

        /// <summary>
        /// Uses the top edge of the element's bounds as the Y value; a null element gives an empty
        /// string.
        /// </summary>
        public static string GetPositionY(GraphicElement? element, ImageAccessor? imageAccessor)
        {
            if (element == null)
            {
                return string.Empty;
            }
            return GetPosition(element.Bounds.Top, ImageDimension.Y, imageAccessor);
        }

        /// <summary>
        /// The Z value is the first Z plane of the accessor's bounds; the accessor must not be null
        /// here, unlike in the X and Y variants.
        /// </summary>
        public static string GetPositionZ(ImageAccessor imageAccessor)
        {
            return GetPosition(imageAccessor.Bounds.StartZ, ImageDimension.Z, imageAccessor);
        }

        #region ---=== Public Methods End ===---

        /// <summary>
        /// Maps a pool id to its value path. An undefined id, or a definition without a value path,
        /// returns the input unchanged, and null stays null, so callers may apply it to plain paths
        /// and to ids alike.
        /// </summary>
        public static string? GetPathFromId(string? id)
        {
            if (id != null && DataSourcePool.Default.Definitions.Contains(id))
            {
                return DataSourcePool.Default.Definitions[id].ValuePath ?? id;
            }
            return id;
        }

        #endregion

        #region --- Private members

        /// <summary>
        /// Links the accessor's current channel to its acquisition metadata: the first channel
        /// index of the bounds selects a display channel in the container, and that display
        /// channel's Id is looked up among the dimension channels. Any missing piece, including an
        /// index outside the display channel list, gives null, which the channel formatters below
        /// turn into an empty string.
        /// </summary>
        internal static DimensionChannelMetadata? GetDimensionChannelForImageAccessor(ImageAccessor? imageAccessor)
        {
            if (imageAccessor != null && imageAccessor.Metadata.Information.Image.HasDimensions && imageAccessor.Metadata.Information.Image.Dimensions.HasChannels && imageAccessor.Container != null)
            {
                int channelIndex = imageAccessor.Bounds.StartC;
                if (channelIndex >= 0 && channelIndex < imageAccessor.Container.Metadata.DisplaySetting.Channels.Count)
                {
                    var channel = imageAccessor.Container.Metadata.DisplaySetting.Channels[channelIndex];
                    return imageAccessor.Metadata.Information.Image.Dimensions.Channels.Find(channel.Id);
                }
            }

            return null;
        }

        /// <summary>
        /// Type-dispatching form of the GetData chain used by the DocumentBase overload: an
        /// ImageDocument gets a new accessor for the id switch, an ImageAccessor is used as is, and
        /// any other object skips the id switch. Direct lookups use root when it implements
        /// IGetData and the accessor otherwise, while reflection and the resolve service always
        /// receive root.
        /// </summary>
        private static object? GetDataFromObject([NotNull] object root, [NotNull] string path)
        {
            if (path == null)
            {
                return null;
            }

            string originalPath = path;

            if (EvaluatePathForData(root, ref path, out object? dataFromPath))
            {
                return dataFromPath;
            }

            var imageAccessor = root as ImageAccessor;
            var imageDocument = root as ImageDocument;

            // For a document the accessor comes from CreateAccessor, replacing the null left by
            // the cast.
            if (imageDocument != null)
            {
                imageAccessor = imageDocument.CreateAccessor();
            }
            // After the call for GetDataFromId the path might be changed.
            // In IResolvePathService.ResolvePath method we have to look for an positive or negative answer
            bool tryResolvePathService = false;

            if (imageAccessor != null)
            {
                // If there is a direct conversation id id/path wie call here
                string id = GetIdFromPath(path);

                object? returnedData = GetDataFromId(id, imageAccessor, ref path, ref tryResolvePathService);

                if (returnedData != null)
                {
                    return returnedData;
                }
            }

            if (path == null)
            {
                path = originalPath;
            }

            // First we try to get the value from the provided path.
            object? retValue = null;

            var getData = root as IGetData;
            if (getData == null)
            {
                getData = imageAccessor;
            }

            if (getData != null)
            {
                retValue = getData.GetData(path);
            }

            if (retValue == null && getData != null)
            {
                // if we search again we check the id to path caversion
                path = GetPathFromId(path);
                retValue = getData.GetData(path);
            }

            // Check for recursively if all fails.
            if (retValue == null)
            {
                path = GetPathFromId(path);
                // Reflection walks root itself, whatever its runtime type.
                retValue = GetDataRecursively(root, path);
            }

            if (tryResolvePathService && retValue == null)
            {
                var resolvePathService = ApplicationServiceProvider.Instance.TryGetService<IResolvePathService>();
                if (resolvePathService != null)
                {
                    retValue = resolvePathService.ResolvePath(root, path);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Handles path forms that bypass the normal chain and returns true when it did, in which
        /// case dataFromPath is the final answer even if null. The checks run in order: web URL,
        /// '/'-rooted namespace path, 'ApplicationInfo', then 'Application.' paths; the first match
        /// wins.
        /// </summary>
        private static bool EvaluatePathForData<T>(T? root, ref string? path, out object? dataFromPath)
        {
            if (path == null)
            {
                dataFromPath = null;
                return false;
            }

            // Check if the path is an web url
            if (IsWebUrl(path))
            {
                dataFromPath = HandleWebUrl(path);
                return true;
            }
            // Check if the path is in global object namespace
            if (path.StartsWith("/", StringComparison.Ordinal))
            {
                dataFromPath = HandleGlobalNamespacePath(path);
                return true;
            }
            // Check if we want to acces the application info
            if (path.StartsWith("ApplicationInfo"))
            {
                // The path is mapped to its pool id first, then the part after 'ApplicationInfo.'
                // is read by reflection from the ApplicationInfo singleton; for
                // 'ApplicationInfo.X' that is the property path 'X'.
                path = GetIdFromPath(path);
                dataFromPath = GetDataRecursively(ApplicationInfo.Instance, path.Substring("ApplicationInfo.".Length));
                return true;
            }
            // An 'Application/' path is replaced by its pool id, so the next test can catch it
            // when that id starts with 'Application.'; if it does not, false is returned but the
            // caller goes on with the rewritten path.
            if (path.StartsWith("Application/"))
            {
                path = GetIdFromPath(path);
            }
            // Check if we want to use diffrent localizations
            if (path.StartsWith("Application."))
            {
                // Such paths are left entirely to IResolvePathService; without the service the
                // handled result is null.
                dataFromPath = HandleApplicationDotPath(root, path);
                return true;
            }

            dataFromPath = null;
            return false;
        }

        private static bool IsWebUrl(string path)
        {
            return path.Contains(':') && path.IndexOf(':') < path.IndexOf('/');
        }

        /// <summary>
        /// Downloads the whole resource synchronously; network errors propagate out of GetData.
        /// Paths ending in .jpg, .png or .gif, compared case-insensitively, are decoded into a
        /// BitmapDecoder; anything else, including an image URL followed by a query string, is
        /// returned as a MemoryStream over the downloaded bytes.
        /// </summary>
        private static object HandleWebUrl(string path)
        {
            var webClient = new WebClient();
            byte[] imageBytes = webClient.DownloadData(path);

            Stream imageStream = new MemoryStream(imageBytes);

            if (path.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".png", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
            {
                // BitmapCacheOption.OnLoad makes the decoder read all image data at creation,
                // which is what allows the stream to be closed right after.
                var image = BitmapDecoder.Create(imageStream, BitmapCreateOptions.None,
                    BitmapCacheOption.OnLoad);

                imageStream.Close();
                webClient.Dispose();
                return image;
            }

            return imageStream;
        }

        /// <summary>
        /// '/Name/rest' looks up 'Name' in the object namespace dictionary and walks 'rest' on the
        /// object found; an unknown name gives null, which EvaluatePathForData still reports as
        /// handled.
        /// </summary>
        private static object? HandleGlobalNamespacePath(string path)
        {
            object? nsObject = ResolveObjectNamespace(path, out string newPath);

            if (nsObject == null)
            {
                return null; // Couldn't find matching namespace.
            }

            return GetDataRecursively(nsObject, newPath);
        }

        /// <summary>
        /// The whole 'Application.' path goes to the resolve service together with the root object;
        /// null when no service is registered.
        /// </summary>
        private static object? HandleApplicationDotPath<T>(T? getDataObject, string path)
        {
            var resolvePathService = ApplicationServiceProvider.Instance.TryGetService<IResolvePathService>();
            if (resolvePathService != null)
            {
                return resolvePathService.ResolvePath(getDataObject, path);
            }
            return null;
        }

        /// <summary>
        /// Converts a pixel coordinate to display text. When the accessor has a scaling item named
        /// after the dimension's enum name, such as 'X', the value is multiplied by the item's
        /// formatted factor and followed by its unit text; 100 pixels at 0.5 per pixel give 50 and
        /// the unit. The digit count comes from the NumberOfDecimalPlaces option, defaulting to the
        /// current culture's decimal digits.
        /// </summary>
        private static string GetPosition(double value, ImageDimension dimension, ImageAccessor? imageAccessor)
        {
            if (imageAccessor != null)
            {
                if (imageAccessor.Metadata.HasScaling && imageAccessor.Metadata.Scaling.Items.Contains(dimension.ToString()))
                {
                    var scalingItem = imageAccessor.Metadata.Scaling.Items[dimension.ToString()];
                    var formattedValue = scalingItem.FormattedValue;
                    var simpleOptionsService = ApplicationServiceProvider.Instance.TryGetService<ISimpleOptionsService>();
                    if (simpleOptionsService != null)
                    {
                        var cultInfo = CultureInfo.CurrentCulture;
                        var numberOfDigits = simpleOptionsService.GetValue("NumberOfDecimalPlaces",
                            cultInfo.NumberFormat.NumberDecimalDigits);
                        var formatString = StringFormatHelper.DoubleStringFormat(numberOfDigits);
                        return (formattedValue.Value * value).ToString(formatString, CultureInfo.CurrentCulture) + " " + formattedValue.UnitText;
                    }
                    // Without the options service the product uses default double formatting.
                    return (formattedValue.Value * value) + " " + formattedValue.UnitText;
                }
            }

            // No accessor or no matching scaling item: the raw pixel value in default
            // current-culture formatting.
            return value.ToString();
        }

        /// <summary>
        /// Central id switch. Ids with a fixed formatter return its result directly, mostly an
        /// empty string when the metadata is missing, which ends the caller's chain. Ids that break
        /// out of the switch fall through to the prefix checks below, and an id that no branch
        /// claims returns null so the caller's generic lookups can run.
        /// </summary>
        private static object? GetDataFromId(string id, ImageAccessor imageAccessor, ref string? path, ref bool tryResolvePathService)
        {
            // image stays null when the container is not an ImageDocument; several helpers that
            // take it return empty values in that case.
            var image = imageAccessor.Container as ImageDocument;
            var metadata = imageAccessor.Metadata;

            switch (id)
            {
                // Both spellings of the title id only rewrite the path, so the title is read later
                // by the IGetData lookup from that metadata path.
                case @"DocumentTitle":
                case @"Document.Title":
                    path = "Metadata/Information/Document/Title";
                    break;
                // Prefers the storage item's name without extension and falls back to the name
                // stored in the document metadata when there is no storage item.
                case @"DocumentName":
                    if (image?.StorageItem != null)
                    {
                        return image.StorageItem.GetNameWithoutExtension();
                    }
                    return metadata.Information.Document.Name;
                case @"User.DisplayName":
                    var displayName = metadata.Information.User.DisplayName;

                    if (string.IsNullOrEmpty(displayName))
                    {
                        //If the displayName is not set, build it from the first and last name
                        displayName = metadata.Information.User.CreateDisplayNameFromFirstAndLastName();
                    }
                    return displayName;
                case @"User.Id":
                    return metadata.Information.User.Id;
                // Stage position of the first pixel sub-block, with the scene-center fallback
                // described at the helper.
                case @"SubBlock.StagePositionInfo":
                    return GetStagePositionOfFirstPixelSubBlock(imageAccessor);

                // Detector ids resolve against the accessor's current channel as found by
                // GetDimensionChannelForImageAccessor.
                case @"Instrument.Detector":
                    return GetDetectorName(imageAccessor);
                case @"Detector.Adapter":
                    return GetDetectorAdapter(imageAccessor);
                case @"Detector.Type":
                    return GetDetectorType(imageAccessor);
                case @"Detector.EMGain":
                    return GetDetectorEMGain(imageAccessor);
                case @"Detector.ExposureTime":
                    return GetDetectorExposureTime(imageAccessor);
                case @"Detector.Binning":
                    return GetDetectorBinningMode(imageAccessor);
                case @"Detector.Gain":
                    return GetDetectorGain(imageAccessor);
                case @"Detector.HdrProcessing":
                    return GetDetectorHdrProcessing(imageAccessor);
                case @"Detector.DigitalGain":
                    return GetDetectorDigitalGain(imageAccessor);
                case @"Detector.Offset":
                    return GetDetectorOffset(imageAccessor);

                case @"Instrument.Microscope":
                    return ImageMetadataAccessorShuttleAndFind.GetMicroscope(imageAccessor);

                case @"Instrument.UserDefinedMicroscopeName":
                    return GetUserDefinedMicroscopeName(imageAccessor);

                case @"Instrument.Objective":
                    return GetObjective(metadata);

                case @"Instrument.ObjectiveMagnification":
                    return GetObjectiveMagnification(metadata);

                case @"Instrument.Optovar":
                    return GetOptovar(metadata);

                case @"Instrument.Zoom":
                    return GetMicroscopeZoom(metadata);

                case @"Instrument.EyepieceTotalMagnification":
                    return GetEyepieceTotalMagnification(metadata);

                case @"Specimen.CoverglassThickness":
                    return GetSpecimenBottomThickness(metadata);

                case @"Specimen.CoverglassRefractiveIndex":
                    return GetSpecimenCoverglassRefractiveIndex(metadata);

                // Marker1 to Marker3 map to the zero-based marker indexes 0 to 2.
                case @"ShuttleAndFind.Calibration.Holder":
                    return ImageMetadataAccessorShuttleAndFind.GetShuttleAndFindCalibrationHolder(image);
                case @"ShuttleAndFind.Calibration.Marker1":
                    return ImageMetadataAccessorShuttleAndFind.GetShuttleAndFindCalibrationMarker(0, image);
                case @"ShuttleAndFind.Calibration.Marker2":
                    return ImageMetadataAccessorShuttleAndFind.GetShuttleAndFindCalibrationMarker(1, image);
                case @"ShuttleAndFind.Calibration.Marker3":
                    return ImageMetadataAccessorShuttleAndFind.GetShuttleAndFindCalibrationMarker(2, image);
                case @"ShuttleAndFind.Calibration.Markers":
                    return ImageMetadataAccessorShuttleAndFind.GetShuttleAndFindCalibrationMarkers(image);
                case @"Processing.AuditTrail":
                    return GetProcessingAuditTrail(image);
                // All attached analysis values share one lookup keyed by the full id, so a new
                // analysis id needs only another case label here.
                case @"Analysis.ParticleId":
                case @"ParticleAnalysis.Area":
                case @"Analysis.ParticleWidth":
                case @"Analysis.InclusionId":
                case @"ParticleAnalysis.FeretMaxDiameter":
                case @"ParticleAnalysis.FeretMinDiameter":
                case @"Analysis.InclusionGlobalType":
                case @"Analysis.InclusionSpecificType":
                case @"ParticleAnalysis.OccupancyRate":
                case @"Analysis.InclusionWidth":
                case @"Analysis.ParticleLength":
                case @"Analysis.ParticleHeight":
                case @"Analysis.InclusionLength":
                case @"Analysis.ParticleMaterial":
                case @"ParticleAnalysis.MorphologicalClassification":
                case @"ParticleAnalysis.ChemicalClassification":
                case @"ParticleAnalysis.MaximumInscribedCircle":
                    return ResolveInclusionData(id, image);
                default:
                    // If all above conditions are not true then we have to ask the SharedObjectStorage
                    //      of the ServiceProvider if there was a ID set.
                    //      If the ID was already available we will receive it because the SharedObjectStorage
                    //      is registered as GetData service.
                    //      Otherwise (when we are here) than we have to try it with the resolve service.
                    tryResolvePathService = true;
                    break;
            }

                // Prefix checks run for every id that left the switch by break, including the
                // title ids, which match none of them. The 'Laser.', 'File' and 'Image.' helpers
                // return null for ids they do not know, so the caller's chain continues.
                if (id.StartsWith("Laser."))
                {
                    return ResolveLaserId(id, imageAccessor);
                }

                // 'File' without a dot also matches ids such as FileName, FileSize and FileDate,
                // which ResolveFileId handles.
                if (id.StartsWith("File"))
                {
                    return ResolveFileId(id, ref path, imageAccessor);
                }

                // The microtome prefix must be tested before the general 'Image.' prefix, since
                // its long form also starts with 'Image.'.
                if (id.StartsWith("Image.Channel.EmChannel.EmChannelEmInsituMicrotome.")
                    || id.StartsWith("EmInsituMicrotome."))
                {
                    return ResolveEmInsituMicrotomeId(id, imageAccessor);
                }

                if (id.StartsWith("Image."))
                {
                    return ResolveImageId(id, ref path, imageAccessor);
                }

                if (id.StartsWith("SEM."))
                {
                    return ImageMetadataAccessorShuttleAndFind.ResolveSEMId(id, image);
                }

                // Event ids only rewrite the path to their value path and turn the resolve-service
                // fallback off; no later prefix matches them, so null is returned and the caller
                // reads the rewritten path.
                if (id.StartsWith("Event."))
                {
                    path = GetPathFromId(id);
                    tryResolvePathService = false;
                }

                if (id.StartsWith("ChannelLatticeSIMSettings.", StringComparison.InvariantCulture))
                {
                    return ImageLatticeSimMetadataAccessor.ResolveLatticeSimId(imageAccessor, id);
                }

                if (id.StartsWith("PhotonConversionFactorMetadata."))
                {
                    return ImagePhotonConversionMetadataAccessor.ResolvePhotonConversionId(imageAccessor, id);
                }
                return null;
        }

        /// <summary>
        /// Splits off the first '/'-separated token. 'A/B/C' gives 'A' with remainder 'B/C'; 'A?x'
        /// gives 'A' with remainder '?x'; 'A' gives 'A' with an empty remainder. A '?' is only
        /// looked for when there is no '/', so 'A?x/B' gives 'A?x' and 'B'.
        /// </summary>
        private static string GetNextPathToken(string path, out string? remainingPath)
        {
            int index = path.IndexOf('/');

            remainingPath = string.Empty;

            if (index < 0)
            {
                int queryStart = path.IndexOf('?');  // get start of query string if one exists.
                if (queryStart >= 0)
                {
                    remainingPath = path.Substring(queryStart);
                    return path.Substring(0, queryStart);
                }
                else
                {
                    return path; // The last token.
                }
            }
            else
            {
                string token = path.Substring(0, index);
                remainingPath = path.Substring(index + 1);
                return token;
            }
        }

        /// <summary>
        /// Strips the leading character, takes the next token as the namespace key and returns the
        /// rest through newPath: '/Settings/Color' gives key 'Settings' and newPath 'Color'. An
        /// unknown key gives null; an ObjectDataProvider entry is replaced by its Data, so callers
        /// walk the provided object rather than the provider.
        /// </summary>
        private static object? ResolveObjectNamespace(string path, out string newPath)
        {
            // Remove inital '/' and resolve namespace.
            string nsPath = GetNextPathToken(path.Substring(1), out newPath);

            object? retValue = null;
            if (Zenlelio.Micro.ObjectNamespaceDictionary.Instance.ContainsKey(nsPath))
            {
                retValue = Zenlelio.Micro.ObjectNamespaceDictionary.Instance[nsPath];
            }

            if (retValue == null)
            {
                return null; // Couldn't find it in the name space, so just return the value.
            }

            var objProvider = retValue as ObjectDataProvider;
            if (objProvider != null)
            {
                retValue = (objProvider as DataSourceProvider).Data;
            }

            return retValue;
        }

        /// <summary>
        /// Filters and formats the collection data
        /// </summary>        
        /// <param name="root">source object</param>
        /// <param name="path">data path</param>
        /// <returns>filtered data</returns>
        private static object ResolveCollectionPath(object root, string path)
        {
            // Handles 'Collection[filters]/subpath'. For 'Channels[0,2]/Name' the split gives
            // 'Channels', '0,2' and '/Name'; the filters are '0' and '2', the subpath 'Name' is
            // read from elements 0 and 2, and empty brackets select all elements. Without both
            // brackets, without an enumerable collection or without any non-empty value, the
            // result is an empty string, never null.
            object retValue = string.Empty;
            var pathElements = path.Split(new char[] { '[', ']' });
            if (pathElements.Length > 2)
            {
                string[] filters = null;
                // Filters are compared with the element index as text, so entries must match
                // exactly; ' 2' with a leading space selects nothing.
                if (!string.IsNullOrEmpty(pathElements[1]))
                {
                    filters = pathElements[1].Split(',');
                }
                // The subpath is everything after the first ']', with one leading '/' removed.
                string resolvePath = path.Substring(path.IndexOf("]") + 1);
                resolvePath = resolvePath.StartsWith("/") ? resolvePath.Remove(0, 1) : resolvePath;

                // The part before '[' is resolved with the full recursive lookup, so it may itself
                // be a nested path such as 'A/B'.
                var collection = GetDataRecursively(root, pathElements[0]);
                if (collection != null)
                {
                    if (collection is IEnumerable enumerable)
                    {
                        bool formatRequired = false;
                        var collectedData = new List<object>();
                        string formatString = string.Empty;
                        int index = 0;
                        foreach (var element in enumerable)
                        {
                            // index counts every element enumerated, whether or not it yields a
                            // value.
                            if ((filters == null) || filters.Contains(index.ToString()))
                            {
                                var resultData = GetDataRecursively(element, resolvePath);
                                // Null results and empty strings are skipped and get no slot in
                                // the output.
                                if (resultData != null && ((!(resultData is string)) || !string.IsNullOrEmpty((string)resultData)))
                                {
                                    collectedData.Add(resultData);
                                    // The label defaults to the 1-based position in collectedData
                                    // and is replaced by the element's Name when the subpath is
                                    // not Name itself and Name is non-empty.
                                    string elementId = collectedData.Count.ToString(); // Use larger index
                                    if (resolvePath != "Name")
                                    {
                                        var elementIdObj = GetDataRecursively(element, "Name");
                                        if (!string.IsNullOrEmpty((string)elementIdObj))
                                        {
                                            elementId = (string)elementIdObj;
                                        }
                                    }
                                    if (formatString.Length > 0)
                                    {
                                        formatString += ", ";
                                    }
                                    // Placeholder numbers are 1-based because slot 0 of the
                                    // returned array holds this format string. Two values from
                                    // elements named 'Ch1' and 'Ch2' give 'Ch1: {1} , Ch2: {2} '.
                                    formatString += $"{elementId}: {{{collectedData.Count}}} "; // Use larger index
                                }
                                if (!formatRequired)
                                {
                                    // Once two consecutively collected values differ, a formatted
                                    // list is needed; equal values keep the single-value form.
                                    if ((collectedData.Count > 1) && !collectedData[^2].Equals(collectedData[^1]))
                                    {
                                        formatRequired = true;
                                    }
                                }
                            }
                            // With filters, enumeration stops as soon as as many values were
                            // collected as filters were given; a filtered element that yields no
                            // value keeps the loop running to the end.
                            if ((filters != null) && (filters.Length == collectedData.Count))
                            {
                                break; // more elements not needed
                            }
                            index++;
                        }

                        // add optional format data
                        if (collectedData.Count > 0)
                        {
                            if (!formatRequired)
                            {
                                // All values equal: the first one is returned as is, for example
                                // one shared name instead of a list.
                                retValue = collectedData[0];
                            }
                            else
                            {
                                // Array layout: the format string at 0, then the values at 1..n to
                                // match its placeholders.
                                var formatResult = new object[collectedData.Count + 1];
                                collectedData.CopyTo(formatResult, 1);
                                formatResult[0] = formatString;
                                retValue = formatResult;
                            }
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Get the id for a given path
        /// </summary>
        /// <param name="path">data path</param>
        /// <returns>id</returns>
        private static string GetIdFromPath(string path)
        {
            // Reverse of GetPathFromId: finds the pool definition for a path and returns its id,
            // or the path itself when there is no definition or its id is empty.
            DataSourceDefinition? item = DataSourcePool.Default.GetItemFromPath(path);
            return (item != null && !string.IsNullOrEmpty(item.Id)) ? item.Id : path;
        }

        /// <summary>
        /// Maps a file extension to a display description. The switch compares exactly, so '.TIF'
        /// in upper case is not matched and the extension itself is returned, as for any unknown
        /// extension.
        /// </summary>
        private static string GetFileType(string extension)
        {
            switch (extension)
            {
                case ".czi":
                    return "Carl Zenlelio Image (*.czi)";
                case ".zisraw":
                    return "Carl Zenlelio Image (temp) (*.zisraw)";
                case ".zvi":
                    return "Zenlelio Image Files (Version 4.x) (*.zvi)";
                case ".jpg":
                case ".jpeg":
                    return "JPEG files (*.jpg)";
                case ".png":
                    return "Portable Network Graphics (*.png)";
                case ".tif":
                case ".tiff":
                    return "Tagged Image Files (*.tif)";
                case ".bmp":
                    return "Windows Bitmap (*.bmp)";
                case ".gif":
                    return "Graphics Interchange File format (*.gif)";
                case ".lsm":
                    return "LSM Files (*.lsm)";
                case ".sdt":
                    return "Becker&Hickl SPC Image (*.sdt)";
                default:
                    return extension;
            }
        }

        /// <summary>
        /// Original compression comes from the image information metadata; current compression is
        /// read from the first unscaled sub-block the sub-block collection returns. Missing data at
        /// any step gives an empty string.
        /// </summary>
        private static string GetCompressionMethod(ImageDocument? image, bool isAcquisitionCompression)
        {
            string? value;
            if (image == null)
            {
                return string.Empty;
            }

            if (isAcquisitionCompression)
            {
                value = image.Metadata.TryGetInformation()?.TryGetImage()?.OriginalCompressionMethod;
            }
            else
            {
                // GetFirstUnscaledBlock may return null, which ends up as an empty string.
                var firstBlock = image.SubBlocks.GetFirstUnscaledBlock(10000);
                value = firstBlock?.OriginalCompressionMethod;
            }
            return value ?? string.Empty;
        }

        /// <summary>
        /// 0 when the document or the stored quality is missing.
        /// </summary>
        private static int GetEncodingQuality(ImageDocument? image)
        {
            int value;
            value = image?.Metadata.TryGetInformation()?.TryGetImage()?.OriginalEncodingQuality ?? 0;
            return value;
        }

        /// <summary>
        /// Original and current parameters are separate metadata fields; a null document or a
        /// missing field gives an empty string.
        /// </summary>
        private static string GetCompressionParameters(ImageDocument? image, bool isAcquisitionCompression)
        {
            string? value;
            if (image == null)
            {
                return string.Empty;
            }

            if (isAcquisitionCompression)
            {
                value = image.Metadata.TryGetInformation()?.TryGetImage()?.OriginalCompressionParameters;
            }
            else
            {
                value = image.Metadata.TryGetInformation()?.TryGetImage()?.CurrentCompressionParameters;
            }

            return value ?? string.Empty;
        }

        /// <summary>
        /// Joins the X and Y scaling items, each formatted with the 'nm' argument, as 'X x Y', and
        /// appends ' x Z' only for Z stacks.
        /// </summary>
        private static string GetScalingInfo(ImageDocument? document)
        {
            if (document == null)
            {
                return string.Empty;
            }
            Scaling scaling = document.Metadata.Scaling;

            var xUnitItem = scaling["X"];
            var yUnitItem = scaling["Y"];
            var xFormattedValue = xUnitItem.GetFormattedDistanceUnitItem("nm");
            var yFormattedValue = yUnitItem.GetFormattedDistanceUnitItem("nm");
            var retString = xFormattedValue + " x " + yFormattedValue;

            if (document.Bounds.IsZStack)
            {
                var zUnitItem = scaling["Z"];
                var zFormattedValue = zUnitItem.GetFormattedDistanceUnitItem("nm");
                retString = retString + " x " + zFormattedValue;
            }

            return retString;
        }

        /// <summary>
        /// Empty string for a null document or a null scaling object.
        /// </summary>
        private static string GetScalingName(ImageDocument? document)
        {
            if (document == null)
            {
                return string.Empty;
            }
            Scaling scaling = document.Metadata.Scaling;

            var retString = string.Empty;

            if (scaling != null)
            {
                retString = scaling.Name;
            }

            return retString;
        }

        /// <summary>
        /// Returns the X scaling's formatted value object rather than text; without a document a
        /// localized resource string is returned instead.
        /// </summary>
        private static object? GetScalingX(ImageDocument? document)
        {
            if (document != null)
            {
                Scaling scaling = document.Metadata.Scaling;
                return scaling["X"].FormattedValue;
            }

            return Imaging.Resources.ResourceStrings.DataSourceAccessor_1pixel;
        }

        /// <summary>
        /// Y counterpart of GetScalingX, with the same fallback.
        /// </summary>
        private static object? GetScalingY(ImageDocument? document)
        {
            if (document != null)
            {
                Scaling scaling = document.Metadata.Scaling;
                return scaling["Y"].FormattedValue;
            }

            return Imaging.Resources.ResourceStrings.DataSourceAccessor_1pixel;
        }

        /// <summary>
        /// Number of channels in the document bounds as current-culture text.
        /// </summary>
        private static string GetChannelInfo(ImageDocument? document)
        {
            if (document != null)
            {
                return document.Bounds.SizeC.ToString(CultureInfo.CurrentCulture);
            }
            return string.Empty;
        }

        /// <summary>
        /// For a time series returns the frame count and, when it can be found, the span between
        /// the first and last frame in parentheses after the localized frames word. The span comes
        /// from the T dimension's timestamps first and from the acquisition times of the first and
        /// last frame's sub-blocks second; a single frame gives '1 ' plus the localized singular
        /// word.
        /// </summary>
        private static string GetTimeSeriesInfo(ImageDocument? document)
        {
            if (document == null)
            {
                return string.Empty;
            }

            string retString;
            // Only more than one frame gets the span lookup.
            if (document.Bounds.SizeT > 1)
            {
                string frames = Imaging.Resources.ResourceStrings.DataSourceAccessor_Frames;
                retString = document.Bounds.SizeT.ToString(CultureInfo.CurrentCulture) + " " + frames;

                //Check if time interval is available:
                //If not yet in header check if time is available in subsampleblock-Mets
                string timeSpanPart = string.Empty;
                if (document.Metadata.Information.Image.Dimensions.HasT &&
                    document.Metadata.Information.Image.Dimensions.T.HasValidData)
                {
                    DateTime startTime = document.Metadata.Information.Image.Dimensions.T.GetDateTime(0);
                    DateTime stopTime =
                        document.Metadata.Information.Image.Dimensions.T.GetDateTime(document.Bounds.SizeT - 1);
                    // Both timestamps must be set, and a stop time equal to the dimension's start
                    // time is treated as no data.
                    if (startTime != DateTime.MinValue && stopTime != DateTime.MinValue && stopTime != document.Metadata.Information.Image.Dimensions.T.StartTime)
                    {
                        timeSpanPart = GetFormattedTime(startTime, stopTime);
                    }
                }

                //can still be empty here.. Check if there is a valid SubBlock with T Dimension for the given time
                if (string.IsNullOrEmpty(timeSpanPart))
                {
                    // A clone of the bounds narrowed to one T plane is used twice, first at T 0
                    // and then at the last T index, so the document's own bounds are not changed.
                    var subsetBounds = document.Bounds.Clone();
                    subsetBounds.SizeT = 1;
                    subsetBounds.StartT = 0;
                    var startDateTime = GetAcquisitionTimeForSubset(document, subsetBounds);
                    subsetBounds.StartT = document.Bounds.SizeT - 1;
                    var stopDateTime = GetAcquisitionTimeForSubset(document, subsetBounds);

                    // DateTime.MinValue from GetAcquisitionTimeForSubset means no sub-block, and
                    // either missing end drops the span.
                    if (startDateTime != DateTime.MinValue && stopDateTime != DateTime.MinValue)
                    {
                        timeSpanPart = GetFormattedTime(startDateTime, stopDateTime);
                    }
                }

                if (!string.IsNullOrEmpty(timeSpanPart))
                {
                    retString += " (" + timeSpanPart + ")";
                }
            }
            else
            {
                string frame = Imaging.Resources.ResourceStrings.DataSourceAccessor_Frame;
                retString = "1 " + frame;
            }
            return retString;
        }

        /// <summary>
        /// Time stamp of the first sub-block in the subset. BeginImageMetadataAccess is called
        /// before the block's metadata is read; an empty subset gives DateTime.MinValue, which
        /// callers treat as missing.
        /// </summary>
        private static DateTime GetAcquisitionTimeForSubset(ImageDocument? document, SubsetBounds bounds)
        {
            var subSet = document.SubBlocks.GetSubset(bounds);
            if (subSet.Count > 0)
            {
                subSet[0].BeginImageMetadataAccess();
                return subSet[0].Metadata.AcquisitionTime;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Span from the first to the second time; a negative span is passed on as is.
        /// </summary>
        private static string GetFormattedTime(DateTime dateTime0, DateTime dateTime1)
        {
            var timeSpan = dateTime1 - dateTime0;
            return GetFormattedTime(timeSpan);
        }

        /// <summary>
        /// A zero span is shown in seconds, since its suggested unit is not consulted; any other
        /// span uses TimeSpanUnitItem's suggested unit with at most two decimals through '0.##'.
        /// </summary>
        private static string GetFormattedTime(TimeSpan timeSpan)
        {
            var durationTime = TimeSpanUnitItem.FromTimeSpan(timeSpan);

            var suggestedUnit = "s";
            if (timeSpan.Ticks != 0)
            {
                suggestedUnit = durationTime.SuggestedUnitFormat;
            }

            FormattedValue formattedDurationTime = durationTime.GetFormattedValue(suggestedUnit, "0.##", CultureInfo.CurrentCulture);
            return formattedDurationTime.Text;
        }

        /// <summary>
        /// Counts the elements of the first timeline track whose name equals the immersion event
        /// track name, taken from a new ImmersionEventMetadata instance; 0 for a null document, no
        /// tracks or no matching track with elements.
        /// </summary>
        private static int GetImmersionEventCount(ImageDocument? document)
        {
            var count = 0;

            if (document == null)
            {
                return count;
            }

            if (document.Metadata.Information.HasTimelineTracks)
            {
                string immersionEventTrackName = (new ImmersionEventMetadata()).TrackName;
                foreach (var timelineTrack in document.Metadata.Information.TimelineTracks)
                {
                    if (timelineTrack.Name == immersionEventTrackName && timelineTrack.HasTimelineElements)
                    {
                        count = timelineTrack.TimelineElements.Count;
                        break;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Z counterpart of GetTimeSeriesInfo: slice count plus the distance between the first and
        /// last slice, from the Z dimension positions first and from the focus positions of the
        /// first and last slice sub-blocks second. Positions are taken as micrometers; the distance
        /// is last minus first, so its sign follows the plane order.
        /// </summary>
        private static string GetZStackInfo(ImageDocument? document)
        {
            if (document == null)
            {
                return string.Empty;
            }

            string retString;
            if (document.Bounds.SizeZ > 1)
            {
                string slices = Imaging.Resources.ResourceStrings.DataSourceAccessor_Slices;
                retString = document.Bounds.SizeZ.ToString(CultureInfo.CurrentCulture) + " " + slices;

                //Check if z step is available:
                //If not yet in header check if focus position is available in subsampleblock-Mets
                string zSectionString = string.Empty;
                if (document.Metadata.Information.Image.Dimensions.HasZ &&
                    document.Metadata.Information.Image.Dimensions.Z.HasValidData)
                {
                    double startPosition = document.Metadata.Information.Image.Dimensions.Z.Positions.GetValue(0);
                    double stopPosition =
                        document.Metadata.Information.Image.Dimensions.Z.Positions.GetValue(document.Bounds.SizeZ - 1);
                    // NaN at either end means no position data from this source.
                    if (!double.IsNaN(startPosition) && !double.IsNaN(stopPosition))
                    {
                        zSectionString = DistanceUnitItem.FromMicrometers(stopPosition - startPosition).Text;
                    }
                }

                //Even if z-section-string is true here (without content). Can still be empty here.. Check if there is a valid SubBlock with Z-Dimension for the given z-section
                if (string.IsNullOrEmpty(zSectionString))
                {
                    var subsetBounds = document.Bounds.Clone();
                    subsetBounds.SizeZ = 1;
                    subsetBounds.StartZ = 0;
                    double firstFocusPosition = GetFocusPositionForSubset(document, subsetBounds);
                    subsetBounds.StartZ = document.Bounds.SizeZ - 1;
                    double lastFocusPosition = GetFocusPositionForSubset(document, subsetBounds);

                    if (!double.IsNaN(firstFocusPosition) && !double.IsNaN(lastFocusPosition))
                    {
                        zSectionString = DistanceUnitItem
                            .FromMicrometers(lastFocusPosition - firstFocusPosition).Text;
                    }
                }

                if (!string.IsNullOrEmpty(zSectionString))
                {
                    retString += " (" + zSectionString + ")";
                }
            }
            else
            {
                string slice = Imaging.Resources.ResourceStrings.DataSourceAccessor_Slice;
                retString = "1 " + slice;
            }
            return retString;
        }

        /// <summary>
        /// Focus position of the first sub-block in the subset, read after
        /// BeginImageMetadataAccess; NaN when the subset is empty.
        /// </summary>
        private static double GetFocusPositionForSubset(ImageDocument document, SubsetBounds bounds)
        {
            var subSet = document.SubBlocks.GetSubset(bounds);
            if (subSet.Count > 0)
            {
                subSet[0].BeginImageMetadataAccess();
                return subSet[0].Metadata.FocusPosition;
            }

            return double.NaN;
        }

        /// <summary>
        /// The accessor's focus position, taken as micrometers and shown in µm with three decimals;
        /// empty when NaN.
        /// </summary>
        private static string GetFocusPositionAsFormattedString(ImageAccessor imageAccessor)
        {
            var position = imageAccessor.FocusPosition;
            if (!double.IsNaN(position))
            {
                var micronUnitItem = DistanceUnitItem.FromMicrometers(position);
                return micronUnitItem.GetFormattedValue("μm", "N3", CultureInfo.CurrentCulture)
                    .ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// One scene: the tile count is the bounds' M size. Several scenes: each scene's sub-blocks
        /// are queried separately and their M sizes added, so scenes of 4, 6 and 2 tiles give 12.
        /// Scene indexes start at the bounds' first S index.
        /// </summary>
        private static int GetTilesCount(ImageDocument? document)
        {
            if (document == null)
            {
                return 0;
            }

            int count = 0;
            if (document.Bounds.SizeS == 1)
            {
                count = document.Bounds.SizeM;
            }
            else
            {
                SubsetBounds bounds = document.Bounds.Clone();
                bounds.SizeS = 1;

                for (int i = 0; i < document.Bounds.SizeS; i++)
                {
                    bounds.StartS = document.Bounds.StartS + i;

                    var subSet = document.SubBlocks.GetSubset(bounds);
                    var subSetBounds = subSet.GetBounds();

                    count += subSetBounds.SizeM;
                }
            }
            return count;
        }

        /// <summary>
        /// Builds the count and the localized tiles word for one scene with more than one tile, and
        /// adds the scene count with its localized word in parentheses for several scenes, for
        /// example 12 tiles with 3 scenes; one scene with one tile gives an empty string.
        /// </summary>
        private static string GetTilesInfo(ImageDocument? document)
        {
            if (document == null)
            {
                return string.Empty;
            }

            string tiles = Imaging.Resources.ResourceStrings.DataSourceAccessor_Tiles;
            string scenes = Imaging.Resources.ResourceStrings.DataSourceAccessor_Scenes;

            int count = GetTilesCount(document);

            if (document.Bounds.SizeS == 1)
            {
                if (document.Bounds.SizeM > 1)
                {
                    return count + " " + tiles;
                }
            }
            else
            {
                int scenesValue = document.Bounds.SizeS;
                return count + " " + tiles + " (" + scenesValue + " " + scenes + ")";
            }

            return string.Empty;
        }

        /// <summary>
        /// Pixel width and height as 'width x height', for example '1024 x 768'.
        /// </summary>
        private static string GetImageSizeInPixels(ImageDocument? document)
        {
            if (document != null)
            {
                var bounds = document.Bounds;

                return bounds.SizeX.ToString(CultureInfo.CurrentCulture) + " x " +
                       bounds.SizeY.ToString(CultureInfo.CurrentCulture);
            }
            return string.Empty;
        }

        /// <summary>
        /// Multiplies the per-pixel X and Y scaling by the pixel counts, so 0.5 µm per pixel over
        /// 1024 pixels becomes 512 µm, and formats each with two decimals in the unit
        /// GetSuggestedDistanceUnitWithMicronsAsMinimum picks. Scaling items of other unit types
        /// are formatted unchanged as per-pixel values.
        /// </summary>
        private static string GetScaledImageSize(ImageDocument? document)
        {
            if (document == null)
            {
                return string.Empty;
            }

            UnitItem scalingX = document.Metadata.Scaling["X"];
            UnitItem scalingY = document.Metadata.Scaling["Y"];
            // Only distance and pixel items are rescaled; each keeps its unit kind.
            if (scalingX is DistanceUnitItem)
            {
                scalingX = new DistanceUnitItem(scalingX.Value * document.Bounds.SizeX);
            }
            else if (scalingX is PixelUnitItem)
            {
                scalingX = new PixelUnitItem(scalingX.Value * document.Bounds.SizeX);
            }
            if (scalingY is DistanceUnitItem)
            {
                scalingY = new DistanceUnitItem(scalingY.Value * document.Bounds.SizeY);
            }
            else if (scalingY is PixelUnitItem)
            {
                scalingY = new PixelUnitItem(scalingY.Value * document.Bounds.SizeY);
            }

            string unitX = scalingX.GetSuggestedDistanceUnitWithMicronsAsMinimum();
            string unitY = scalingY.GetSuggestedDistanceUnitWithMicronsAsMinimum();

            FormattedValue formattedScalingX = scalingX.GetFormattedValue(unitX, "N2", CultureInfo.CurrentCulture);
            FormattedValue formattedScalingY = scalingY.GetFormattedValue(unitY, "N2", CultureInfo.CurrentCulture);

            string retString = formattedScalingX + " x " + formattedScalingY;

            return retString;
        }

        /// <summary>
        /// Bits per component times the number of components of the pixel type: 8 bits with three
        /// components give '24' plus the localized bit word. Empty when the document or the
        /// component information is missing.
        /// </summary>
        private static string GetImageBitDepth(ImageDocument? document)
        {
            if (document != null)
            {
                var compType = document.Metadata.GetComponentBitCountAndPixelType();
                if (compType != null)
                {
                    var bitCount = compType.Item1;
                    var pixelType = compType.Item2;
                    var bitSum = bitCount * pixelType.GetComponentCount();
                    return bitSum.ToString(CultureInfo.CurrentCulture) + " " + Imaging.Resources.ResourceStrings.DataSourceAccessor_Bit;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Asks the accessor for the sub-blocks covering its bounds, takes the center of their
        /// combined bounds, so StartX 100 and SizeX 200 give 200, and converts that pixel to a
        /// stage position. Empty string when there is no accessor or no stage position.
        /// </summary>
        private static string GetImageCenterStagePositionInfo(ImageAccessor imageAccessor)
        {
            if (imageAccessor != null)
            {
                var subSetBounds = imageAccessor.GetSubBlocks(imageAccessor.Bounds, 1.0, 0.0001).Bounds;
                double centerX = subSetBounds.StartX + 0.5 * subSetBounds.SizeX;
                double centerY = subSetBounds.StartY + 0.5 * subSetBounds.SizeY;
                if (imageAccessor.GetStagePosition(out Point3D stagePositionsData, centerX, centerY))
                {
                    return GetFormattedStagePosition(stagePositionsData.X, stagePositionsData.Y);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Formats micrometer values as 'X: &lt;x&gt;, Y: &lt;y&gt;', each with two decimals in the
        /// suggested unit.
        /// </summary>
        private static string GetFormattedStagePosition(double positionXInMicrons, double positionYInMicrons)
        {
            var micronUnitItemX = DistanceUnitItem.FromMicrometers(positionXInMicrons);
            var micronUnitItemY = DistanceUnitItem.FromMicrometers(positionYInMicrons);

            string unitX = micronUnitItemX.GetSuggestedDistanceUnitWithMicronsAsMinimum();
            string unitY = micronUnitItemY.GetSuggestedDistanceUnitWithMicronsAsMinimum();

            FormattedValue formattedPositionX =
                micronUnitItemX.GetFormattedValue(unitX, "N2", CultureInfo.CurrentCulture);
            FormattedValue formattedPositionY =
                micronUnitItemY.GetFormattedValue(unitY, "N2", CultureInfo.CurrentCulture);

            return string.Format("X: {0}, Y: {1}", formattedPositionX, formattedPositionY);
        }

        /// <summary>
        /// Numeric form of GetImageCenterStagePositionInfo in micrometers. On failure point stays
        /// at (0, 0), which is what the Image.StageXPosition and Image.StageYPosition ids then
        /// return.
        /// </summary>
        private static bool GetImageCenterStagePosition(ImageAccessor imageAccessor, out Point point)
        {
            point = new Point();

            if (imageAccessor != null)
            {
                var subSetBounds = imageAccessor.GetSubBlocks(imageAccessor.Bounds, 1.0, 0.0001).Bounds;
                double centerX = subSetBounds.StartX + 0.5 * subSetBounds.SizeX;
                double centerY = subSetBounds.StartY + 0.5 * subSetBounds.SizeY;
                if (imageAccessor.GetStagePosition(out Point3D stagePositionsData, centerX, centerY))
                {
                    var micronUnitItemX = DistanceUnitItem.FromMicrometers(stagePositionsData.X);
                    var micronUnitItemY = DistanceUnitItem.FromMicrometers(stagePositionsData.Y);
                    point.X = micronUnitItemX.TotalMicrometers;
                    point.Y = micronUnitItemY.TotalMicrometers;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check for ScenePositions metadata and use its x- and y-values if stage position from {FocusPosition} is NaN
        /// </summary>
        private static string GetStagePositionOfFirstPixelSubBlock(ImageAccessor imageAccessor)
        {
            // Uses the accessor's stage X and Y position. Only when both are NaN does it fall back
            // to the center position of the current scene from the scene metadata, minus the
            // sample offset of the first channel carrying laser scan info scaled by 1,000,000, so
            // an offset of 0.000002 moves the position by 2. Empty when neither source gives both
            // values.
            if (imageAccessor != null)
            {
                double xPositionInMicrons = imageAccessor.StageXPosition;
                double yPositionInMicrons = imageAccessor.StageYPosition;

                // Use SceneStageXPosition/SceneStageYPosition metadata only if {StageXPosition, StageYPosition} is not available:
                // -> Non-CZI-imports always use the lower left image of an S[M] mosaic
                if (double.IsNaN(xPositionInMicrons) && double.IsNaN(yPositionInMicrons))
                {
                    InformationImageMetadata informationImageMetadata = imageAccessor.Metadata.Information.Image;
                    if (informationImageMetadata.HasDimensions && informationImageMetadata.Dimensions.HasS && informationImageMetadata.Dimensions.S.HasScenes)
                    {
                        var sceneMetadata = informationImageMetadata.Dimensions.S.Scenes.Find(imageAccessor.Bounds.StartS);
                        if (sceneMetadata != null && sceneMetadata.HasPositions)
                        {
                            var scenePositionDefinition = sceneMetadata.Positions.FindCenterPositionOfScene();
                            if (scenePositionDefinition != null)
                            {
                                xPositionInMicrons = scenePositionDefinition.X;
                                yPositionInMicrons = scenePositionDefinition.Y;

                                ChannelLaserScanInfoMetadata laserScanInfoMetadata = GetLaserScanInfo(imageAccessor.ContainerDocument);
                                // For mosaic images in Smart State: Subtract laser scan info SampleOffset if available
                                //  #LSM980-152, #LSMLSM980-166 - ETR-9196 : Position is not right when there is a ROI
                                if (laserScanInfoMetadata != null)
                                {
                                    if (!double.IsNaN(laserScanInfoMetadata.SampleOffsetX))
                                    {
                                        xPositionInMicrons -= laserScanInfoMetadata.SampleOffsetX * 1000000;
                                    }
                                    if (!double.IsNaN(laserScanInfoMetadata.SampleOffsetY))
                                    {
                                        yPositionInMicrons -= laserScanInfoMetadata.SampleOffsetY * 1000000;
                                    }
                                }
                            }
                        }
                    }
                }

                // Both coordinates are required; a single available axis gives an empty string.
                if (!double.IsNaN(xPositionInMicrons) && !double.IsNaN(yPositionInMicrons))
                {
                    return GetFormattedStagePosition(xPositionInMicrons,
                        yPositionInMicrons);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// ROI offset in micrometers, formatted like a stage position; empty when the accessor is
        /// null or reports no offset.
        /// </summary>
        private static string GetRoiOffsetInfo(ImageAccessor? imageAccessor)
        {
            if (imageAccessor != null && imageAccessor.GetRoiOffset(out double xPositionInMicrons, out double yPositionInMicrons))
            {
                return GetFormattedStagePosition(xPositionInMicrons, yPositionInMicrons);
            }
            return string.Empty;
        }

        /// <summary>
        /// Vector form of the ROI offset; on failure the vector stays (0, 0), which the
        /// Image.RoiOffsetX and Image.RoiOffsetY ids then return.
        /// </summary>
        private static bool GetRoiOffset(ImageAccessor? imageAccessor, out Vector offsetVector)
        {
            offsetVector = new Vector();
            if (imageAccessor != null && imageAccessor.GetRoiOffset(out double xOffset, out double yOffset))
            {
                offsetVector.X = xOffset;
                offsetVector.Y = yOffset;
                return true;
            }
            return false;
        }

        /// <summary>
        /// rotation stays 0.0 when the accessor is null; Image.RoiRotation returns it whether or
        /// not the call succeeded.
        /// </summary>
        private static bool GetRoiRotation(ImageAccessor? imageAccessor, out double rotation)
        {
            rotation = 0.0;
            if (imageAccessor != null && imageAccessor.GetRoiRotation(out rotation))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Working distance taken as micrometers, two decimals in the suggested unit; empty when
        /// NaN or without accessor.
        /// </summary>
        private static string GetWorkingDistance(ImageAccessor imageAccessor)
        {
            if (imageAccessor != null)
            {
                double workingDistance = imageAccessor.WorkingDistance;
                if (!double.IsNaN(workingDistance))
                {
                    var micronUnitItem = DistanceUnitItem.FromMicrometers(workingDistance);
                    string unit = micronUnitItem.GetSuggestedDistanceUnitWithMicronsAsMinimum();
                    return micronUnitItem.GetFormattedValue(unit, "N2", CultureInfo.CurrentCulture)
                        .ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Laser scan info of the first channel in the document that has any; null when there is
        /// none.
        /// </summary>
        private static ChannelLaserScanInfoMetadata GetLaserScanInfo(ImageDocument? document)
        {
            if (document != null
                && document.Metadata.Information.Image.HasDimensions
                && document.Metadata.Information.Image.Dimensions.HasChannels)
            {
                foreach (var item in document.Metadata.Information.Image.Dimensions.Channels)
                {
                    if (item.HasLaserScanInfo)
                    {
                        return item.LaserScanInfo;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Acquisition duration is read as milliseconds; the format string is built by
        /// ImageAccessor.AdjustTimeSpanFormat for that span and applied with the current culture.
        /// Empty when the duration is NaN.
        /// </summary>
        private static string GetAcquisitionDuration(ImageDocument? document)
        {
            if (document != null)
            {
                double duration = document.Metadata.Information.Image.AcquisitionDuration;
                if (!double.IsNaN(duration))
                {
                    var time = TimeSpan.FromMilliseconds(duration);
                    string format = "{0:" + ImageAccessor.AdjustTimeSpanFormat(time, "{0}") + "}";
                    return string.Format(CultureInfo.CurrentCulture, format, time);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Laser and channel formatters from here on share a pattern: find the current dimension
        /// channel, then prefer the track that contains it and otherwise the channel's own laser
        /// scan info. In this one the track's answer is returned even when empty, so the channel
        /// data is only used when no track exists.
        /// </summary>
        private static string GetLaserScanningMode(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetLaserScanningMode(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    // Channel data must have both the flag and non-empty text.
                    if (channel.LaserScanInfo.HasScanningMode &&
                        !string.IsNullOrEmpty(channel.LaserScanInfo.ScanningMode))
                    {
                       return channel.LaserScanInfo.ScanningMode;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Track answer returned as is; channel data needs at least one of the X, Y or Z zoom
        /// values.
        /// </summary>
        private static string GetLaserZoomInfo(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetLaserZoomInfo(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasZoomX ||
                    channel.LaserScanInfo.HasZoomY ||
                    channel.LaserScanInfo.HasZoomZ)
                    {
                        return channel.LaserScanInfo.GetZoomString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Rotation rounded to two decimals with a degree sign, so 12.3456 becomes '12.35°' in the
        /// current culture's number format. Unlike the two methods above, a NaN from the track
        /// falls through to the channel data.
        /// </summary>
        private static string GetLaserSampleRotation(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    double sampleRotation = track.GetLaserSampleRotation(imageAccessor.Metadata.Information.Image.Dimensions);
                    if (!double.IsNaN(sampleRotation))
                    {
                        sampleRotation = Math.Round(sampleRotation, 2);
                        return string.Format("{0}°", sampleRotation);
                    }
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    double sampleRotation = channel.LaserScanInfo.SampleRotation;
                    if (!double.IsNaN(sampleRotation))
                    {
                        sampleRotation = Math.Round(sampleRotation, 2);
                        return string.Format("{0}°", sampleRotation);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Crop offset rounded to two decimals; NaN from the track falls through to the channel's
        /// value.
        /// </summary>
        private static string GetLaserCropOffset(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    double cropOffset = track.GetLaserCropOffset(imageAccessor.Metadata.Information.Image.Dimensions);
                    if (!double.IsNaN(cropOffset))
                    {
                        cropOffset = Math.Round(cropOffset, 2);
                        return cropOffset.ToString(CultureInfo.CurrentCulture);
                    }
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    double cropOffset = channel.LaserScanInfo.CropOffset;
                    if (!double.IsNaN(cropOffset))
                    {
                        cropOffset = Math.Round(cropOffset, 2);
                        return cropOffset.ToString(CultureInfo.CurrentCulture);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Pixel time is multiplied by 1,000,000 and shown with two decimals and 'µs', so
        /// 0.00000077 becomes '0.77 µs'. NaN from the track falls through to the channel.
        /// </summary>
        private static string GetLaserPixelTime(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    double pixelTime = track.GetLaserPixelTime(imageAccessor.Metadata.Information.Image.Dimensions);
                    if (!double.IsNaN(pixelTime))
                    {
                        return string.Format(CultureInfo.CurrentCulture, "{0:N2} µs", pixelTime * 1000000.0);
                    }
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    double pixelTime = channel.LaserScanInfo.PixelTime;
                    if (!double.IsNaN(pixelTime))
                    {
                        return string.Format(CultureInfo.CurrentCulture, "{0:N2} µs", pixelTime * 1000000.0);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Line time passed to TimeStringFormatter.SecondsToString; NaN from the track falls
        /// through to the channel.
        /// </summary>
        private static string GetLaserLineTime(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    double lineTime = track.GetLaserLineTime(imageAccessor.Metadata.Information.Image.Dimensions);
                    if (!double.IsNaN(lineTime))
                    {
                        return TimeStringFormatter.SecondsToString(lineTime);
                    }
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    double lineTime = channel.LaserScanInfo.LineTime;
                    if (!double.IsNaN(lineTime))
                    {
                        return TimeStringFormatter.SecondsToString(lineTime);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Frame time, with the same fallback and formatting as the line time.
        /// </summary>
        private static string GetLaserFrameTime(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    double frameTime = track.GetLaserFrameTime(imageAccessor.Metadata.Information.Image.Dimensions);
                    if (!double.IsNaN(frameTime))
                    {
                        return TimeStringFormatter.SecondsToString(frameTime);
                    }
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    double frameTime = channel.LaserScanInfo.FrameTime;
                    if (!double.IsNaN(frameTime))
                    {
                        return TimeStringFormatter.SecondsToString(frameTime);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The raw direction text selects a localized string by key 'DataSourceAccessor_' plus the
        /// text, with the raw text as fallback; an empty track result falls through to the channel.
        /// </summary>
        private static string GetLaserScanDirection(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    string scanDirection = track.GetLaserScanDirection(imageAccessor.Metadata.Information.Image.Dimensions);
                    if (!string.IsNullOrEmpty(scanDirection))
                    {
                        return Localization.StringPool.GetString("DataSourceAccessor_" + scanDirection, scanDirection, Imaging.Resources.ResourceStrings.ResourceManager);
                    }
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    string scanDirection = channel.LaserScanInfo.ScanDirection;
                    if (!string.IsNullOrEmpty(scanDirection))
                    {
                        return Localization.StringPool.GetString("DataSourceAccessor_" + scanDirection, scanDirection, Imaging.Resources.ResourceStrings.ResourceManager);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Track string returned as is; channel data gives the averaging count as current-culture
        /// text.
        /// </summary>
        private static string GetLaserAveraging(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetLaserAveragingString(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasAveraging)
                    {
                        return channel.LaserScanInfo.Averaging.ToString(CultureInfo.CurrentCulture);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Line step: track string as is, otherwise the channel's value when present.
        /// </summary>
        private static string GetLineStep(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetLineStepString(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasLineStep)
                    {
                        return channel.LaserScanInfo.LineStep.ToString(CultureInfo.CurrentCulture);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Scan speed: track string as is, otherwise the channel's value when present.
        /// </summary>
        private static string GetScanSpeed(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetScanSpeedString(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasScanSpeed)
                    {
                        return channel.LaserScanInfo.ScanSpeed.ToString(CultureInfo.CurrentCulture);
                    }
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Localizes the averaging type by key 'LsmDeviceControl_' plus type plus 'Intensity'.
        /// Channel data is used only when averaging is set, a method is set and the averaging count
        /// exceeds 1.
        /// </summary>
        private static string GetAveragingMethod(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    string averagingType = track.GetAveragingMethod(imageAccessor.Metadata.Information.Image.Dimensions);
                    if (!string.IsNullOrEmpty(averagingType))
                    {
                        return Localization.StringPool.GetString("LsmDeviceControl_" + averagingType + "Intensity", averagingType, Imaging.Resources.ResourceStrings.ResourceManager);
                    }
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasAveraging
                    && channel.LaserScanInfo.HasAveragingMethod
                    && channel.LaserScanInfo.Averaging > 1)
                    {
                        string averagingType = channel.LaserScanInfo.AveragingMethod;
                        if (!string.IsNullOrEmpty(averagingType))
                            return Localization.StringPool.GetString("LsmDeviceControl_" + averagingType + "Intensity", averagingType, Imaging.Resources.ResourceStrings.ResourceManager);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Like GetAveragingMethod but reads the averaging mode, and its key has no 'Intensity'
        /// suffix; the channel-data gate is the same three checks.
        /// </summary>
        private static string GetAveragingMode(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    string averagingMethod = track.GetAveragingMode(imageAccessor.Metadata.Information.Image.Dimensions);
                    if (!string.IsNullOrEmpty(averagingMethod))
                    {
                        return Localization.StringPool.GetString("LsmDeviceControl_" + averagingMethod, averagingMethod, Imaging.Resources.ResourceStrings.ResourceManager);
                    }
                }
                // old version
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasAveraging
                    && channel.LaserScanInfo.HasAveragingMethod
                    && channel.LaserScanInfo.Averaging > 1)
                    {
                        string averagingMethod = channel.LaserScanInfo.AveragingMode;
                        if (!string.IsNullOrEmpty(averagingMethod))
                            return Localization.StringPool.GetString("LsmDeviceControl_" + averagingMethod, averagingMethod, Imaging.Resources.ResourceStrings.ResourceManager);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Localized by key 'LaserAttenuatorState_' plus the state text; an empty track result
        /// falls through to the channel's own state.
        /// </summary>
        private static string GetLaserAttenuatorState(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    string attenuatorState = track.GetLaserAttenuatorState(imageAccessor.Metadata.Information.Image.Dimensions);
                    if (!string.IsNullOrEmpty(attenuatorState))
                    {
                        return Localization.StringPool.GetString("LaserAttenuatorState_" + attenuatorState, attenuatorState, Imaging.Resources.ResourceStrings.ResourceManager);
                    }
                }
                if (channel.HasLaserScanInfo)
                {
                    if (channel.LaserScanInfo.HasLaserAttenuatorState)
                    {
                        string attenuatorState = channel.LaserScanInfo.LaserAttenuatorState;
                        if (!string.IsNullOrEmpty(attenuatorState))
                            return Localization.StringPool.GetString("LaserAttenuatorState_" + attenuatorState, attenuatorState, Imaging.Resources.ResourceStrings.ResourceManager);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Tries the channel's effective NA, then the SPIM detection NA, then the objective's lens
        /// NA, returning the first that is not NaN; the objective step also runs when there is no
        /// current channel. Values use default double formatting.
        /// </summary>
        private static string GetBestEffectiveNA(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                double na = channel.EffectiveNA;
                if (!double.IsNaN(na))
                {
                    return na.ToString();
                }
                if (channel.HasSpimDetectionSettings)
                {
                    na = channel.SpimDetectionSettings.NADetection;
                    if (!double.IsNaN(na))
                    {
                        return na.ToString();
                    }
                }
            }
            // Default 
            var objective = MetadataUtility.GetObjective(imageAccessor.Metadata.Information);
            if (objective != null)
            {
                double na = objective.LensNA;
                if (!double.IsNaN(na))
                {
                    return na.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Rounded half up to a whole number: 531.6 gives '532'.
        /// </summary>
        private static string GetExcitationWavelength(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                var excitationWavelength = channel.ExcitationWavelength;
                if (!double.IsNaN(excitationWavelength))
                {
                    return ((int)(excitationWavelength + 0.5)).ToString(CultureInfo.CurrentCulture);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Same rounding as the excitation wavelength.
        /// </summary>
        private static string GetEmissionWavelength(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                var emissionWavelength = channel.EmissionWavelength;
                if (!double.IsNaN(emissionWavelength))
                {
                    return ((int)(emissionWavelength + 0.5)).ToString(CultureInfo.CurrentCulture);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Track text as is; otherwise the channel's wavelength object converted with ToString.
        /// </summary>
        private static string GetIlluminationWavelength(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetIlluminationWavelength(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                return channel.IlluminationWavelength.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Single peak of the channel's illumination wavelength when there is no track; empty when
        /// NaN.
        /// </summary>
        private static string GetIlluminationWavelengthPeak(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetIlluminationWavelengthPeak(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                double singlePeak = channel.IlluminationWavelength.SinglePeak;
                if (!double.IsNaN(singlePeak))
                {
                    return singlePeak.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Channel detection wavelength via its ToString; empty without a current channel.
        /// </summary>
        private static string GetDetectionWavelength(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                return channel.DetectionWavelength.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Track reflector when the channel belongs to a track, otherwise the channel's own
        /// reflector.
        /// </summary>
        private static string GetReflector(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetReflector(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                return channel.Reflector;
            }
            return string.Empty;
        }

        /// <summary>
        /// Filter-set texts need instrument metadata for both the track and the channel route;
        /// without a channel or instrument the result is empty.
        /// </summary>
        private static string GetFilterSetBeamSplitterWavelengths(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            InformationMetadata information = imageAccessor.Metadata.Information;
            if (channel != null && information.HasInstrument)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetFilterSetBeamSplitterWavelengths(information.Image.Dimensions, information.Instrument);
                }
                // old version
                return channel.GetFilterSetBeamSplitterWavelengths(information.Instrument);
            }
            return string.Empty;
        }

        /// <summary>
        /// Emission counterpart, with the same gating.
        /// </summary>
        private static string GetFilterSetEmissionWavelengths(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            InformationMetadata information = imageAccessor.Metadata.Information;
            if (channel != null && information.HasInstrument)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetFilterSetEmissionWavelengths(information.Image.Dimensions, information.Instrument);
                }
                // old version
                return channel.GetFilterSetEmissionWavelengths(information.Instrument);
            }
            return string.Empty;
        }

        /// <summary>
        /// Excitation counterpart, with the same gating.
        /// </summary>
        private static string GetFilterSetExcitationWavelengths(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            InformationMetadata information = imageAccessor.Metadata.Information;
            if (channel != null && information.HasInstrument)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetFilterSetExcitationWavelengths(information.Image.Dimensions, information.Instrument);
                }
                // old version
                return channel.GetFilterSetExcitationWavelengths(information.Instrument);
            }

            return string.Empty;
        }

        /// <summary>
        /// Contrast method from the track, otherwise from the channel only when it has one.
        /// </summary>
        private static string GetContrastMethod(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetContrastMethod(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                if (channel.HasContrastMethod)
                {
                    return channel.ContrastMethod;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Light source names resolved with the instrument metadata; empty without instrument.
        /// </summary>
        private static string GetLightSourcesNames(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            InformationMetadata information = imageAccessor.Metadata.Information;
            if (channel != null && information.HasInstrument)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetLightSourcesNames(information.Image.Dimensions, information.Instrument);
                }
                // old version
                return channel.GetLightSourcesNames(information.Instrument);
            }
            return string.Empty;
        }

        /// <summary>
        /// Intensity text from the track or the channel.
        /// </summary>
        private static string GetLightSourceIntensity(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetLightSourceIntensity(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                return channel.LightSourceIntensity;
            }
            return string.Empty;
        }

        /// <summary>
        /// Flash duration from the track, falling back to the channel when NaN. The value is
        /// multiplied by 10 and rounded to whole ticks of 100 ns, so one unit equals 1 µs and 500
        /// becomes 5000 ticks, 0.5 ms.
        /// </summary>
        private static string GetFlashDuration(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                double duration = double.NaN;
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    duration = track.GetFlashDuration(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                if (double.IsNaN(duration))
                {
                    duration = channel.FlashDuration;
                }
                if (!double.IsNaN(duration))
                {
                    return GetFormattedTime(TimeSpan.FromTicks((long)(duration * 1e1 + 0.5)));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Pinhole size string from the track or the channel.
        /// </summary>
        private static string GetPinholeSizeInfo(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetPinholeSizeString(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                return channel.PinholeSizeString;
            }
            return string.Empty;
        }

        /// <summary>
        /// Pinhole size in Airy units, track first.
        /// </summary>
        private static string GetPinholeSizeAiryInfo(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetPinholeSizeAiryString(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                return channel.PinholeSizeAiryString;
            }
            return string.Empty;
        }

        /// <summary>
        /// Laser intensity text; the full information metadata is passed to the track or channel
        /// method.
        /// </summary>
        private static string GetLaserIntensity(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            InformationMetadata info = imageAccessor.Metadata.Information;
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetLaserIntensity(imageAccessor.Metadata.Information.Image.Dimensions, info);
                }
                // old version
                return channel.GetLaserIntensity(info);
            }
            return string.Empty;
        }

        /// <summary>
        /// The returned text comes from the blanking flag in the channel's laser scan info, mapped
        /// to the localized enabled or disabled string; without that flag the result is empty.
        /// </summary>
        private static string GetLaserBlanking(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                bool laserBlanking;
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                if (track != null)
                {
                    laserBlanking = track.GetLaserBlanking(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                if (channel.HasLaserScanInfo && channel.LaserScanInfo.HasLaserBlanking)
                {
                    laserBlanking = channel.LaserScanInfo.LaserBlanking;
                    if (laserBlanking)
                    {
                        return Imaging.Resources.ResourceStrings.DataSourceAccessor_LaserBlankingEnabled;
                    }
                    else
                    {
                        return Imaging.Resources.ResourceStrings.DataSourceAccessor_LaserBlankingDisabled;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Main visible beam splitter: the stored dichroic id is turned into a name by
        /// GetBeamSplitterString.
        /// </summary>
        private static string GetMainBeamSplitterVisString(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                if (channel.HasLaserScanInfo && channel.LaserScanInfo.HasMainBeamSplitterVis)
                {
                    return GetBeamSplitterString(imageAccessor, channel.LaserScanInfo.MainBeamSplitterVis);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Counterpart for the main invisible-range beam splitter, with the same lookup.
        /// </summary>
        private static string GetMainBeamSplitterInVisString(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                if (channel.HasLaserScanInfo && channel.LaserScanInfo.HasMainBeamSplitterInVis)
                {
                    return GetBeamSplitterString(imageAccessor, channel.LaserScanInfo.MainBeamSplitterInVis);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Secondary beam splitter, gated by the HasSecondaryBeamSplitterInVis flag and resolved by
        /// the same lookup.
        /// </summary>
        private static string GetSecondaryBeamSplitterString(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                if (channel.HasLaserScanInfo && channel.LaserScanInfo.HasSecondaryBeamSplitterInVis)
                {
                    return GetBeamSplitterString(imageAccessor, channel.LaserScanInfo.SecondaryBeamSplitter);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Looks up the dichroic by id in the instrument metadata and returns its name; an id that
        /// is not found gives null rather than an empty string, so the caller's chain continues.
        /// </summary>
        private static string GetBeamSplitterString(ImageAccessor imageAccessor, string dichroicId)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            InformationMetadata info = imageAccessor.Metadata.Information;
            if (channel != null && info.HasInstrument && info.Instrument.HasDichroics)
            {
                var dichroicName = info.Instrument.Dichroics.Find(dichroicId)?.Name;
                return dichroicName;
            }
            return string.Empty;
        }

        /// <summary>
        /// Laser wavelengths with intensity; experiment storage is passed only when the metadata
        /// has one, else null.
        /// </summary>
        private static string GetLaserWavelength(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            InformationMetadata info = imageAccessor.Metadata.Information;
            if (channel != null)
            {
                IXStorage experimentStorage = imageAccessor.Metadata.HasExperimentStorage ? imageAccessor.Metadata.ExperimentStorage : null;

                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetLaserWavelengthsWithIntensity(imageAccessor.Metadata.Information.Image.Dimensions, info, experimentStorage);
                }
                // old version
                return channel.GetLaserWavelengthsWithIntensity(info, experimentStorage);
            }
            return string.Empty;
        }

        /// <summary>
        /// Display setting of the current channel: the bounds' first channel index into the
        /// container's display channels; null without a container or for an index out of range.
        /// </summary>
        private static ChannelSetting GetChannelSettingForImageAccessor([NotNull] ImageAccessor imageAccessor)
        {
            if (imageAccessor.Container != null)
            {
                int channelIndex = imageAccessor.Bounds.StartC;
                if (channelIndex >= 0 && channelIndex < imageAccessor.Container.Metadata.DisplaySetting.Channels.Count)
                {
                    return imageAccessor.Container.Metadata.DisplaySetting.Channels[channelIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// Display name of the current channel, or an empty string.
        /// </summary>
        private static string GetChannelName([NotNull] ImageAccessor imageAccessor)
        {
            ChannelSetting channelSetting = GetChannelSettingForImageAccessor(imageAccessor);
            if (channelSetting != null)
            {
                return channelSetting.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Id of the current display channel; the processing lookups below use it to find
        /// per-channel Airyscan, LSMPlus and deconvolution data.
        /// </summary>
        private static string GetChannelId([NotNull] ImageAccessor imageAccessor)
        {
            ChannelSetting channelSetting = GetChannelSettingForImageAccessor(imageAccessor);
            if (channelSetting != null)
            {
                return channelSetting.Id;
            }
            return string.Empty;
        }

        /// <summary>
        /// Description of the current display channel, or an empty string.
        /// </summary>
        private static string GetChannelDescription([NotNull] ImageAccessor imageAccessor)
        {
            ChannelSetting channelSetting = GetChannelSettingForImageAccessor(imageAccessor);
            if (channelSetting != null)
            {
                return channelSetting.Description;
            }
            return string.Empty;
        }

        /// <summary>
        /// The short name is returned only when a dye id is set.
        /// </summary>
        private static string GetChannelDyeName([NotNull] ImageAccessor imageAccessor)
        {
            ChannelSetting channelSetting = GetChannelSettingForImageAccessor(imageAccessor);
            if (channelSetting != null)
            {
                if (!string.IsNullOrEmpty(channelSetting.DyeId))
                {
                    return channelSetting.ShortName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Palette channels report a solid color computed from the palette; other channels report
        /// their color. Both use the invariant culture, so the text does not change with locale.
        /// </summary>
        private static string GetChannelColor([NotNull] ImageAccessor imageAccessor)
        {
            ChannelSetting channelSetting = GetChannelSettingForImageAccessor(imageAccessor);
            if (channelSetting != null)
            {
                if (channelSetting.ColorMode == ChannelColorModes.Palette)
                {
                    return channelSetting.ActualPalette.CalculateSolidColor().ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    return channelSetting.Color.ToString(CultureInfo.InvariantCulture);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Detector name for the current channel via MetadataUtility.
        /// </summary>
        private static string GetDetectorName(ImageAccessor imageAccessor)
        {
            var channel = GetDimensionChannelForImageAccessor(imageAccessor);
            return MetadataUtility.GetDetectorName(channel, imageAccessor.Metadata.Information);
        }

        /// <summary>
        /// Model of the detector adapter's manufacturer; empty when no detector is found.
        /// </summary>
        private static string GetDetectorAdapter(ImageAccessor imageAccessor)
        {
            var channel = GetDimensionChannelForImageAccessor(imageAccessor);
            InstrumentDetectorMetadata detector = MetadataUtility.GetDetector(channel, imageAccessor.Metadata.Information);
            if (detector != null)
            {
                return detector.DetectorAdapter.Manufacturer.Model;
            }
            return string.Empty;
        }
        /// <summary>
        /// Detector type text; empty without a detector.
        /// </summary>
        private static string GetDetectorType(ImageAccessor imageAccessor)
        {
            var channel = GetDimensionChannelForImageAccessor(imageAccessor);
            InstrumentDetectorMetadata detector = MetadataUtility.GetDetector(channel, imageAccessor.Metadata.Information);
            if (detector != null)
            {
                return detector.Type;
            }
            return string.Empty;
        }

        /// <summary>
        /// EM gain in current-culture default formatting; empty when NaN or without detector
        /// settings.
        /// </summary>
        private static string GetDetectorEMGain(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null && channel.HasDetectorSettings)
            {
                double emGain = channel.DetectorSettings.EMGain;
                if (!double.IsNaN(emGain))
                {
                    return emGain.ToString(CultureInfo.CurrentCulture);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Exposure time is suppressed when the first light source setting has a flash duration, so
        /// such channels show only the flash duration; otherwise the channel's exposure string goes
        /// through GetFormattedExposureTimeString.
        /// </summary>
        private static string GetDetectorExposureTime(ImageAccessor imageAccessor)
        {
            string exposureTime = string.Empty;
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                if (channel.HasLightSourcesSettings)
                {
                    if (!double.IsNaN(channel.LightSourcesSettings[0].FlashDuration))
                    {
                        return string.Empty;
                    }
                }
                exposureTime = GetFormattedExposureTimeString(channel.ExposureTimeString);
            }
            return exposureTime;
        }

        /// <summary>
        /// Binning text from the detector settings.
        /// </summary>
        private static string GetDetectorBinningMode(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null && channel.HasDetectorSettings)
            {
                return channel.DetectorSettings.BinningString;
            }
            return string.Empty;
        }

        /// <summary>
        /// Voltage wins over gain: channel voltage, else detector voltage, shown as whole volts
        /// such as '650 V' when non-zero and not NaN. Only when no usable voltage exists is the
        /// gain shown with one decimal, with the same channel-then-detector fallback; zero counts
        /// as missing for both.
        /// </summary>
        private static string GetDetectorGain(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null && channel.HasDetectorSettings)
            {
                double voltage = channel.DetectorSettings.Voltage;
                if (double.IsNaN(voltage))
                {
                    var detectorMetadata = MetadataUtility.GetDetector(channel, imageAccessor.Metadata.Information);
                    if (detectorMetadata != null)
                    {
                        voltage = detectorMetadata.Voltage;
                    }
                }
                if (!double.IsNaN(voltage) && voltage != 0)
                {
                    return voltage.ToString("N0", CultureInfo.CurrentCulture) + " V";
                }
                double gain = channel.DetectorSettings.Gain;
                if (double.IsNaN(gain))
                {
                    var detectorMetadata = MetadataUtility.GetDetector(channel, imageAccessor.Metadata.Information);
                    if (detectorMetadata != null)
                    {
                        gain = detectorMetadata.Gain;
                    }
                }
                if (!double.IsNaN(gain) && gain != 0)
                {
                    return gain.ToString("N1", CultureInfo.CurrentCulture);
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// Digital gain with one decimal; empty when NaN.
        /// </summary>
        private static string GetDetectorDigitalGain(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null && channel.HasDetectorSettings)
            {
                double digitalGain = channel.DetectorSettings.DigitalGain;
                if (!double.IsNaN(digitalGain))
                {
                    return digitalGain.ToString("N1", CultureInfo.CurrentCulture);
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Offset from the channel, else from the detector; whole numbers except for online
        /// unmixing channels, which show three decimals.
        /// </summary>
        private static string GetDetectorOffset(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null && channel.HasDetectorSettings)
            {
                double offset = channel.DetectorSettings.Offset;
                if (double.IsNaN(offset))
                {
                    var detectorMetadata = MetadataUtility.GetDetector(channel, imageAccessor.Metadata.Information);
                    if (detectorMetadata != null)
                    {
                        offset = detectorMetadata.Offset;
                    }
                }
                if (!double.IsNaN(offset))
                {
                    string format = "N0";
                    if (channel.ChannelType == DimensionChannelMetadata.ChannelTypes.OnlineUnmixing)
                    {
                        format = "N3";
                    }
                    return offset.ToString(format, CultureInfo.CurrentCulture);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the first HDR operation in the detector processing list. Only LSM HDR parameters
        /// produce text, starting with the localized mode and then mode-specific parts: number and
        /// intensity for 'Sampling', three relative brightness values rounded to two decimals for
        /// 'Illumination'. Other modes give just the mode part; a missing operation or parameters
        /// give an empty string.
        /// </summary>
        private static string GetDetectorHdrProcessing(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null && channel.HasDetectorSettings)
            {
                int hdrIndex = channel.DetectorSettings.ProcessingOperations.FindIndex((entry) =>
                {
                    return entry is ProcessingOperationHdr;
                });
                if (hdrIndex >= 0)
                {
                    ProcessingOperationHdr phdb = (ProcessingOperationHdr)channel.DetectorSettings.ProcessingOperations[hdrIndex];

                    // HDR Processing for LSM 
                    ProcessingHdrParametersLsmMetadata hpdbl = phdb.HdrParameters as ProcessingHdrParametersLsmMetadata;
                    if (hpdbl != null)
                    {
                        string mode = hpdbl.Mode;
                        string hdrProcCmnGenInfo = Imaging.Resources.ResourceStrings.DataSourceAccessor_HdrProcessingMode + "=" + Localization.StringPool.GetString("DataSourceAccessor_" + mode, mode, Imaging.Resources.ResourceStrings.ResourceManager) + "; ";

                        if (string.Equals(mode, "Sampling"))
                        {
                            hdrProcCmnGenInfo +=
                                Imaging.Resources.ResourceStrings.DataSourceAccessor_HdrProcessingNumber + "=" + hpdbl.Number + "; " +
                                Imaging.Resources.ResourceStrings.DataSourceAccessor_HdrProcessingIntensity + "=" + hpdbl.Intensity + ";";
                        }
                        else if (string.Equals(mode, "Illumination"))
                        {
                            hdrProcCmnGenInfo +=
                                Imaging.Resources.ResourceStrings.DataSourceAccessor_HdrProcessingRelBrightness + "=" +
                                Math.Round(phdb.RelativeBrightness[0], 2) + "; " +
                                Math.Round(phdb.RelativeBrightness[1], 2) + "; " +
                                Math.Round(phdb.RelativeBrightness[2], 2) + "; ";
                        }

                        return hdrProcCmnGenInfo;
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Depth of focus in micrometers from DepthOfFocusUtility; zero and NaN count as missing.
        /// </summary>
        private static string GetDepthOfFocus(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                var depthOfFocus = DepthOfFocusUtility.GetValue(channel, imageAccessor.Metadata.Information);
                if (!double.IsNaN(depthOfFocus) && !DoubleUtility.IsZero(depthOfFocus))
                {
                    DistanceUnitItem dfItem = DistanceUnitItem.FromMicrometers(depthOfFocus);
                    string unit = dfItem.GetSuggestedDistanceUnitWithMicronsAsMinimum();
                    FormattedValue dof = dfItem.GetFormattedValue(unit, "N2", CultureInfo.CurrentCulture);
                    return dof.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Section thickness in micrometers, two decimals in the suggested unit.
        /// </summary>
        private static string GetSectionThickness(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                double thickness = channel.SectionThickness;
                if (!double.IsNaN(thickness))
                {
                    DistanceUnitItem thicknessUnitItem = DistanceUnitItem.FromMicrometers(thickness);
                    string unit = thicknessUnitItem.GetSuggestedDistanceUnitWithMicronsAsMinimum();
                    FormattedValue formattedThicknessUnitItem = thicknessUnitItem.GetFormattedValue(unit, "N2", CultureInfo.CurrentCulture);
                    return formattedThicknessUnitItem.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// SIM grid description from the track, otherwise from the channel's SIM settings.
        /// </summary>
        private static string GetSIMGridDescription(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetSIMGridDescription(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                if (channel.HasSIMSettings)
                {
                    return channel.SIMSettings.GridDescription;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// SIM reflector name, track first.
        /// </summary>
        private static string GetSIMReflectorName(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetSIMReflectorName(imageAccessor.Metadata.Information.Image.Dimensions);
                }
                // old version
                if (channel.HasSIMSettings)
                {
                    return channel.SIMSettings.Reflector;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// SIM filter-set beam splitters, track first, resolved with the instrument metadata.
        /// </summary>
        private static string GetSIMFilterSetBeamSplitterWavelengths(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetSIMFilterSetBeamSplitterWavelengths(imageAccessor.Metadata.Information.Image.Dimensions, imageAccessor.Metadata.Information.Instrument);
                }
                // old version
                if (channel.HasSIMSettings)
                {
                    return channel.SIMSettings.GetFilterSetBeamSplitterWavelengths(imageAccessor.Metadata.Information.Instrument);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// SIM filter-set excitation wavelengths, track first.
        /// </summary>
        private static string GetSIMFilterSetExcitationWavelengths(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetSIMFilterSetExcitationWavelengths(imageAccessor.Metadata.Information.Image.Dimensions, imageAccessor.Metadata.Information.Instrument);
                }
                // old version
                if (channel.HasSIMSettings)
                {
                    return channel.SIMSettings.GetFilterSetExcitationWavelengths(imageAccessor.Metadata.Information.Instrument);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// SIM filter-set emission wavelengths, track first.
        /// </summary>
        private static string GetSIMFilterSetEmissionWavelengths(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                DimensionTrackMetadata track = MetadataUtility.GetContainerTrack(imageAccessor.Metadata.Information.Image.Dimensions, channel);
                // new version
                if (track != null)
                {
                    return track.GetSIMFilterSetEmissionWavelengths(imageAccessor.Metadata.Information.Image.Dimensions, imageAccessor.Metadata.Information.Instrument);
                }
                // old version
                if (channel.HasSIMSettings)
                {
                    return channel.SIMSettings.GetFilterSetEmissionWavelengths(imageAccessor.Metadata.Information.Instrument);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// User-defined name of the microscope found by MetadataUtility; empty without accessor or
        /// microscope.
        /// </summary>
        private static string GetUserDefinedMicroscopeName(ImageAccessor imageAccessor)
        {
            if (imageAccessor != null)
            {
                InstrumentMicroscopeMetadata microscope = MetadataUtility.GetMicroscope(imageAccessor.Metadata.Information);
                if (microscope != null)
                {
                    return microscope.UserDefinedName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Objective name, or the manufacturer model when the name is empty.
        /// </summary>
        private static string GetObjective(ImageMetadataStore metadata)
        {
            var objective = MetadataUtility.GetObjective(metadata.Information);
            if (objective != null)
            {
                if (string.IsNullOrEmpty(objective.Name))
                {
                    return objective.Manufacturer.Model;
                }
                return objective.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Nominal magnification as current-culture text when set.
        /// </summary>
        private static string GetObjectiveMagnification(ImageMetadataStore metadata)
        {
            var objective = MetadataUtility.GetObjective(metadata.Information);
            if (objective != null && objective.HasNominalMagnification)
            {
                return objective.NominalMagnification.ToString(CultureInfo.CurrentCulture);
            }
            return string.Empty;
        }

        /// <summary>
        /// Correction collar with one decimal and a percent sign, so 12.34 gives '12.3 %' in the
        /// current culture.
        /// </summary>
        private static string GetCorrectionCollar(ImageMetadataStore metadata)
        {
            if (metadata.Information.Image.HasObjectiveSettings)
            {
                double correctionCollar = metadata.Information.Image.ObjectiveSettings.CorrectionCollar;
                if (!double.IsNaN(correctionCollar))
                {
                    return string.Format("{0:N1} %", correctionCollar);
            }
            }
            return string.Empty;
                }

        /// <summary>
        /// Second correction collar, same format.
        /// </summary>
        private static string GetCorrectionCollar2(ImageMetadataStore metadata)
        {
            if (metadata.Information.Image.HasObjectiveSettings)
            {
                double correctionCollar = metadata.Information.Image.ObjectiveSettings.CorrectionCollar2;
                if (!double.IsNaN(correctionCollar))
                {
                    return string.Format("{0:N1} %", correctionCollar);
            }
            }
            return string.Empty;
            }

        /// <summary>
        /// Bottom thickness with one decimal and 'µm'.
        /// </summary>
        private static string GetCorrectionControllerBottomThickness(ImageMetadataStore metadata)
                {
            if (metadata.Information.Image.HasObjectiveSettings)
            {
                double bottomThickness = metadata.Information.Image.ObjectiveSettings.CorrectionControllerBottomThickness;
                if (!double.IsNaN(bottomThickness))
                {
                    return string.Format("{0:N1} µm", bottomThickness);
            }
            }
            return string.Empty;
        }

        /// <summary>
        /// Imaging depth with one decimal and 'µm'.
        /// </summary>
        private static string GetCorrectionControllerImagingDepth(ImageMetadataStore metadata)
        {
            if (metadata.Information.Image.HasObjectiveSettings)
            {
                double imagingDepth = metadata.Information.Image.ObjectiveSettings.CorrectionControllerImagingDepth;
                if (!double.IsNaN(imagingDepth))
                {
                    return string.Format("{0:N1} µm", imagingDepth);
            }
            }
            return string.Empty;
        }

        /// <summary>
        /// Optovar name, or the manufacturer model when the name is empty.
        /// </summary>
        private static string GetOptovar(ImageMetadataStore metadata)
        {
            var optovar = MetadataUtility.GetOptovar(metadata.Information);
            if (optovar != null)
            {
                if (string.IsNullOrEmpty(optovar.Name))
                {
                    return optovar.Manufacturer.Model;
                }
                return optovar.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Zoom magnification rounded to one decimal.
        /// </summary>
        private static string GetMicroscopeZoom(ImageMetadataStore metadata)
        {
            if (metadata.Information != null && metadata.Information.Image.HasMicroscopeSettings &&
                metadata.Information.Image.MicroscopeSettings.HasZoomSettings)
            {
                var zoom = metadata.Information.Image.MicroscopeSettings.ZoomSettings.Magnification;
                if (!double.IsNaN(zoom))
                {
                    zoom = Math.Round(zoom, 1);
                    return zoom.ToString(CultureInfo.CurrentCulture);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Eyepiece total magnification rounded to one decimal.
        /// </summary>
        private static string GetEyepieceTotalMagnification(ImageMetadataStore metadata)
        {
            if (metadata.Information != null && metadata.Information.Image.HasMicroscopeSettings &&
                metadata.Information.Image.MicroscopeSettings.HasEyepieceSettings)
            {
                var tm = metadata.Information.Image.MicroscopeSettings.EyepieceSettings.TotalMagnification;
                if (!double.IsNaN(tm))
                {
                    tm = Math.Round(tm, 1);
                    return tm.ToString(CultureInfo.CurrentCulture);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Collects the non-empty detector name of each channel. Identical names collapse to that
        /// one name; differing names are joined with '|' in channel order, for example 'A|B|A'. The
        /// last character is removed at the end, which takes off the trailing separator in both
        /// cases.
        /// </summary>
        private static string GetDetectors(ImageDocument? document)
        {
            if (document == null)
            {
                return string.Empty;
            }

            var detList = new List<string>();
            if (document.Metadata.Information.HasInstrument)
            {
                if (document.Metadata.Information.Image.HasDimensions &&
                    document.Metadata.Information.Image.Dimensions.HasChannels)
                {
                    var channelsMd = document.Metadata.Information.Image.Dimensions.Channels;

                    foreach (var item in channelsMd)
                    {
                        string detName = MetadataUtility.GetDetectorName(item, document.Metadata.Information);
                        if (!string.IsNullOrEmpty(detName))
                        {
                            detList.Add(detName);
                        }
                    }
                }
            }

            var retString = string.Empty;
            if (detList.Count > 0)
            {
                bool isEqual = true;
                // Compares every name with the first to choose between the collapsed and the
                // joined form.
                for (int index = 1; index <= detList.Count - 1; index++)
                {
                    if (!detList[0].Equals(detList[index]))
                    {
                        isEqual = false;
                        break;
                    }
                }

                bool willFill = false;
                if (!isEqual)
                {
                    // Built from the end so that empty entries are kept only when a non-empty
                    // entry follows them; trailing empties are dropped.
                    for (int index = detList.Count - 1; index >= 0; index--)
                    {
                        if (!string.IsNullOrEmpty(detList[index]))
                        {
                            retString = (detList[index]) + "|" + retString;
                            willFill = true;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(detList[index]) & willFill)
                            {
                                retString = detList[index] + "|" + retString;
                            }
                        }
                    }
                }
                else
                {
                    retString = detList[0] + "|"; // append '|' to indicate isEqual and therefore different ReflectorDyeSelection
                }
            }

            if (!string.IsNullOrEmpty(retString) & retString.Length > 0)
            {
                retString = retString.Substring(0, retString.Length - 1);
            }
            return retString;
        }

        /// <summary>
        /// Reflector of each track, or of each channel for data without tracks, combined like the
        /// detector names. Here entries can be empty: for 'A', '', 'B', '' the result is 'A||B'.
        /// </summary>
        private static string GetReflectors(ImageDocument? document)
        {
            if (document == null)
            {
                return string.Empty;
            }

            var reflList = new List<string>();
            DimensionsMetadata metadataDimensions = document.Metadata.Information.Image.Dimensions;
            if (metadataDimensions.HasTracks)
            {
                DimensionTrackMetadataCollection metadataTracks = metadataDimensions.Tracks;
                foreach (DimensionTrackMetadata metadataTrack in metadataTracks)
                {
                    reflList.Add(metadataTrack.GetReflector(metadataDimensions));
                }
            }
            // fallback for old files without track dimension
            else if (metadataDimensions.HasChannels)
            {
                DimensionChannelMetadataCollection metadataChannels = metadataDimensions.Channels;
                foreach (DimensionChannelMetadata metadataChannel in metadataChannels)
                {
                    reflList.Add(metadataChannel.Reflector);
                }
            }

            var retString = string.Empty;
            if (reflList.Count > 0)
            {
                bool isEqual = true;
                for (int index = 1; index <= reflList.Count - 1; index++)
                {
                    if (!reflList[0].Equals(reflList[index]))
                    {
                        isEqual = false;
                        break;
                    }
                }

                bool willFill = false;
                if (!isEqual)
                {
                    for (int index = reflList.Count - 1; index >= 0; index--)
                    {
                        if (!string.IsNullOrEmpty(reflList[index]))
                        {
                            retString = (reflList[index]) + "|" + retString;
                            willFill = true;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(reflList[index]) & willFill)
                            {
                                retString = reflList[index] + "|" + retString;
                            }
                        }
                    }
                }
                else
                {
                    retString = reflList[0] + "|"; // append '|' to indicate isEqual and therefore different ReflectorDyeSelection
                }
            }

            if (!string.IsNullOrEmpty(retString) & retString.Length > 0)
            {
                retString = retString.Substring(0, retString.Length - 1);
            }
            return retString;
        }

        /// <summary>
        /// Coverglass thickness with one decimal and 'µm'.
        /// </summary>
        private static string GetSpecimenBottomThickness(ImageMetadataStore metadata)
        {
            if (metadata.Information.Image.HasSpecimen)
            {
                var thickness = metadata.Information.Image.Specimen.CoverglassThickness;
                if (!double.IsNaN(thickness))
                {
                    return string.Format("{0:N1} µm", thickness);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Refractive index with three decimals.
        /// </summary>
        private static string GetSpecimenCoverglassRefractiveIndex(ImageMetadataStore metadata)
        {
            if (metadata.Information.Image.HasSpecimen)
            {
                var index = metadata.Information.Image.Specimen.CoverglassRefractiveIndex;
                if (!double.IsNaN(index))
                {
                    return string.Format("{0:N3}", index);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Dispatch for 'Laser.' ids; an unknown one returns null so the caller's generic lookups
        /// still run.
        /// </summary>
        private static object? ResolveLaserId(string id, ImageAccessor imageAccessor)
        {
            switch (id)
            {
                case "Laser.ScanningMode":
                    return GetLaserScanningMode(imageAccessor);
                case "Laser.ScannerZoom":
                    return GetLaserZoomInfo(imageAccessor);
                case "Laser.SampleRotation":
                    return GetLaserSampleRotation(imageAccessor);
                case "Laser.CropOffset":
                    return GetLaserCropOffset(imageAccessor);
                case "Laser.PixelTime":
                    return GetLaserPixelTime(imageAccessor);
                case "Laser.LineTime":
                    return GetLaserLineTime(imageAccessor);
                case "Laser.FrameTime":
                    return GetLaserFrameTime(imageAccessor);
                case "Laser.ScanDirection":
                    return GetLaserScanDirection(imageAccessor);
                case "Laser.Averaging":
                    return GetLaserAveraging(imageAccessor);
                case "Laser.Intensity":
                    return GetLaserIntensity(imageAccessor);
                case "Laser.Blanking":
                    return GetLaserBlanking(imageAccessor);
                case "Laser.Wavelength":
                    return GetLaserWavelength(imageAccessor);
                case "Laser.StokesVector":
                    return GetStokesVector(imageAccessor);
                case "Laser.LineStep":
                    return GetLineStep(imageAccessor);
                case "Laser.ScanSpeed":
                    return GetScanSpeed(imageAccessor);
                case "Laser.AveragingMethod":
                    return GetAveragingMethod(imageAccessor);
                case "Laser.AveragingMode":
                    return GetAveragingMode(imageAccessor);
                case "Laser.AttenuatorState":
                    return GetLaserAttenuatorState(imageAccessor);
            }

            return null;
        }

        /// <summary>
        /// Dispatch for ids starting with 'File'. Title, description, comment, keywords and last
        /// write time only rewrite the path for the later IGetData lookup; the others return values
        /// straight from the storage item, file info or document metadata. The accessor must not be
        /// null; unknown ids return null.
        /// </summary>
        private static object? ResolveFileId(string id, ref string? path, ImageAccessor? imageAccessor)
        {
            var image = imageAccessor.Container as ImageDocument;
            var metadata = imageAccessor.Metadata;

            switch (id)
            {
                case @"File.Title":
                case @"File.Description":
                case @"File.Comment":
                case @"File.Keywords":
                case @"File.LastWriteTime":
                    path = GetPathFromId(id);
                    break;

                case @"File.Rating":
                    // A missing document gives rating 0, a number rather than text.
                    return image?.Rating ?? 0;

                // Unlike DocumentName, this keeps the extension.
                case @"File.Name":
                    if (image?.StorageItem != null)
                    {
                        return image.StorageItem.Name;
                    }
                    return metadata.Information.Document.Name;

                case @"File.Type":
                    if (image?.StorageItem != null)
                    {
                        // Described by GetFileType from the storage item's extension.
                        return GetFileType(image.StorageItem.Extension);
                    }
                    return string.Empty;

                case @"File.FullName":
                case @"FileName":
                    if (image?.StorageItem != null)
                    {
                        return image.StorageItem.UriString;
                    }
                    return string.Empty;

                case @"File.Size":
                case @"FileSize":
                    if (image?.StorageItem != null)
                    {
                        // Byte count as text via ObjectToBytesString.
                        return ObjectToConverters.ObjectToBytesString(image.StorageItem.Length);
                    }
                    return string.Empty;

                case @"FileDate":
                case @"File.CreationTime":
                    if (image?.FileInfo != null)
                    {
                        // Creation time from the file info, converted to local time and formatted
                        // for the current culture.
                        DateTime lastWriteTime = image.FileInfo.CreationTime; // UTC
                        lastWriteTime = lastWriteTime.ToLocalTime();
                        return lastWriteTime.ToString(CultureInfo.CurrentCulture);
                    }
                    return string.Empty;

                case @"File.CreationDate":
                    // Read only when the document metadata holds a CreationDate value, then shown
                    // in local time.
                    if (imageAccessor.Metadata.Information.Document.HasValue("CreationDate"))
                    {
                        DateTime creationDate = imageAccessor.Metadata.Information.Document.CreationDate; // UTC
                        creationDate = creationDate.ToLocalTime();
                        return creationDate.ToString(CultureInfo.CurrentCulture);
                    }
                    return string.Empty;
            }

            return null;
        }

        /// <summary>
        /// Dispatch for 'Image.' ids. The listed channel and size ids only rewrite the path; the
        /// rest return document-level values from the container document or channel-level values
        /// from the accessor. Unknown ids return null.
        /// </summary>
        private static object? ResolveImageId(string id, ref string? path, ImageAccessor? imageAccessor)
        {
            var image = imageAccessor.Container as ImageDocument;
            var metadata = imageAccessor.Metadata;

            switch (id)
            {
                case "Image.Channels.Description":
                case "Image.Channel.ExposureTime":
                case "Image.Channels.Color":
                case "Image.Channels.Index":
                case "Image.Channels.DyeName":
                case "Image.Channels.Text":
                case "Image.Channels.ExposureTime":
                case "Image.ChannelCount":
                case "Image.TimeSeriesCount":
                case "Image.ZStackCount":
                case "Image.SizeX":
                case "Image.SizeY":
                case "Image.PixelType":
                    path = GetPathFromId(id);
                    break;

                case "Image.OriginalCompressionMethod":
                    return GetCompressionMethod(image, true);

                case "Image.CurrentCompressionMethod":
                    return GetCompressionMethod(image, false);

                case "Image.OriginalEncodingQuality":
                    return GetEncodingQuality(image);

                case "Image.OriginalCompressionParameters":
                    return GetCompressionParameters(image, true);

                case "Image.CurrentCompressionParameters":
                    return GetCompressionParameters(image, false);

                case "Image.ScalingInfo":
                    return GetScalingInfo(image);

                case "Image.ScalingName":
                    return GetScalingName(image);

                case "Image.ScalingX":
                    return GetScalingX(image);

                case "Image.ScalingY":
                    return GetScalingY(image);

                case "Image.ChannelInfo":
                    return GetChannelInfo(image);

                case "Image.TimeSeriesInfo":
                    return GetTimeSeriesInfo(image);

                case "Image.ImmersionEventCount":
                    return GetImmersionEventCount(image);

                case "Image.ZStackInfo":
                    return GetZStackInfo(image);

                case "Image.TilesInfo":
                    return GetTilesInfo(image);

                case "Image.TilesCount":
                    return GetTilesCount(image);

                case "Image.SizePixels":
                    return GetImageSizeInPixels(image);

                case "Image.SizeScaled":
                    return GetScaledImageSize(image);

                case "Image.BitDepth":
                    return GetImageBitDepth(image);

                case "Image.StagePositionInfo":
                    return GetImageCenterStagePositionInfo(imageAccessor);

                case "Image.StageXPosition":
                    // The success flag is not checked, so a missing stage position comes back as
                    // 0.
                    GetImageCenterStagePosition(imageAccessor, out Point posX);
                    return posX.X;

                case "Image.StageYPosition":
                    GetImageCenterStagePosition(imageAccessor, out Point posY);
                    return posY.Y;

                case "Image.RoiOffsetInfo":
                    return GetRoiOffsetInfo(imageAccessor);

                case "Image.RoiOffsetX":
                    // The success flag is not checked, so a missing ROI offset comes back as 0.
                    GetRoiOffset(imageAccessor, out Vector offsetX);
                    return offsetX.X;

                case "Image.RoiOffsetY":
                    GetRoiOffset(imageAccessor, out Vector offsetY);
                    return offsetY.Y;

                case "Image.RoiRotation":
                    GetRoiRotation(imageAccessor, out double roiRotation);
                    return roiRotation;

                case "Image.Channel.EffectiveNA":
                    return GetBestEffectiveNA(imageAccessor);

                case "Image.Channel.ExcitationWavelength":
                    return GetExcitationWavelength(imageAccessor);

                case "Image.Channel.EmissionWavelength":
                    return GetEmissionWavelength(imageAccessor);

                case "Image.Channel.IlluminationWavelength":
                    return GetIlluminationWavelength(imageAccessor);

                case "Image.Channel.IlluminationWavelengthSinglePeak":
                    return GetIlluminationWavelengthPeak(imageAccessor);

                case "Image.Channel.DetectionWavelength":
                    return GetDetectionWavelength(imageAccessor);

                case "Image.Channel.Reflector":
                    return GetReflector(imageAccessor);

                case "Image.Channel.BeamSplitters":
                    return GetFilterSetBeamSplitterWavelengths(imageAccessor);

                case "Image.Channel.FilterEmissionWavelength":
                    return GetFilterSetEmissionWavelengths(imageAccessor);

                case "Image.Channel.FilterExcitationWavelength":
                    return GetFilterSetExcitationWavelengths(imageAccessor);

                case "Image.Channel.ContrastMethod":
                    return GetContrastMethod(imageAccessor);

                case "Image.Channel.LightSource":
                    return GetLightSourcesNames(imageAccessor);

                case "Image.Channel.LightSourceIntensity":
                    return GetLightSourceIntensity(imageAccessor);

                case "Image.Channel.FlashDuration":
                    return GetFlashDuration(imageAccessor);

                case "Image.Channel.PinholeSize":
                    return GetPinholeSizeInfo(imageAccessor);

                case "Image.Channel.PinholeSizeAiry":
                    return GetPinholeSizeAiryInfo(imageAccessor);

                case "Image.Channel.MainBeamSplitterVis":
                     return GetMainBeamSplitterVisString(imageAccessor);

                case "Image.Channel.MainBeamSplitterInVis":
                    return GetMainBeamSplitterInVisString(imageAccessor);

                case "Image.Channel.SecondaryBeamSplitter":
                    return GetSecondaryBeamSplitterString(imageAccessor);

                case "Image.WorkingDistance":
                    return GetWorkingDistance(imageAccessor);

                case "Image.AcquisitionTime":
                    // Only when the metadata holds a date; shown in local time for the current
                    // culture.
                    if (imageAccessor.Metadata.Information.Image.HasAcquisitionDateAndTime)
                    {
                        DateTime acquisitionTime = imageAccessor.Metadata.Information.Image.AcquisitionDateAndTime; // UTC
                        acquisitionTime = acquisitionTime.ToLocalTime();
                        return acquisitionTime.ToString(CultureInfo.CurrentCulture);
                    }
                    return string.Empty;

                case "Image.AcquisitionDuration":
                    // The duration is read from the container document; a non-document container
                    // becomes null there and gives an empty string.
                    return GetAcquisitionDuration(imageAccessor.Container as ImageDocument);

                case "Image.Channel.DepthOfFocus":
                    return GetDepthOfFocus(imageAccessor);

                case "Image.Channel.SectionThickness":
                    return GetSectionThickness(imageAccessor);

                case "Image.Channel.SIM.GridDescription":
                    return GetSIMGridDescription(imageAccessor);

                case "Image.Channel.SIM.ReflectorName":
                    return GetSIMReflectorName(imageAccessor);

                case "Image.Channel.SIM.FilterSet.ExcitationWavelength":
                    return GetSIMFilterSetExcitationWavelengths(imageAccessor);

                case "Image.Channel.SIM.FilterSet.EmissionWavelength":
                    return GetSIMFilterSetEmissionWavelengths(imageAccessor);

                case "Image.Channel.SIM.FilterSet.BeamSplitters":
                    return GetSIMFilterSetBeamSplitterWavelengths(imageAccessor);

                case "Image.Objective.CorrectionCollar":
                    return GetCorrectionCollar(metadata);

                case "Image.Objective.CorrectionCollar2":
                    return GetCorrectionCollar2(metadata);

                case "Image.Objective.CorrectionControllerBottomThickness":
                    return GetCorrectionControllerBottomThickness(metadata);

                case "Image.Objective.CorrectionControllerImagingDepth":
                    return GetCorrectionControllerImagingDepth(metadata);

                case "Image.Channels.Detector":
                    return GetDetectors(image);

                case "Image.Channels.Reflector":
                    return GetReflectors(image);

                case "Image.Channel.AiryScanSettings.AiryScanInformation":
                    return GetAiryScanInformation(imageAccessor);
                case "Image.Channel.AiryScanSettings.LSMPlusInformation":
                    return GetCwfInformation(imageAccessor);

                case "Image.Channel.AiryScanSettings.AiryscanJointDeconvolutionInformation":
                    return GetAiryscanIterativeDeconvolutionInformation(imageAccessor);

                case "Image.Channel.LsmDcvSettings.LsmDcvProcessingInformation":
                    return GetLsmDcvProcessingInformation(imageAccessor);

                case "Image.Channel.BeamType":
                    return GetBeamTypeInformation(imageAccessor);

                case "Image.Channel.Name":
                    return GetChannelName(imageAccessor);

                case "Image.Channel.Description":
                    return GetChannelDescription(imageAccessor);

                case "Image.Channel.DyeName":
                    return GetChannelDyeName(imageAccessor);

                case "Image.Channel.Color":
                    return GetChannelColor(imageAccessor);
                case "Image.Sampling":
                    return GetImageSampling(imageAccessor);
                case "Image.FocusPosition":
                    return GetFocusPositionAsFormattedString(imageAccessor);
            }

            return null;
        }

        /// <summary>
        /// Uses the text after the last '.' as the field name, so the long
        /// 'Image.Channel.EmChannel.EmChannelEmInsituMicrotome.CutThickness' and the short
        /// 'EmInsituMicrotome.CutThickness' ids give the same result, such as '50 nm'. Unknown
        /// fields or missing microtome settings give an empty string, never null, so the caller's
        /// chain stops here.
        /// </summary>
        private static object ResolveEmInsituMicrotomeId(string id, ImageAccessor imageAccessor)
        {
            string result = string.Empty;
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            // The property pattern requires the EM channel setting and, inside it, the microtome
            // setting.
            if (channel is { HasEmChannelSetting: true, EmChannel.HasEmInsituMicrotomeSetting: true })
            {
                EmChannelEmInsituMicrotomeMetadata microtomeMd = channel.EmChannel.EmChannelEmInsituMicrotome;
                // Range from just after the last '.' to the end of the id.
                switch (id[(id.LastIndexOf(".", StringComparison.Ordinal) + 1)..])
                {
                    case "CutThickness":
                        if (microtomeMd.HasCutThickness)
                            result = string.Format(CultureInfo.CurrentCulture, "{0} {1}", microtomeMd.CutThickness.ToString("0"), "nm");
                        break;
                    case "CuttingSpeed":
                        if (microtomeMd.HasCuttingSpeed)
                            result = string.Format(CultureInfo.CurrentCulture, "{0} {1}", microtomeMd.CuttingSpeed.ToString("N3"), "mm/s");
                        break;
                    case "KnifeOscillation":
                        if (microtomeMd.HasKnifeOscillation)
                            result = microtomeMd.KnifeOscillation.ToString(CultureInfo.CurrentCulture);
                        break;
                    case "FocalCcInUse":
                        if (microtomeMd.HasFocalCcInUse)
                            result = microtomeMd.FocalCcInUse.ToString(CultureInfo.CurrentCulture);
                        break;
                    case "FocalCcPressure":
                        if (microtomeMd.HasFocalCcPressure)
                            result = string.Format(CultureInfo.CurrentCulture, "{0} {1}", microtomeMd.FocalCcPressure.ToString("N3"), "%");
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Text form of the 'AuditTrail' custom attribute; empty when the attribute is missing or
        /// null.
        /// </summary>
        private static string? GetProcessingAuditTrail(ImageDocument? document)
        {
            if (document != null && document.Metadata.HasCustomAttributes && document.Metadata.CustomAttributes.Contains("AuditTrail"))
            {
                object? auditTrail = document.Metadata.CustomAttributes["AuditTrail"];
                if (auditTrail != null)
                {
                    return auditTrail.ToString();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Localizes the DeconvolutionType element by key 'DataSourceAccessor_' plus its value;
        /// blank or missing values give an empty string.
        /// </summary>
        private static string GetAiryScanProcessingDeconvolutionType(IXStorage airyScanChannelMetadata) //Lsm6AiryScanChannelMetadata
        {
            if (airyScanChannelMetadata != null)
            {
                string v = airyScanChannelMetadata.GetElementValue("DeconvolutionType", string.Empty);
                if (string.IsNullOrWhiteSpace(v))
                {
                    return string.Empty;
                }
                return Localization.StringPool.GetString("DataSourceAccessor_" + v, v, Imaging.Resources.ResourceStrings.ResourceManager);
            }
            return string.Empty;
        }

        /// <summary>
        /// 'Manual', which is also the default for a missing element, gives the manual label; any
        /// other estimation type gives the automatic label.
        /// </summary>
        private static string GetAiryScanProcessingWiener(IXStorage airyScanChannelMetadata) //Lsm6AiryScanChannelMetadata
        {
            if (airyScanChannelMetadata != null)
            {
                string s = airyScanChannelMetadata.GetElementValue("ParameterEstimationType", "Manual");
                if (!string.Equals(s, "Manual"))
                {
                    return Imaging.Resources.ResourceStrings.DataSourceAccessor_AutoWiener;
                }
                return Imaging.Resources.ResourceStrings.DataSourceAccessor_ManualWiener;
            }
            return string.Empty;
        }

        /// <summary>
        /// SuperResolutionParameter with one decimal; empty when missing.
        /// </summary>
        private static string GetAiryScanProcessingLogWiener(IXStorage airyScanChannelMetadata) //Lsm6AiryScanChannelMetadata
        {
            if (airyScanChannelMetadata != null)
            {
                double d = airyScanChannelMetadata.GetElementValue("SuperResolutionParameter", double.NaN);
                if (!double.IsNaN(d))
                {
                    return d.ToString("N1", CultureInfo.CurrentCulture);
                }
                return string.Empty;
            }
            return string.Empty;
        }

        /// <summary>
        /// Localized Airyscan mode of the current channel. For the three processing modes the
        /// sampling mode is appended and, when the processing metadata has an 'Airyscan/Channels'
        /// entry with the channel's id, ': &lt;strength&gt; (&lt;type&gt;, &lt;wiener&gt;)'
        /// follows; 'VirtualPinhole' appends the virtual pinhole size instead. Empty without
        /// channel or Airyscan settings.
        /// </summary>
        private static string GetAiryScanInformation(ImageAccessor imageAccessor)
        {
            // Modes that get processing details; other modes keep the plain localized name.
            string[] airyScanModes =
            {
                DimensionChannelMetadata.ChannelTypes.AiryScanOld, DimensionChannelMetadata.ChannelTypes.AiryScanRingSheppardSum, DimensionChannelMetadata.ChannelTypes.FastAiryScanSheppardSum
            };

            string airyScanInformation = string.Empty;

            string channelId = GetChannelId(imageAccessor);

            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);
            if (channel != null)
            {
                if (channel.HasAiryScanSettings)
                {
                    string airyScanMode = channel.AiryScanSettings.AiryScanMode;
                    airyScanInformation = Localization.StringPool.GetString("DataSourceAccessor_" + airyScanMode, channel.AiryScanSettings.AiryScanMode, Imaging.Resources.ResourceStrings.ResourceManager);
                    if (airyScanModes.Contains(airyScanMode))
                    {
                        // Add sampling mode option
                        airyScanInformation = TryAddAiryScanMultiplexSamplingMode(airyScanInformation, channel);

                        var processingMeta = imageAccessor.Metadata.Information.Processing;
                        if (processingMeta != null)
                        {
                            var airyscanMeta = processingMeta.Storage.GetElement("Airyscan");
                            if (airyscanMeta != null)
                            {
                                var airyscanChannels = airyscanMeta.GetElement("Channels");
                                if (airyscanChannels != null)
                                {

                                    // Per-channel processing data is matched by the display
                                    // channel's id, not by index.
                                    var airyscanChannel = airyscanChannels.FindElementById(channelId);
                                    if (airyscanChannel != null)
                                    {
                                        airyScanInformation = airyScanInformation + ": " + GetAiryScanProcessingLogWiener(airyscanChannel) +
                                                              " (" + GetAiryScanProcessingDeconvolutionType(airyscanChannel) + ", " +
                                                              GetAiryScanProcessingWiener(airyscanChannel) + ")";
                                    }
                                }
                            }
                        }
                    }
                    else if (string.Equals(airyScanMode, "VirtualPinhole"))
                    {
                        airyScanInformation = airyScanInformation + ": " + GetAiryVirtualPinHoleSize(imageAccessor);
                    }
                }
            }

            return airyScanInformation;
        }

        /// <summary>
        /// Same ': &lt;strength&gt; (&lt;type&gt;, &lt;wiener&gt;)' text as the Airyscan case,
        /// prefixed with the localized confocal Wiener filter label and read from
        /// 'LSMPlus/Channels' for the current channel id; empty when either lookup fails.
        /// </summary>
        private static string GetCwfInformation(ImageAccessor imageAccessor)
        {
            string cwfInformation = string.Empty;
            string channelId = GetChannelId(imageAccessor);

            var lsmPlusChannels = imageAccessor.Metadata.Information.Processing.Storage.FindPath("LSMPlus/Channels");
            if (lsmPlusChannels != null)
            {
                var lsmPlusChannel = lsmPlusChannels.FindElementById(channelId);
                if (lsmPlusChannel != null)
                {
                    cwfInformation = $"{Imaging.Resources.ResourceStrings.DataSourceAccessor_ConfocalWienerFilter}: {GetAiryScanProcessingLogWiener(lsmPlusChannel)} ({GetAiryScanProcessingDeconvolutionType(lsmPlusChannel)}, {GetAiryScanProcessingWiener(lsmPlusChannel)})";
                }
            }

            return cwfInformation;
        }
        /// <summary>
        /// Iteration count of the joint deconvolution for the current channel, followed on new
        /// lines by the quality threshold with three decimals and the pixel upsampling when they
        /// are set. Empty when there is no such metadata or no entry for the channel id.
        /// </summary>
        private static string GetAiryscanIterativeDeconvolutionInformation(ImageAccessor imageAccessor)
        {
            string information = string.Empty;
            string channelId = GetChannelId(imageAccessor);

            var processingMeta = imageAccessor.Metadata.Information.Processing;
            if (processingMeta.HasAiryscanJointDeconvolutionMetadata)
            {
                var meta = imageAccessor.Metadata.Information.Processing.AiryscanJointDeconvolutionMetadata;
                var cdMeta = meta.Channels.FindById(channelId);
                if (cdMeta != null)
                {
                    information = $"{Imaging.Resources.ResourceStrings.DataSourceAccessor_NumberOfjDcvIterations}: {cdMeta.NumberOfIterations}";
                    if (cdMeta.QualityThreshold != null)
                    {
                        information += "\n" + Imaging.Resources.ResourceStrings.DataSourceAccessor_QualityThresholdjDcv + ": " +
                                       cdMeta.QualityThreshold.Value.ToString("N3", CultureInfo.CurrentCulture);
                    }
                    if (cdMeta.PixelUpsampling != null)
                    {
                        information +=
                            $"\n{Imaging.Resources.ResourceStrings.DataSourceAccessor_PixelUpsamplingjDcv}: {cdMeta.PixelUpsampling.Value}";
                    }
                }
            }
            return information;
        }

        /// <summary>
        /// Same layout and labels as the joint deconvolution text, read from the LSM deconvolution
        /// processing metadata; the pattern check guards each level of the nullable metadata before
        /// use.
        /// </summary>
        private static string GetLsmDcvProcessingInformation(ImageAccessor imageAccessor)
        {
            string information = string.Empty;
            var informationMetadata = Utilities.NullableMetadata.TryGetInformation(imageAccessor.Metadata);
            if (informationMetadata is not { HasProcessing: true, Processing.HasLsmDcvProcessingMetadata: true })
            {
                return information;
            }

            var processingMeta = informationMetadata.Processing;

            var lsmDcvProcessingMeta = processingMeta.LsmDcvProcessingMetadata;
            string channelId = GetChannelId(imageAccessor);
            var cdMeta = lsmDcvProcessingMeta.Channels.FindById(channelId);
            if (cdMeta == null)
            {
                return information;
            }

            information = $"{Imaging.Resources.ResourceStrings.DataSourceAccessor_NumberOfjDcvIterations}: {cdMeta.NumberOfIterations}";
            if (cdMeta.QualityThreshold != null)
            {
                information += "\n" + Imaging.Resources.ResourceStrings.DataSourceAccessor_QualityThresholdjDcv + ": " + cdMeta.QualityThreshold.Value.ToString("N3", CultureInfo.CurrentCulture);
            }
            if (cdMeta.PixelUpsampling != null)
            {
                information += $"\n{Imaging.Resources.ResourceStrings.DataSourceAccessor_PixelUpsamplingjDcv}: {cdMeta.PixelUpsampling.Value}";
            }

            return information;
        }

        /// <summary>
        /// Beam type text is split on spaces; the second part gets each 'x' padded with spaces, and
        /// parts from the third on are modifiers, with 'Attenuated' and 'Corrected' localized and
        /// others kept. 'A 1x25 Attenuated' gives '1 x 25' plus the localized word. The first part
        /// is dropped, and at least two parts are expected.
        /// </summary>
        private static string GetBeamTypeInformation(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);

            if (channel != null && channel.HasSpimIlluminationSettings && channel.SpimIlluminationSettings.HasBeamType)
            {
                string[] beamTypeParts = channel.SpimIlluminationSettings.BeamType.Split(' ');

                // modify first part from, e.g., 1x25 to 1 x 25
                string beamType = beamTypeParts[1].Replace("x", " x ");

                // skip first element, process only modifiers
                IEnumerable<string> modifiers = beamTypeParts.Skip(2).Select(modifier =>
                {
                    switch (modifier)
                    {
                        case "Attenuated":
                            return Imaging.Resources.ResourceStrings.MuSpim_BeamModifier_Attenuated;
                        case "Corrected":
                            return Imaging.Resources.ResourceStrings.MuSpim_BeamModifier_Corrected;
                        default:
                            return modifier;
                    }
                });

                return (beamType + " " + string.Join(" ", modifiers)).Trim();
            }
            return string.Empty;
        }

        /// <summary>
        /// Appends the fast Airyscan sampling mode after a space when such settings exist;
        /// otherwise the text is unchanged.
        /// </summary>
        private static string TryAddAiryScanMultiplexSamplingMode(string airyScanInformation, DimensionChannelMetadata dimensionChannel)
        {
            var retValue = airyScanInformation;
            if (dimensionChannel.AiryScanSettings.HasFastAiryScanSettings)
            {
                var fasMetadata = dimensionChannel.AiryScanSettings.FastAiryScanSettings;
                retValue += $" {fasMetadata.SamplingMode}";
            }

            return retValue;
        }

        /// <summary>
        /// Virtual pinhole size as current-culture text; empty when NaN.
        /// </summary>
        private static string GetAiryVirtualPinHoleSize(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);

            if (channel != null)
            {
                var pinHoleSize = channel.AiryScanSettings.VirtualPinHoleSize;
                if (!double.IsNaN(pinHoleSize))
                {
                    return pinHoleSize.ToString(CultureInfo.CurrentCulture);
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// One line per light source whose first Stokes component is set, as 'wavelength: s0; s1;
        /// s2; s3;' with two decimals each, lines joined by '\n'. The other three components are
        /// only checked by Debug.Assert, which is compiled out of release builds.
        /// </summary>
        private static string GetStokesVector(ImageAccessor imageAccessor)
        {
            DimensionChannelMetadata channel = GetDimensionChannelForImageAccessor(imageAccessor);

            if (channel != null && channel.HasLightSourcesSettings)
            {
                string stokesInfo = string.Empty;

                for (int i = 0; i < channel.LightSourcesSettings.Count; i++)
                {
                    LightSourceSettingsMetadata lightSource = channel.LightSourcesSettings[i];
                    if (lightSource != null && !double.IsNaN(lightSource.StokesVector0))
                    {
                        Debug.Assert(!double.IsNaN(lightSource.StokesVector1), ""
                            + "Expected StokesVector1 for StokesVector0 for " + imageAccessor.ContainerDocument.Name + ":" + imageAccessor.GetIndexInfo());
                        Debug.Assert(!double.IsNaN(lightSource.StokesVector2), ""
                            + "Expected StokesVector2 for StokesVector0 for " + imageAccessor.ContainerDocument.Name + ":" + imageAccessor.GetIndexInfo());
                        Debug.Assert(!double.IsNaN(lightSource.StokesVector3), ""
                            + "Expected StokesVector3 for StokesVector0 for " + imageAccessor.ContainerDocument.Name + ":" + imageAccessor.GetIndexInfo());
                        if (!string.IsNullOrEmpty(stokesInfo))
                        {
                            stokesInfo += "\n";
                        }
                        stokesInfo += lightSource.WavelengthString +
                            ": " + lightSource.StokesVector0.ToString("N2", CultureInfo.CurrentCulture) +
                            "; " + lightSource.StokesVector1.ToString("N2", CultureInfo.CurrentCulture) +
                            "; " + lightSource.StokesVector2.ToString("N2", CultureInfo.CurrentCulture) +
                            "; " + lightSource.StokesVector3.ToString("N2", CultureInfo.CurrentCulture) + ";";
                    }
                }

                return stokesInfo;
            }

            return string.Empty;
        }

        /// <summary>
        /// Attached analysis values by id. Doubles get up to two decimals, for example 3.14159
        /// becomes "3.14". Missing ids or a null image give an empty string.
        /// </summary>
        private static string? ResolveInclusionData(string metaDataId, ImageDocument image)
        {
            // The lookup key is the full id; non-double values are returned through ToString, and
            // doubles use the current culture's decimal separator.
            if (image != null && image.AttachedMetadata.TryGetValue(metaDataId, out object data))
            {
                if (data is double)
                {
                    return ((double)data).ToString("0.##");
                }
                return data.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Sampling factor from the LSM processing metadata with two decimals in the current
        /// culture; empty when no factor is stored.
        /// </summary>
        private static string GetImageSampling(ImageAccessor imageAccessor)
        {
            var processing = imageAccessor.Metadata.Information.Processing.Lsm;

            if (!processing.HasSamplingFactor)
            {
                return string.Empty;
            }

            return imageAccessor.Metadata.Information.Processing.Lsm.SamplingFactor.GetValueOrDefault()
                .ToString("N2");
        }
        #endregion
    }
}
