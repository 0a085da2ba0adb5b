/*
 * Key-value string store over the app's private SharedPreferences file named Garsaza, behind the
 * ISecureValueStorage interface. The preferences object is fetched once, and each call holds one
 * shared lock.
 */
using System;
using Android.App;
using Android.Content;
using Garsaza.Core.Utilities.Interfaces;

namespace Garsaza.Droid.Utilities;

public class SharedPreferencesStorage : ISecureValueStorage
{
    private const string ServiceName = "Garsaza";
    private readonly ISharedPreferences _prefs;

    private readonly object Locker = new object();

    public SharedPreferencesStorage()
    {
        _prefs = Application.Context.GetSharedPreferences(ServiceName, FileCreationMode.Private)
                 ?? throw new InvalidOperationException("Failed to get SharedPreferences");
    }

    public string? Get(string key)
    {
        lock (Locker)
        {
            return _prefs.GetString(key, null);
        }
    }

    public void Add(string key, string value)
    {
        lock (Locker)
        {
            // Apply updates memory at once and writes the disk in the background, so a following
            // Get sees the value before the file is written.
            _prefs.Edit()!
                .PutString(key, value)!
                .Apply();
        }
    }

    public bool Contains(string key)
    {
        lock (Locker)
        {
            return _prefs.Contains(key);
        }
    }

    public void Remove(string key)
    {
        lock (Locker)
        {
            _prefs.Edit()!.Remove(key)!.Apply();
        }
    }

    public void Clear()
    {
        lock (Locker)
        {
            _prefs.Edit()!.Clear()!.Apply();
        }
    }
}
