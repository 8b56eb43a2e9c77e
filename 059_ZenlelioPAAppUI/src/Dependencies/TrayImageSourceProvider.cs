/*
 * Supplies the tray icon image for each TrayIconState. Each instance loads four icons into its own
 * map in the constructor. Provide looks states up in that map and falls back to the Default icon
 * for a state without an entry. The class carries a RegisterAs attribute naming Singleton and
 * ITrayImageSourceProvider.
 */
using System;
using NLog;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Zenlelio.PA.App.UI.ViewModels.Features.Notification;
using Zenlelio.PA.App.UI.ViewModels.Shared.Injection;

namespace Zenlelio.PA.App.UI.Dependencies
{
    [RegisterAs(InjectionType.Singleton, typeof(ITrayImageSourceProvider))]
    public class TrayImageSourceProvider : ITrayImageSourceProvider
    {
        private static readonly global::NLog.ILogger Log = LogManager.GetLogger("TrayImageSourceProvider");

        /// <summary>
        /// A state whose icon failed to load is present with a null value, so Provide returns null
        /// for that state rather than the fallback.
        /// </summary>
        private readonly Dictionary<TrayIconState, ImageSource> _imageByState;

        public TrayImageSourceProvider()
        {
            _imageByState = new Dictionary<TrayIconState, ImageSource>();
            _imageByState.Add(TrayIconState.Default, LoadImageSource(@"Resources/Images/GreenCircle.ico"));
            _imageByState.Add(TrayIconState.Information, LoadImageSource(@"Resources/Images/BlueCircle.ico"));
            _imageByState.Add(TrayIconState.Warning, LoadImageSource(@"Resources/Images/YellowCircle.ico"));
            _imageByState.Add(TrayIconState.Offline, LoadImageSource(@"Resources/Images/GreyCircle.ico"));
        }
        
        /// <summary>
        /// Loads the same way as the inline icon converter, but from the icon files without the
        /// _nologo suffix. Errors are logged and yield null.
        /// </summary>
        private static BitmapImage LoadImageSource(string componentPath)
        {
            try
            {
                Log.Debug("Loading image source for {Path}", componentPath);
                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.UriSource = new Uri($"pack://application:,,,/FenveNix;component/{componentPath}", UriKind.Absolute);
                bitmapImage.EndInit();
                return bitmapImage;
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return null;
        }
        
        public ImageSource Provide(TrayIconState state)
        {
            Log.Trace("Returning image source for state {State}", state);

            if (_imageByState.TryGetValue(state, out ImageSource image))
            {
                return image;
            }

            Log.Error("Unsupported state {State}", state);
            // If the Default icon itself failed to load, this fallback is null as well.
            return _imageByState[TrayIconState.Default];
        }
    }
}
