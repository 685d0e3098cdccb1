/*
 * Maps keys to values in a ConcurrentDictionary and stamps each entry with the stopwatch tick
 * count when it is set or read. When a Set pushes the count past 200, the entries with the oldest
 * stamps are removed in one batch.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;

namespace DalviLio
{
    /// <summary>
    /// A simple, lock-free and thread-safe LRU cache implementation. Note that it over-allocates and can exceed the capacity over time.
    /// </summary>
    internal class LRUCache<TKey, TValue>
    {
        /// <summary>
        /// The stamp is replaced by a whole new object, so a concurrent reader sees either the old
        /// tick count or the new one.
        /// </summary>
        private class Node { public TValue Value; public volatile Reference<long> Ticks; }
        private class Reference<T> { public T Value { get; set; } }
        private readonly int _capacity;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly ConcurrentDictionary<TKey, Node> _nodes = new ConcurrentDictionary<TKey, Node>();

        public LRUCache()
        {
            _capacity = 200;
        }

        public void Set(TKey key, TValue value)
        {
            var node = new Node { Value = value, Ticks = new Reference<long> { Value = _stopwatch.ElapsedTicks } };
            _nodes.AddOrUpdate(key, node, (_, __) => node);

            if (_nodes.Count > _capacity)
            {
                // Removes a tenth of the entries, rounded down, oldest first; e.g. 201 entries
                // lose 20 and keep 181.
                foreach (var pair in _nodes.OrderBy(x => x.Value.Ticks.Value).Take(_nodes.Count / 10))
                {
                    _nodes.TryRemove(pair.Key, out _);
                }
            }
        }

        public bool TryGet(TKey key, out TValue value)
        {
            if (_nodes.TryGetValue(key, out var node))
            {
                // A hit refreshes the stamp, so keys that are read often survive eviction.
                node.Ticks = new Reference<long> { Value = _stopwatch.ElapsedTicks };
                value = node.Value;
                return true;
            }
            value = default;
            return false;
        }
    }

}
