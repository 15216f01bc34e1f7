// Stand-in for the host program's assemblies: the cache that src/ keeps browser messages in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Finkit.ManicTime.Shared;

public class LruCache<TKey, TValue>
{
    private readonly Dictionary<TKey, (TValue Value, DateTime Stamp)> _items = new Dictionary<TKey, (TValue, DateTime)>();
    private readonly TimeSpan _maxAge;

    // Every caller passes maxItems null: no limit on count.
    public LruCache(int? maxItems, TimeSpan maxAge)
    {
        _maxAge = maxAge;
    }

    public TValue this[TKey key]
    {
        set
        {
            lock (_items)
            {
                _items[key] = (value, DateTime.UtcNow);
            }
        }
    }

    public TValue GetValueOrDefault(TKey key)
    {
        lock (_items)
        {
            if (key != null && _items.TryGetValue(key, out var item) && DateTime.UtcNow - item.Stamp <= _maxAge)
                return item.Value;
            return default;
        }
    }

    public void RemoveExpired()
    {
        lock (_items)
        {
            foreach (var key in _items.Where(item => DateTime.UtcNow - item.Value.Stamp > _maxAge).Select(item => item.Key).ToList())
                _items.Remove(key);
        }
    }
}
