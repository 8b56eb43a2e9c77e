using ProducerConsumer.Channels;
using ProducerConsumer.Collection;

namespace ProducerConsumer
{
    /// <summary>
    /// Static class used to create a producer consumer network.
    /// </summary>
    public static class ProducerConsumerFactory
    {
        /// <summary>
        /// Use the channel-based producer consumer network.
        /// </summary>
        /// <typeparam name="T">The shared channel type.</typeparam>
        /// <returns>Returns the producer consumer network.</returns>
        public static IChannelProducerConsumer<T> UseChannel<T>()
        {
            // Each call returns a fresh, unconfigured network; nothing is shared between calls.
            return new ProducerConsumer<T>();
        }
        /// <summary>
        /// Use the channel-based producer consumer network.
        /// </summary>
        /// <typeparam name="T1">The first channel type.</typeparam>
        /// <typeparam name="T2">The second channel type.</typeparam>
        /// <returns>Returns the producer consumer network.</returns>
        public static IChannelProducerConsumer<T1, T2> UseChannel<T1, T2>()
        {
            // The two type arguments are the channel types between stages, in pipeline order.
            return new ProducerConsumer<T1, T2>();
        }
        /// <summary>
        /// Use the channel-based producer consumer network.
        /// </summary>
        /// <typeparam name="T1">The first channel type.</typeparam>
        /// <typeparam name="T2">The second channel type.</typeparam>
        /// <typeparam name="T3">The third channel type.</typeparam>
        /// <returns>Returns the producer consumer network.</returns>
        public static IChannelProducerConsumer<T1, T2, T3> UseChannel<T1, T2, T3>()
        {
            // Three channel types, one per channel between stages, in pipeline order.
            return new ProducerConsumer<T1, T2, T3>();
        }
        /// <summary>
        /// Use the channel-based producer consumer network.
        /// </summary>
        /// <typeparam name="T1">The first channel type.</typeparam>
        /// <typeparam name="T2">The second channel type.</typeparam>
        /// <typeparam name="T3">The third channel type.</typeparam>
        /// <typeparam name="T4">The fourth channel type.</typeparam>
        /// <returns>Returns the producer consumer network.</returns>
        public static IChannelProducerConsumer<T1, T2, T3, T4> UseChannel<T1, T2, T3, T4>()
        {
            // Four channel types, one per channel between stages, in pipeline order.
            return new ProducerConsumer<T1, T2, T3, T4>();
        }

        /// <summary>
        /// Use the collection-based producer consumer network.
        /// </summary>
        /// <typeparam name="T">The shared channel type.</typeparam>
        /// <returns>Returns the producer consumer network.</returns>
        public static ICollectionProducerConsumer<T> UseCollection<T>()
        {
            // Collection-based networks use blocking collections in place of channels.
            return new CollectionProducerConsumer<T>();
        }
        /// <summary>
        /// Use the collection-based producer consumer network.
        /// </summary>
        /// <typeparam name="T1">The first channel type.</typeparam>
        /// <typeparam name="T2">The second channel type.</typeparam>
        /// <returns>Returns the producer consumer network.</returns>
        public static ICollectionProducerConsumer<T1, T2> UseCollection<T1, T2>()
        {
            // Two collection types, in pipeline order.
            return new CollectionProducerConsumer<T1, T2>();
        }
        /// <summary>
        /// Use the collection-based producer consumer network.
        /// </summary>
        /// <typeparam name="T1">The first channel type.</typeparam>
        /// <typeparam name="T2">The second channel type.</typeparam>
        /// <typeparam name="T3">The third channel type.</typeparam>
        /// <returns>Returns the producer consumer network.</returns>
        public static ICollectionProducerConsumer<T1, T2, T3> UseCollection<T1, T2, T3>()
        {
            // Three collection types, in pipeline order.
            return new CollectionProducerConsumer<T1, T2, T3>();
        }
    }
}
