/*
 * Wraps an item handed out by a BufferPooler; disposing the wrapper through IDisposable, for
 * example in a using block, passes the item back to ReturnItem.
 */
using System;

namespace Microsoft.Applications.Telemetry.BufferPool {

    internal sealed class PooledItem<T> : IDisposable {

        readonly BufferPooler<T> pooler;

        internal PooledItem(BufferPooler<T> pooler, T item) {
            this.pooler = pooler;
            this.Item = item;
        }

        internal T Item { get; private set; }

        #region IDisposable Members

        void IDisposable.Dispose() {
            this.pooler.ReturnItem(Item);
        }

        #endregion
    }
}
