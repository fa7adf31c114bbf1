using System.Collections.Concurrent;

namespace Zalmetra.Core.Utilities
{
    /// <summary>
    /// A queue that drops its oldest items once it holds more than its limit.
    /// </summary>
    public class FixedSizedQueue<T> : ConcurrentQueue<T>
    {
        public int Limit { get; }

        public FixedSizedQueue(int limit)
        {
            Limit = limit;
        }

        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            while (Count > Limit && TryDequeue(out _)) { }
        }
    }
}
