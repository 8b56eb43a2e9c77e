/*
 * Converts a TrayIconState from a binding into a small icon image. The static constructor loads
 * one image per known state into a shared map once, before the converter is first used. Convert
 * only looks images up in that map, and any other input yields null with a log entry. Conversion
 * is one-way.
 */
using System;
using System.Collections.Generic;
using NLog;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;

namespace Zenlelio.PA.App.UI.Converters
{
    public class ConnectionToInlineIconSourceConverter : IValueConverter
    {
        /// <summary>
        /// Shared by all converter instances. A state whose image failed to load is present in the
        /// map with a null value rather than being absent.
        /// </summary>
        private static readonly Dictionary<TrayIconState, ImageSource> _imageByState;
        private static readonly ILogger Log = LogManager.GetLogger(nameof(ConnectionToInlineIconSourceConverter));

        static ConnectionToInlineIconSourceConverter()
        {
            _imageByState = new Dictionary<TrayIconState, ImageSource>();
            _imageByState.Add(TrayIconState.Default,
                LoadImageSource(@"Resources/Images/GreenCircle_nologo.ico"));
            _imageByState.Add(TrayIconState.Information,
                LoadImageSource(@"Resources/Images/BlueCircle_nologo.ico"));
            _imageByState.Add(TrayIconState.Warning,
                LoadImageSource(@"Resources/Images/YellowCircle_nologo.ico"));
            _imageByState.Add(TrayIconState.Offline,
                LoadImageSource(@"Resources/Images/GreyCircle_nologo.ico"));
        }

        /// <summary>
        /// Builds a BitmapImage from a pack URI that points at a component resource. Any exception
        /// during setup is logged and null is returned, so the failure does not propagate out of
        /// the static constructor.
        /// </summary>
        private static System.Windows.Media.Imaging.BitmapImage LoadImageSource(string componentPath)
        {
            try
            {
                Log.Debug("Loading image source for {Path}", componentPath);
                System.Windows.Media.Imaging.BitmapImage bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri(
                    $"pack://application:,,,/FenveNix;component/{componentPath}",
                    UriKind.Absolute);
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return null;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TrayIconState state)
            {
                if (_imageByState.TryGetValue(state, out ImageSource icon))
                {
                    return icon;
                }

                // A TrayIconState missing from the map logs this error, then falls through to the
                // warning below as well and returns null.
                Log.Error("Icon for {Type} not found.", state);
            }

            Log.Warn("Icon conversion from {X} not supported.", value?.GetType());
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Not supported.
            return null;
        }
    }
}
