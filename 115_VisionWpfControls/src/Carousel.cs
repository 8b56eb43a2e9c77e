/*
 * A tab control that shows one item at a time and steps through its items with previous and next
 * buttons from its template. OnApplyTemplate finds the two buttons and hooks their clicks, which
 * move SelectedIndex by one within the item range. Changes to SelectedIndex or to the item
 * collection, and the Loaded event, recompute the read-only CanGoNext and CanGoPrevious flags that
 * the template can bind to. Items get CarouselItem containers.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Vision.Wpf.Controls
{
    public class Carousel : TabControl
    {
        private ButtonBase prevButton;
        private ButtonBase nextButton;

        /// <summary>
        /// Registered read-only, so outside code can only read the flag and only this class can set
        /// it through the key; it stays false until the first update after loading.
        /// </summary>
        public static readonly DependencyPropertyKey CanGoNextKey =
            DependencyProperty.RegisterReadOnly("CanGoNext", typeof(bool), typeof(Carousel),
            new PropertyMetadata(false));
        public static readonly DependencyProperty CanGoNextProperty = CanGoNextKey.DependencyProperty;

        public static readonly DependencyPropertyKey CanGoPreviousKey =
            DependencyProperty.RegisterReadOnly("CanGoPrevious", typeof(bool), typeof(Carousel),
            new PropertyMetadata(false));
        public static readonly DependencyProperty CanGoPreviousProperty = CanGoPreviousKey.DependencyProperty;

        static Carousel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Carousel), new FrameworkPropertyMetadata(typeof(Carousel)));
        }

        public Carousel()
        {
            // The flags are not written before the control is loaded, so Loaded supplies their
            // first real values.
            Loaded += Carousel_Loaded;
        }

        public bool CanGoNext
        {
            get { return (bool)GetValue(CanGoNextProperty); }
            private set { SetValue(CanGoNextKey, value); }
        }

        public bool CanGoPrevious
        {
            get { return (bool)GetValue(CanGoPreviousProperty); }
            private set { SetValue(CanGoPreviousKey, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Either cast yields null when the template has no such part; that button is then
            // never wired and its flag is never updated.
            nextButton = GetTemplateChild("PART_NextButton") as ButtonBase;
            prevButton = GetTemplateChild("PART_PreviousButton") as ButtonBase;

            if (nextButton != null)
            {
                nextButton.Click += NextButton_Click;
            }

            if (prevButton != null)
            {
                prevButton.Click += PrevButton_Click;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CarouselItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CarouselItem;
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            // Example: 3 items at index 2 stay at 2; with no selection (-1) and any items, one
            // click selects index 0. An empty list never moves.
            if (SelectedIndex < Items.Count - 1)
            {
                SelectedIndex++;
            }
        }

        private void PrevButton_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedIndex > 0)
            {
                SelectedIndex--;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // SelectedIndex is the Selector dependency property, so this catches every change,
            // whether it comes from the buttons, bindings or keyboard.
            if (e.Property == SelectedIndexProperty)
            {
                UpdateButtonVisibility();
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            UpdateButtonVisibility();
        }

        private void UpdateButtonVisibility()
        {
            // Example: 3 items at index 1 gives CanGoNext and CanGoPrevious both true; at index 2
            // only CanGoPrevious is true.
            if (nextButton != null && IsLoaded)
            {
                CanGoNext = SelectedIndex < Items.Count - 1;
            }

            if (prevButton != null && IsLoaded)
            {
                CanGoPrevious = SelectedIndex > 0;
            }
        }

        private void Carousel_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateButtonVisibility();
        }
    }

}
