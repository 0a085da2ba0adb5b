/*
 * Lets a string-keyed store be used with enum keys. Each method turns the enum member into its
 * name with ToString and forwards to the matching store call, so AppSetting.CurrentSession and the
 * string "CurrentSession" reach the same entry.
 */
using Garsaza.Core.Utilities.Interfaces;

namespace Garsaza.Core.Extensions;

public static class IKeyValueStoreExtensions
{
    public static TValue Get<TValue>(this IKeyValueStore<string, TValue> store, Enum key)
    {
        return store.Get(key.ToString());
    }

    public static void Add<TValue>(this IKeyValueStore<string, TValue> store, Enum key, TValue value)
    {
        store.Add(key.ToString(), value);
    }

    public static bool Contains<TValue>(this IKeyValueStore<string, TValue> store, Enum key)
    {
        return store.Contains(key.ToString());
    }

    public static void Remove<TValue>(this IKeyValueStore<string, TValue> store, Enum key)
    {
        store.Remove(key.ToString());
    }
}
