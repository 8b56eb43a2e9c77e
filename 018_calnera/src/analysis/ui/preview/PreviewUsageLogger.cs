/*
 * Sends preview-related usage events to the product-usage log. Each event carries the operation
 * descriptor id, a fixed event name, the source "analysis_ui", the local current time and a small
 * payload object. Most payloads are anonymous objects. Resizing uses a typed struct so the
 * per-axis modes serialise as names. ComputedEventData is the payload PreviewJob attaches to its
 * computed event.
 */
namespace calnera.analysis.ui.preview
{
    internal static class PreviewUsageLogger
    {
        public static void LogPreviewActivated(string operationDescriptorId, string viewerType)
        {
            LogEvent(operationDescriptorId, "Preview_Activated", new
            {
                ViewerType = viewerType
            });
        }

        public static void LogPreviewLayerChanged(string operationDescriptorId, string layerId)
        {
            LogEvent(operationDescriptorId, "Preview_LayerChanged", new
            {
                LayerId = layerId
            });
        }

        public static void LogZProjectionChanged(string operationDescriptorId, double zProjection)
        {
            LogEvent(operationDescriptorId, "Preview_ZProjectionChanged", new
            {
                ZProjection = zProjection
            });
        }

        public static void LogPreviewAccuracyChanged(string operationDescriptorId, string viewerType, double accuracy)
        {
            LogEvent(operationDescriptorId, "Preview_AccuracyChanged", new
            {
                ViewerType = viewerType,
                Accuracy = accuracy
            });
        }

        /// <summary>
        /// Nothing is logged when either bounds is null; each axis is compared on its own, and the
        /// ratio is new volume over default volume, so default 100 x 100 x 10 and new 200 x 100 x
        /// 10 give X Enlarge, Y None, Z None and ratio 2.
        /// </summary>
        public static void LogPreviewBoxChanged(string operationDescriptorId, calnera.objectstore.geometry.GeometryBounds defaultSize, calnera.objectstore.geometry.GeometryBounds newSize)
        {
            if (defaultSize == null || newSize == null)
            {
                return;
            }
            // Volumes are computed in double so large sizes do not overflow int multiplication.
            var baseRatio = (double)defaultSize.SizeX * defaultSize.SizeY * defaultSize.SizeZ;
            var newRatio = (double)newSize.SizeX * newSize.SizeY * newSize.SizeZ;
            LogEvent(operationDescriptorId, "Preview_Resized", new ResizedEventData()
            {
                X = GetResizeMode(defaultSize.SizeX, newSize.SizeX),
                Y = GetResizeMode(defaultSize.SizeY, newSize.SizeY),
                Z = GetResizeMode(defaultSize.SizeZ, newSize.SizeZ),
                ResizeRatio = newRatio / baseRatio
            });
        }

        private static void LogEvent(string operationDescriptorId, string eventName, object? eventData = null)
        {
            // DateTime.Now stamps the event with local time.
            Vision.ProductUsage.ProductUsage.LogEvent(DateTime.Now, null, operationDescriptorId, eventName, "analysis_ui", eventData);
        }

        private static ResizeMode GetResizeMode(int baseValue, int newValue)
        {
            if (newValue < baseValue) return ResizeMode.Shrink;
            else if (newValue > baseValue) return ResizeMode.Enlarge;
            else return ResizeMode.None;
        }

        public struct ComputedEventData
        {
            public string ViewerType { get; set; }
            public bool IsCalculating3D { get; set; }
            public double Accuracy { get; set; }
            public int[] ImageSize { readonly get; set; }
            /// <summary>
            /// Product of at most the first three sizes, starting from 1 in long; [512, 512, 30, 2]
            /// gives 7,864,320 and an empty array gives 1.
            /// </summary>
            public readonly long ImageVolume
            {
                get
                {
                    return ImageSize.Take(3).Aggregate(1L, (a, b) => a * b);
                }
            }
            public int[] PreviewSize { get; set; }
            public readonly long PreviewVolume
            {
                get
                {
                    return PreviewSize.Take(3).Aggregate(1L, (a, b) => a * b);
                }
            }
        }

        struct ResizedEventData
        {
            /// <summary>
            /// StringEnumConverter writes the mode as its name, such as "Shrink", instead of its
            /// number.
            /// </summary>
            [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public ResizeMode X { get; set; }
            [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public ResizeMode Y { get; set; }
            [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
            public ResizeMode Z { get; set; }
            public double ResizeRatio { get; set; }

        }

        enum ResizeMode
        {
            None,
            Shrink,
            Enlarge,
        }

    }
}
