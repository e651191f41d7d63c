/*
 * A concurrent queue that, after each Enqueue, drops its oldest items until no more than the given
 * size remain.
 */
using System.Collections.Concurrent;

namespace Telmeria.Utility {
    public class FixedSizedQueue<T> : ConcurrentQueue<T>
    {
        private readonly int _size;

        public FixedSizedQueue(int size)
        {
            _size = size;
        }

        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            while (Count > _size && TryDequeue(out _)) {
            }
        }
    }
}
