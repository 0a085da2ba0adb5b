/*
 * Generic store with get, add, contains, remove and clear by key.
 */
namespace Garsaza.Core.Utilities.Interfaces;

public interface IKeyValueStore<in TKey, TValue>
{
    TValue Get(TKey key);

    void Add(TKey key, TValue value);

    bool Contains(TKey key);

    void Remove(TKey key);

    void Clear();
}
