// Stand-in for Utilizr.Collections.BlockingQueue<T> (the maker's queue whose Dequeue waits for an item).
using System.Collections.Concurrent;

namespace Utilizr.Collections
{
    public class BlockingQueue<T>
    {
        private readonly BlockingCollection<T> _items = new BlockingCollection<T>();

        public T Dequeue() => _items.Take();
    }
}
