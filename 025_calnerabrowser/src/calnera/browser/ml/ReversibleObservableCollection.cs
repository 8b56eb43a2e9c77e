using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace calnera.browser.util
{
    /// <summary>
    /// The observable list of training classes that the machine-learning trainers bind to; it starts
    /// empty or with the classes of a loaded training, in their order.
    /// </summary>
    public class ReversibleObservableCollection<T> : ObservableCollection<T>
    {
        public ReversibleObservableCollection()
        {
        }

        public ReversibleObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
