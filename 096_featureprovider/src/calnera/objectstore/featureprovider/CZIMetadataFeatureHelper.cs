/*
 * Reads typed values out of image metadata by path, and builds the metadata path strings for one
 * scene. DataAccessor.Get asks ImageMetadataAccessor.GetData for the raw value at a path. If the
 * result is an object array with a non-null second element, that element is the value; otherwise
 * the result itself is. A value of the wrong type becomes the type's default, or an empty string
 * for string. On a PathFormatter, every path property stays null until SetSceneIndex has been
 * called.
 */
using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Interfaces;

namespace calnera.objectstore.featureprovider
{
    public static class DataAccessor
    {
        public static T Get<T>(this IGetData getData, string path)
        {
            var result = ImageMetadataAccessor.GetData(getData, path);

            // A result like { x, 5 } yields 5 when T is int. A null or missing second element
            // falls through to the whole-result check below.
            if (result is object[] tuple && tuple.Length > 1 && tuple[1] != null)
            {
                if (tuple[1] is not T value)
                    return GetDefaultValue<T>();

                return value;
            }
            else
            {
                if (result is T value)
                    return value;
                else
                    return GetDefaultValue<T>();
            }
        }

        /// <summary>
        /// For T = string this gives "" instead of null, so string callers never see null from Get.
        /// </summary>
        private static T GetDefaultValue<T>()
        {
            if (typeof(T) == typeof(string))
                return (T)(object)string.Empty;
            return default(T);
        }

    }
    public class PathFormatter
    {
        public string Scene { get; set; }
        public string SceneShape { get; set; }
        public string ImageSceneContainerName { get; set; }
        public string ImageSceneColumn { get; set; }
        public string ImageSceneRow { get; set; }
        public string ImageSceneName { get; set; }
        public string ImageSceneCategoryName { get; set; }

        /// <summary>
        /// For scene 2, ImageSceneName becomes
        /// "Metadata/Information/Image/Dimensions/S/Scenes[2]/Name".
        /// </summary>
        public void SetSceneIndex(int scene)
        {
            Scene = $"Metadata/Information/Image/Dimensions/S/Scenes[{scene}]/";
            SetScenePaths();
        }

        private void SetScenePaths()
        {
            ImageSceneName = Scene + "Name";
            ImageSceneCategoryName = Scene + "Category/Name";
            // SceneShape is assigned before SetSceneShapePaths runs, because the shape paths are
            // built from it.
            SceneShape = Scene + "Shape/";
            SetSceneShapePaths();
        }

        private void SetSceneShapePaths()
        {
            ImageSceneContainerName = SceneShape + "Name";
            ImageSceneColumn = SceneShape + "ColumnIndex";
            ImageSceneRow = SceneShape + "RowIndex";
        }
    }

}
