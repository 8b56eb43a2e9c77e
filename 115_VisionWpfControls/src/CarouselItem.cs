/*
 * A TabItem used as the carousel's container, with its default style key pointed at CarouselItem
 * so its own theme style applies.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Vision.Wpf.Controls
{
    public class CarouselItem : TabItem
    {
        static CarouselItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CarouselItem), new FrameworkPropertyMetadata(typeof(CarouselItem)));
        }

        public CarouselItem()
        {
            
        }
    }

}
