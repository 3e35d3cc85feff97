// Stand-in for Utilizr.Collections.ConcurrentQueue<T> (the maker's thread-safe queue that also takes whole sequences).
using System.Collections.Generic;

namespace Utilizr.Collections
{
    public class ConcurrentQueue<T>
    {
        private readonly System.Collections.Concurrent.ConcurrentQueue<T> _queue = new System.Collections.Concurrent.ConcurrentQueue<T>();

        public int Count => _queue.Count;

        public void Enqueue(T item) => _queue.Enqueue(item);

        public void Enqueue(IEnumerable<T> items)
        {
            foreach (var item in items)
                _queue.Enqueue(item);
        }

        public bool TryDequeue(out T item) => _queue.TryDequeue(out item);

        public void Clear()
        {
            while (_queue.TryDequeue(out _)) { }
        }
    }
}
