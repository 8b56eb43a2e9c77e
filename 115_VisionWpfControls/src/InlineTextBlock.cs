/*
 * TextBlock whose Inlines mirror an observable collection of Inline objects, so the text can be
 * built from a bindable InlineSource. Each time the property or the collection changes, Inlines is
 * cleared and refilled in the collection's order.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Documents;

namespace Vision.Wpf.Controls;

public class InlineTextBlock : System.Windows.Controls.TextBlock
{
    public static readonly DependencyProperty InlineSourceProperty =
        DependencyProperty.Register("InlineSource", typeof(System.Collections.ObjectModel.ObservableCollection<Inline>), typeof(InlineTextBlock), 
            new PropertyMetadata(null, OnInlineSourceChanged));

    public System.Collections.ObjectModel.ObservableCollection<Inline> InlineSource
    {
        get { return (System.Collections.ObjectModel.ObservableCollection<Inline>)GetValue(InlineSourceProperty); }
        set { SetValue(InlineSourceProperty, value); }
    }

    /// <summary>
    /// Unsubscribes from the old collection before subscribing to the new one so only the current
    /// source triggers rebuilds; setting null detaches the old collection but leaves the inlines
    /// already shown.
    /// </summary>
    private static void OnInlineSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is InlineTextBlock textBlock)
        {
            if (e.OldValue is System.Collections.ObjectModel.ObservableCollection<Inline> oldCollection)
            {
                oldCollection.CollectionChanged -= textBlock.OnInlinesChanged;
            }

            if (e.NewValue is System.Collections.ObjectModel.ObservableCollection<Inline> newCollection)
            {
                textBlock.Inlines.Clear();
                foreach (var inline in newCollection)
                {
                    textBlock.Inlines.Add(inline);
                }
                newCollection.CollectionChanged += textBlock.OnInlinesChanged;
            }
        }
    }

    /// <summary>
    /// Ignores the change details and rebuilds from the whole current InlineSource, e.g. an insert
    /// at index 0 re-adds every inline.
    /// </summary>
    private void OnInlinesChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        this.Inlines.Clear();
        foreach (var item in this.InlineSource)
        {
            this.Inlines.Add(item);
        }
    }
}
