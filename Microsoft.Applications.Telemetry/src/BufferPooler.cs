namespace Microsoft.Applications.Telemetry
{
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Threading;
    using BufferPool;
    using Diagnostics;
    using External;
    using Settings;

    /// <summary>
    /// Concurrent Item pool implementation which can take (retrieve) an item from pool or return an item into the pool.
    /// Needs to be configured at the applicaiton level to ensure the right item pools exist.
    /// </summary>
    /// <typeparam name="T">The type of items held in the internal collection.</typeparam>
    internal class BufferPooler<T>
    {
        /// <summary>
        /// Threadsafe bag to hold items.
        /// </summary>
        private ConcurrentBag<T> internalBag;

        /// <summary>
        /// For metrics
        /// </summary>
        private int total;

        /// <summary>
        /// The pool size at which items will not be kept in pool and diacarded
        /// </summary>
        private readonly int maxPoolSize;

        /// <summary>
        /// Creator function: To be populated when the pooler is instantiated.
        /// This will be called when the pool is empty and a new item is taken
        /// </summary>
        internal ItemCreator Creator;

        /// <summary>
        /// Optional statistics collector when items are creatd, taken or returned
        /// </summary>
        internal StatsRecorder Statistics;

        /// <summary>
        /// Allow users to enable or disable pooling.
        /// </summary>
        private bool enablePooling = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="BufferPooler{T}" /> class.
        /// </summary>
        /// <param name="maxPoolSize">The pool size at which items will not be kept in pool and diacarded</param>
        /// <param name="enablePooling">When true, pooling is enabled.</param>
        internal BufferPooler(int maxPoolSize, bool enablePooling = true)
        {
            // Reset creates the bag, so it must run before any take or return.
            Reset();
            this.maxPoolSize = maxPoolSize;
            this.enablePooling = enablePooling;
        }

        /// <summary>
        /// Number of items available to take from the pool.
        /// </summary>
        internal int Available => internalBag.Count;

        /// <summary>
        /// Total number of items created.
        /// </summary>
        internal int Total => total;

        /// <summary>
        /// Takes an item from the pool. Creates new if needed. 
        /// Thus it will always return a usable item.
        /// Ensure that a non null <see cref="Creator"/> has been set before using.
        /// </summary>
        /// <returns>An item of type T. A new item is created if pooling is not enabled.</returns>
        internal T TakeItem()
        {
            T item = default(T);

            // With pooling off, every take creates a new item. Otherwise the bag is tried first
            // and Creator runs only when the bag is empty. total counts creations only, not takes.
            if (!this.enablePooling || !this.internalBag.TryTake(out item))
            {
                item = this.Creator();
                ++this.total;
            }

            // Statistics is reported after every take, including takes served from the pool.
            if (this.Statistics != null)
            {
                this.Statistics(this.Total, this.Available);
            }

            return item;
        }

        /// <summary>
        /// Takes an item from the pool and returns  a <see cref="PooledItem{T}"/>
        /// Creates new if needed. 
        /// Thus it will always return a usable item.
        /// </summary>
        /// <returns>PooledItem{T}. Never null.</returns>
        internal PooledItem<T> TakePooledItem()
        {
            T item = TakeItem();
            // A Creator that returns null makes this throw instead of wrapping a null item.
            Preconditions.IsNotNull(item, nameof(item));
            return new PooledItem<T>(this, item);
        }

        /// <summary>
        /// Forfeit the PooledItem and return the item to the pool.
        /// </summary>
        /// <param name="item">The pooled item to give back.</param>
        internal void ReturnPooledItem(PooledItem<T> item)
        {
            Preconditions.IsNotNull(item, nameof(item));
            ReturnItem(item.Item);
        }

        /// <summary>
        /// Return an item of type T to the pool.
        /// </summary>
        /// <param name="item">The item to give back.</param>
        internal void ReturnItem(T item)
        {
            Preconditions.IsNotNull(item, nameof(item));
            // Items returned beyond maxPoolSize, or any item returned while pooling is off, are
            // not kept and are left to garbage collection. Example: with maxPoolSize 20 and 20
            // items available, the next returned item is dropped.
            if (this.enablePooling && this.Available < maxPoolSize)
            {
                this.internalBag.Add(item);
            }
        }

        /// <summary>
        /// Resets the state and clears any taken items and their state.
        /// </summary>
        internal void Reset()
        {
            // Swapping in a new bag drops every pooled item at once. Items already taken are not
            // tracked, so they can still be returned into the new bag.
            var newBag = new ConcurrentBag<T>();
            Interlocked.Exchange(ref this.internalBag, newBag);
            this.total = 0;
        }

        /// <summary>
        /// A delegate for the item creator.
        /// </summary>
        /// <returns>A new instance of item </returns>
        internal delegate T ItemCreator();

        /// <summary>
        /// A delegate for collecting statistics: total number of items ever created, number of items taken from pool and returned.
        /// </summary>
        /// <param name="total">The total.</param>
        /// <param name="available">The available.</param>
        internal delegate void StatsRecorder(long total, long available);
    }
}
