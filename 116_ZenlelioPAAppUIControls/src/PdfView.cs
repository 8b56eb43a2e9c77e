/*
 * Shows a PDF as a vertical stack of page images, with a page indicator, a bottom-reached flag and
 * hover-opened side panels. Setting SourcePath starts UpdateImage, which converts the file to PNG
 * pages on a worker thread and fills the template's StackPanel with one Image per page, keeping
 * the conversion in _latestConversion. ScrollViewerOnScrollChanged reads that conversion to map
 * the viewport centre to a page number, and OutMostOnMouseMove toggles the panel flags from the
 * pointer position. UpdateImage and both handlers use the template parts stored by
 * OnApplyTemplate.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Zenlelio.PA.App.UI.Controls.Components.Pdf;

namespace Zenlelio.PA.App.UI.Controls
{
    [TemplatePart(Name = Parts.OutMost, Type = typeof(Border))]
    [TemplatePart(Name = Parts.StackPanel, Type = typeof(StackPanel))]
    [TemplatePart(Name = Parts.ScrollViewer, Type = typeof(ScrollViewer))]
    public class PdfView : Control
    {
        /// <summary>
        /// Result of the most recent load that was not superseded; its ScaledPageHeights drive the
        /// page indicator, and it is null before the first load and after a failed one.
        /// </summary>
        private PdfConversion _latestConversion;

        #region Control references

        private FrameworkElement _outMost;
        private StackPanel _stackPanel;
        private ScrollViewer? _scrollViewer;

        #endregion

        #region Dependency properties

        public static readonly DependencyProperty SourcePathProperty =
            DependencyProperty.Register("SourcePath", typeof(string), typeof(PdfView), new PropertyMetadata(null, OnSourcePathChanged));

        /// <summary>
        /// Every change, including to null, resets IsBottomReached via UpdateImage; a null path
        /// does not clear the pages already shown.
        /// </summary>
        private static void OnSourcePathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PdfView pdfView)
            {
                pdfView.UpdateImage();
            }
        }

        public string SourcePath
        {
            get => (string)GetValue(SourcePathProperty);
            set => SetValue(SourcePathProperty, value);
        }

        public static readonly DependencyProperty IsBottomReachedProperty =
            DependencyProperty.Register("IsBottomReached", typeof(bool), typeof(PdfView), new PropertyMetadata(false, IsBottomReachedChanged));

        /// <summary>
        /// Asks WPF to re-evaluate CanExecute on commands, so any command whose availability
        /// depends on this flag updates its enabled state.
        /// </summary>
        private static void IsBottomReachedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        public bool IsBottomReached
        {
            get => (bool)GetValue(IsBottomReachedProperty);
            set => SetValue(IsBottomReachedProperty, value);
        }

        public static readonly DependencyProperty IsGeneratingPdfProperty =
            DependencyProperty.Register("IsGeneratingPdf", typeof(bool), typeof(PdfView), new PropertyMetadata(false));

        public bool IsGeneratingPdf
        {
            get => (bool)GetValue(IsGeneratingPdfProperty);
            set => SetValue(IsGeneratingPdfProperty, value);
        }

        public static readonly DependencyProperty IsTopPanelOpenProperty =
            DependencyProperty.Register("IsTopPanelOpen", typeof(bool), typeof(PdfView), new PropertyMetadata(false));

        public bool IsTopPanelOpen
        {
            get => (bool)GetValue(IsTopPanelOpenProperty);
            set => SetValue(IsTopPanelOpenProperty, value);
        }

        public static readonly DependencyProperty IsRightPanelOpenProperty =
            DependencyProperty.Register("IsRightPanelOpen", typeof(bool), typeof(PdfView), new PropertyMetadata(false));

        public bool IsRightPanelOpen
        {
            get => (bool)GetValue(IsRightPanelOpenProperty);
            set => SetValue(IsRightPanelOpenProperty, value);
        }

        public static readonly DependencyProperty PdfTitleProperty =
            DependencyProperty.Register("PdfTitle", typeof(string), typeof(PdfView), new PropertyMetadata(null));

        public string PdfTitle
        {
            get => (string)GetValue(PdfTitleProperty);
            set => SetValue(PdfTitleProperty, value);
        }

        public static readonly DependencyProperty PageIndicatorTextProperty =
            DependencyProperty.Register("PageIndicatorText", typeof(string), typeof(PdfView), new PropertyMetadata(null));

        public string PageIndicatorText
        {
            get => (string)GetValue(PageIndicatorTextProperty);
            set => SetValue(PageIndicatorTextProperty, value);
        }

        public static readonly DependencyProperty TopRightTemplateProperty =
            DependencyProperty.Register("TopRightTemplate", typeof(DataTemplate), typeof(PdfView), new PropertyMetadata(null));

        public DataTemplate TopRightTemplate
        {
            get => (DataTemplate)GetValue(TopRightTemplateProperty);
            set => SetValue(TopRightTemplateProperty, value);
        }

        public static readonly DependencyProperty LoadingTemplateProperty =
            DependencyProperty.Register("LoadingTemplate", typeof(DataTemplate), typeof(PdfView), new PropertyMetadata(null));

        public DataTemplate LoadingTemplate
        {
            get => (DataTemplate)GetValue(LoadingTemplateProperty);
            set => SetValue(LoadingTemplateProperty, value);
        }

        public static readonly DependencyProperty TitleStyleProperty =
            DependencyProperty.Register("TitleStyle", typeof(Style), typeof(PdfView), new PropertyMetadata(null));

        public Style TitleStyle
        {
            get => (Style)GetValue(TitleStyleProperty);
            set => SetValue(TitleStyleProperty, value);
        }

        public static readonly DependencyProperty PageIndicatorStyleProperty =
            DependencyProperty.Register("PageIndicatorStyle", typeof(Style), typeof(PdfView), new PropertyMetadata(null));

        public Style PageIndicatorStyle
        {
            get => (Style)GetValue(PageIndicatorStyleProperty);
            set => SetValue(PageIndicatorStyleProperty, value);
        }

        #endregion

        #region Constructors

        static PdfView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PdfView), new FrameworkPropertyMetadata(typeof(PdfView)));
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Resolves all three named parts, throwing if any is missing or of the wrong type, and
        /// only then stores them and attaches the mouse and scroll handlers.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Bind controls via x:Name
            if (!(Template.FindName(Parts.StackPanel, this) is StackPanel stackPanelLocal))
            {
                throw new Exception("Failed to bind template part " + Parts.StackPanel);
            }
            if (!(Template.FindName(Parts.OutMost, this) is FrameworkElement outMostLocal))
            {
                throw new Exception("Failed to bind template part " + Parts.OutMost);
            }
            if (!(Template.FindName(Parts.ScrollViewer, this) is ScrollViewer scrollViewerLocal))
            {
                throw new Exception("Failed to bind template part " + Parts.ScrollViewer);
            }

            // Store control references
            _outMost = outMostLocal;
            _stackPanel = stackPanelLocal;
            _scrollViewer = scrollViewerLocal;

            AdjustEvents(true);
        }

        /// <summary>
        /// With bind false the same two handlers are removed; OnApplyTemplate only ever passes
        /// true.
        /// </summary>
        private void AdjustEvents(bool bind)
        {
            if (bind)
            {
                _outMost.MouseMove += OutMostOnMouseMove;
                _scrollViewer.ScrollChanged += ScrollViewerOnScrollChanged;
            }
            else
            {
                _outMost.MouseMove -= OutMostOnMouseMove;
                _scrollViewer.ScrollChanged -= ScrollViewerOnScrollChanged;
            }
        }

        private void ScrollViewerOnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A tolerance of 0.01 device-independent units absorbs floating-point error when
            // comparing scroll positions.
            bool IsEquivalent(double a, double b) =>
                Math.Abs(a - b) <= 0.01;

            // True when the viewport's bottom edge meets the end of the content, e.g. extent 2000,
            // offset 1400, viewport 600. The flag is only set here, never cleared; UpdateImage
            // resets it to false for each new source.
            if (IsEquivalent(e.ExtentHeight, e.VerticalOffset + e.ViewportHeight))
            {
                IsBottomReached = true;
            }

            int newIndicatorValue = 0;

            // The page reported is the one under the vertical centre of the viewport, measured in
            // content coordinates.
            double viewCenter = e.ViewportHeight / 2;
            double viewCenterWithScroll = e.VerticalOffset + viewCenter;

            double maxHeight = e.ExtentHeight;

            if (_latestConversion != null && _latestConversion.ScaledPageHeights.Count > 0)
            {

                // Pages are laid over the scroll extent in proportion to their scaled heights, so
                // the mapping follows the extent's actual size.
                float allHeight = _latestConversion.ScaledPageHeights.Sum();

                var zones = _latestConversion.ScaledPageHeights
                    .Select(d => d / allHeight)
                    .ToArray();



                // Example: heights 100 and 300 give zones 0.25 and 0.75; with extent 2000 the zone
                // heights are 500 and 1500.
                var zoneHeights = zones.Select((d, index) => (index, d * maxHeight)).ToArray();

                // Each entry is (index, start, end), where start sums the heights of earlier
                // pages: here (0, 0, 500) and (1, 500, 2000).
                var zoneAreas = zoneHeights.Select(d => (d.index,
                        zoneHeights.Take(d.index).Sum(f => f.Item2),
                        zoneHeights.Take(d.index).Sum(f => f.Item2) + d.Item2
                        )
                    ).ToArray();

                // With viewport 600 and offset 400 the centre is 700, which lies in (1, 500,
                // 2000), giving page 2. If no zone strictly contains the centre, for example
                // exactly on a boundary, FirstOrDefault returns the default tuple and the
                // indicator shows 1.
                newIndicatorValue =
                    zoneAreas.FirstOrDefault(d => d.Item2 < viewCenterWithScroll && d.Item3 > viewCenterWithScroll).Item1 + 1;
            }

            // Text has the form "current / total"; with no conversion loaded it reads "0 / 0".
            PageIndicatorText = $"{newIndicatorValue} / {_latestConversion?.ScaledPageHeights?.Count ?? 0}";
        }

        private void OutMostOnMouseMove(object sender, MouseEventArgs e)
        {
            var mousePosition = e.GetPosition(_outMost);

            // Example: for a 1000 by 800 border, X above 900 or Y at most 80 opens both panels;
            // anywhere else closes both.
            bool xValue = mousePosition.X > _outMost.ActualWidth * 0.9;
            bool yValue = mousePosition.Y <= _outMost.ActualHeight * 0.1;

            bool result = xValue || yValue;
            IsRightPanelOpen = result;
            IsTopPanelOpen = result;
        }

        /// <summary>
        /// Token source of the load in progress; a newer UpdateImage cancels it so the older run
        /// drops its result after its await.
        /// </summary>
        private CancellationTokenSource _updateCts;

        /// <summary>
        /// async void because it runs from a property-changed callback; exceptions from loading are
        /// caught here and leave the view empty.
        /// </summary>
        private async void UpdateImage()
        {
            // Reset before the null check, so even clearing SourcePath re-arms the bottom-reached
            // flag and its command requery.
            IsBottomReached = false;

            if (SourcePath == null) return;

            CancellationTokenSource cts = null;
            try
            {
                IsGeneratingPdf = true;

                // Cancelling the previous source only signals its token; the conversion itself is
                // not passed a token, so an older run still finishes and its result is discarded.
                _updateCts?.Cancel();
                cts = new CancellationTokenSource();
                _updateCts = cts;

                // The path is copied so the worker thread does not read the dependency property,
                // which is only accessible on the UI thread.
                string path = SourcePath;
                var latestConversion = await Task.Run(() => PdfConverter.ToPng(path));
                // Checked after the await, back on the UI thread: if another SourcePath arrived
                // meanwhile, this run exits and leaves the newer run to fill the panel.
                if (cts.IsCancellationRequested) return;
                _latestConversion = latestConversion;

                // Old page images are removed before adding the new ones, one Image per PNG path
                // in the order the conversion lists them.
                _stackPanel.Children.Clear();
                foreach (string pdfPagesAsImagesPath in _latestConversion.PdfPagesAsImagesPaths)
                {
                    var image = new Image() { Source = new BitmapImage(new Uri(pdfPagesAsImagesPath)) };
                    _stackPanel.Children.Add(image);
                }

                (_stackPanel.Parent as UIElement)?.Focus();
                // Clearing the field marks that no load is in flight; the token source is disposed
                // only on this success path.
                _updateCts = null;
                cts.Dispose();
            }
            catch (Exception)
            {
                // A failed load leaves the view empty unless a newer source has taken over.
                if (cts != null && !cts.IsCancellationRequested)
                {
                    _latestConversion = null;
                    _stackPanel.Children.Clear();
                }
            }
            finally
            {

                // Runs on every exit path, including the early return of a superseded run.
                IsGeneratingPdf = false;
            }
        }

        #endregion

        /// <summary>
        /// Names the template must give its parts; OnApplyTemplate throws if any is absent.
        /// </summary>
        internal static class Parts
        {
            internal const string OutMost = "PART_OuterMostView";
            internal const string StackPanel = "PART_Image_StackPanel";
            internal const string ScrollViewer = "PART_ScrollViewer";
        }
    }
}
