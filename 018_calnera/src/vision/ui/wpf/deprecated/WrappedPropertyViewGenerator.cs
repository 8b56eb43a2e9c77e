/*
 * Combines several property view generators into one that asks each in its given order and returns
 * the first non-null view.
 */
using System.Linq;
using calnera.analysis.ui.wpf;

namespace calnera.vision.ui.wpf.deprecated
{
    public class WrappedPropertyViewGenerator : IPropertyViewGenerator
    {
        public IPropertyViewGenerator[] GeneratorQueue { get; }

        public WrappedPropertyViewGenerator(params IPropertyViewGenerator[] generators)
        {
            // Null generators are dropped here, so GenerateView can call every entry without
            // checking.
            GeneratorQueue = generators.Where(generator =>  generator != null).ToArray();
        }

        public PropertyView GenerateView(PropertyModelBase property)
        {
            foreach (var generator in GeneratorQueue)
            {
                var view = generator.GenerateView(property);
                if (view != null)
                    return view;
            }
            // Reached when every generator returns null or the queue is empty.
            return null;
        }
    }
}
