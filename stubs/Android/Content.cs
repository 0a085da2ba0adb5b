// Stand-in for the Android platform (.NET for Android can't be had here): contexts, intents, bundles,
// preferences, broadcasts and the OS types that the app calls. The phone runner does the host's part.
using AndroidPhone;
using Android.App;
using Android.Content;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public class Resource
    {
        public class Id
        {
            public const int Content = 16908290;
        }
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x4000000,
        NewTask = 0x10000000
    }

    [Flags]
    public enum ReceiverFlags
    {
        Exported = 2,
        NotExported = 4
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string DownloadService = "download";
        public const string InputMethodService = "input_method";

        public Context ApplicationContext => Application.Context;

        public string PackageName => Phone.PackageName;

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Open(name);

        public Java.Lang.Object? GetSystemService(string name) => Phone.SystemService(name);

        /// <summary>
        /// No check is made for the NewTask flag, so a non-activity context starts an activity
        /// here, where Android throws.
        /// </summary>
        public virtual void StartActivity(Intent intent) => Phone.StartActivity(intent, null, -1);

        public Java.IO.File[] GetExternalCacheDirs()
            => new[] { new Java.IO.File(Directory.CreateDirectory(Path.Combine(Phone.DataDir, "cache")).FullName) };

        public Intent? RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => RegisterReceiver(receiver, filter, ReceiverFlags.NotExported);

        /// <summary>
        /// The flags are ignored and null is always returned, where Android gives back a matching
        /// sticky broadcast.
        /// </summary>
        public Intent? RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter, ReceiverFlags flags)
        {
            Phone.Receivers.Add((receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            if (Phone.Receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                throw new Java.Lang.IllegalArgumentException("Receiver not registered: " + receiver);
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        public List<string> Actions { get; } = new();

        public void AddAction(string action) => Actions.Add(action);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent()
        {
        }

        public Intent(string action, Android.Net.Uri? uri = null)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type) => Component = type;

        public string? Action { get; set; }

        public Android.Net.Uri? Data { get; set; }

        public string? DataString => Data?.ToString();

        public string? Type { get; private set; }

        public Type? Component { get; }

        public ActivityFlags Flags { get; private set; }

        public List<string> Categories { get; } = new();

        public Android.OS.Bundle? Extras { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        /// <summary>
        /// Unlike Android, setting the type leaves Data as it is, and setting Data leaves the type.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string? value) => Put(name, value);

        public Intent PutExtra(string name, Java.Lang.Object? value) => Put(name, value);

        public void RemoveExtra(string name) => Extras?.Values.Remove(name);

        private Intent Put(string name, object? value)
        {
            (Extras ??= new Android.OS.Bundle()).Values[name] = value;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
            => new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        /// <summary>
        /// Unlike Android's bracketed form, this joins the last part of the action, the chooser
        /// title, the inner intent, the type, the data and the stream with spaces.
        /// </summary>
        public override string ToString()
        {
            var inner = Extras?.Values.GetValueOrDefault(ExtraIntent) as Intent;
            var words = new[] { Action?.Split('.').Last(), Extras?.GetString(ExtraTitle), inner?.ToString(), Type, DataString,
                Extras?.Values.GetValueOrDefault(ExtraStream)?.ToString() };
            return string.Join(" ", words.Where(w => !string.IsNullOrEmpty(w)));
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        string? GetString(string key, string? defValue);
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string? value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        void Apply();
    }

    // Preferences kept in the phone's data folder, one JSON file a name, so they outlive a restart.
    internal class SharedPreferences : ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly Dictionary<string, SharedPreferences> Opened = new();
        private readonly string _file;
        private readonly Dictionary<string, string?> _values;

        private SharedPreferences(string file)
        {
            _file = file;
            _values = File.Exists(file)
                ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string?>>(File.ReadAllText(file))!
                : new Dictionary<string, string?>();
        }

        public static SharedPreferences Open(string name)
        {
            lock (Opened)
            {
                var file = Path.Combine(Directory.CreateDirectory(Path.Combine(Phone.DataDir, "shared_prefs")).FullName, name + ".json");
                return Opened.TryGetValue(file, out var prefs) ? prefs : Opened[file] = new SharedPreferences(file);
            }
        }

        public string? GetString(string key, string? defValue) { lock (_values) return _values.GetValueOrDefault(key, defValue); }

        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }

        /// <summary>
        /// The editor is the preferences object itself, so each Put, Remove and Clear changes the
        /// values at once, in call order, before Apply; Android buffers edits until they are
        /// applied and runs Clear before the puts.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutString(string key, string? value) => Change(() => _values[key] = value);

        public ISharedPreferencesEditor Remove(string key) => Change(() => _values.Remove(key));

        public ISharedPreferencesEditor Clear() => Change(_values.Clear);

        /// <summary>
        /// Writes the file on the calling thread, where Android's Apply writes in the background.
        /// </summary>
        public void Apply() => Change(() => File.WriteAllText(_file, System.Text.Json.JsonSerializer.Serialize(_values)));

        private ISharedPreferencesEditor Change(Action change)
        {
            lock (_values) change();
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Granted = 0
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API level 34.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }

    public interface IBinder
    {
    }

    public class Bundle : Java.Lang.Object
    {
        internal Dictionary<string, object?> Values { get; } = new();

        public string? GetString(string key) => Values.GetValueOrDefault(key) as string;

        public void PutString(string key, string? value) => Values[key] = value;

        public ICollection<string> KeySet() => Values.Keys;
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new();

        public static Looper? MyLooper() => Phone.OnMainThread ? MainLooper : null;
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// The looper is ignored, so every post goes to the phone's one main queue.
        /// </summary>
        public Handler(Looper looper)
        {
        }

        public bool Post(Action action)
        {
            Phone.Post(action);
            return true;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text) => _text = text;

        public static Uri Parse(string uriString) => new(uriString);

        public string? Scheme => _text.Contains(':') ? _text[.._text.IndexOf(':')] : null;

        public string? Host => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? uri.Host : null;

        public override string ToString() => _text;
    }
}
