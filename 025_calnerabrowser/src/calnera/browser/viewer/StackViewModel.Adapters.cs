using calnera.ImageAbstraction;

namespace calnera.browser
{
    public partial class StackViewModel
    {
        /// <summary>
        /// The adapter of type T a viewer's model offers: through its own <see cref="IAdaptable"/> if it has one,
        /// else the model itself when it is a T; null otherwise.
        /// </summary>
        public T GetAdapter<T>() where T : class
        {
            var adaptable = this as IAdaptable;
            return adaptable != null ? adaptable.GetAdapter<T>() : this as T;
        }
    }
}

namespace calnera.browser
{
    /// <summary>
    /// What a viewer offers (through its model's adapters) to tools that edit stored objects: the
    /// edited objects are hidden while the tool shows its own copy of them.
    /// </summary>
    public interface IViewerObjectEditSupport
    {
        /// <summary>How many objects may be edited at once; null: no limit.</summary>
        int? GetObjectLimit();

        void BeginEdit(System.Collections.Generic.IEnumerable<long> objectIds);

        void EndEdit(System.Collections.Generic.IEnumerable<long> objectIds);
    }
}
