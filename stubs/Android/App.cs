// Stand-in for the Android platform (.NET for Android can't be had here): the application, activities,
// dialogs, notifications, downloads and the AndroidX helpers that the app calls. The phone runner
// (Phone.cs) drives their lifecycle and prints what reaches the screen.
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidPhone;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public string? Label { get; set; }
        public string? Theme { get; set; }
        public string? Icon { get; set; }
        public string? RoundIcon { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : Context
    {
        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public static Context Context { get; internal set; } = null!;

        public virtual void OnCreate()
        {
        }
    }

    public class Service : Context
    {
    }

    public class Activity : Context
    {
        public Intent? Intent { get; set; }

        public string? Title { get; set; }

        public bool IsFinishing { get; internal set; }

        internal bool Destroyed { get; set; }

        public Window Window { get; } = new();

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public View? CurrentFocus => Phone.Focused?.Context == this ? Phone.Focused : null;

        protected virtual void OnCreate(Bundle? savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent? data)
        {
        }

        // The phone's door to the lifecycle callbacks.
        internal void Perform(string step, Bundle? bundle = null)
        {
            switch (step)
            {
                case "create": OnCreate(bundle); break;
                case "start": OnStart(); break;
                case "resume": OnResume(); break;
                case "pause": OnPause(); break;
                case "stop": OnStop(); break;
                case "destroy": OnDestroy(); break;
            }
        }

        internal void PerformResult(int requestCode, Result resultCode, Intent? data) => OnActivityResult(requestCode, resultCode, data);

        public void SetContentView(int layoutResID) => LayoutInflater.Inflate(layoutResID, (ViewGroup)FindViewById(Android.Resource.Id.Content)!);

        public View? FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T? FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public override void StartActivity(Intent intent) => Phone.StartActivity(intent, this, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Phone.StartActivity(intent, this, requestCode);

        public void Finish() => Phone.Finish(this);

        public void FinishAffinity() => Phone.FinishAll();
    }

    public class AlertDialog : Java.Lang.Object
    {
        internal string? Title;
        internal string? Message;
        /// <summary>
        /// Each Set…Button call adds an entry, so setting the same button twice leaves two here,
        /// where Android keeps only the last one set for that slot.
        /// </summary>
        internal readonly List<(string Label, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();
        internal string[] Items = Array.Empty<string>();
        internal EventHandler<DialogClickEventArgs>? ItemHandler;

        public event EventHandler? CancelEvent;

        public void Show() => Phone.ShowDialog(this);

        internal void Cancel() => CancelEvent?.Invoke(this, EventArgs.Empty);

        public class Builder
        {
            private readonly AlertDialog _dialog = new();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string? title) => Set(() => _dialog.Title = title);

            public Builder SetMessage(string? message) => Set(() => _dialog.Message = message);

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => _dialog.Buttons.Add((text, -1, handler)));

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => _dialog.Buttons.Add((text, -2, handler)));

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Set(() => _dialog.Buttons.Add((text, -3, handler)));

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Set(() => (_dialog.Items, _dialog.ItemHandler) = (items, handler));

            /// <summary>
            /// Hands back the one dialog the builder has been filling, so a second Create gives the
            /// same object; Android builds a new dialog on each call.
            /// </summary>
            public AlertDialog Create() => _dialog;

            private Builder Set(Action change)
            {
                change();
                return this;
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) => Id = id;

        public string Id { get; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        public List<NotificationChannel> Channels { get; } = new();

        /// <summary>
        /// Adds the channel even when its id is already present; Android keeps one channel per id
        /// and only updates the existing one.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => Channels.Add(channel);
    }

    public class Notification : Java.Lang.Object
    {
        public string? Title { get; init; }
        public string? Text { get; init; }
        public PendingIntent? ContentIntent { get; init; }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        OneShot = 0x40000000
    }

    public class PendingIntent : Java.Lang.Object
    {
        private static readonly Dictionary<(int, Type?, string?, string?), PendingIntent> Live = new();
        private readonly (int, Type?, string?, string?) _key;
        private readonly bool _oneShot;

        private PendingIntent(Intent intent, (int, Type?, string?, string?) key, bool oneShot) => (Intent, _key, _oneShot) = (intent, key, oneShot);

        public Intent Intent { get; }

        // As on Android: a live one for the same request code and intent (extras aside) is handed back as it was made.
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // The key leaves out the intent's type and categories, which Android also compares
            // when matching a live PendingIntent, so intents differing only there share one here.
            var key = (requestCode, intent.Component, intent.Action, intent.DataString);
            lock (Live)
                return Live.TryGetValue(key, out var live) ? live : Live[key] = new(intent, key, flags.HasFlag(PendingIntentFlags.OneShot));
        }

        public void Send()
        {
            if (_oneShot)
                lock (Live)
                    Live.Remove(_key);
            Application.Context.StartActivity(Intent);
        }
    }

    public enum DownloadVisibility
    {
        VisibleNotifyCompleted = 1
    }

    // Fetches the request's address with its headers into the phone's Download folder.
    public class DownloadManager : Java.Lang.Object
    {
        private long _lastId;

        public long Enqueue(Request request)
        {
            Phone.Download(request.Uri.ToString(), request.Headers, request.SubPath ?? "download");
            return ++_lastId;
        }

        public class Request : Java.Lang.Object
        {
            internal readonly List<KeyValuePair<string, string>> Headers = new();

            public Request(Android.Net.Uri uri) => Uri = uri;

            internal Android.Net.Uri Uri { get; }
            internal string? SubPath { get; private set; }

            public void SetTitle(string title)
            {
            }

            public void SetDestinationInExternalPublicDir(string dirType, string subPath) => SubPath = subPath;

            public void SetNotificationVisibility(DownloadVisibility visibility)
            {
            }

            public void AddRequestHeader(string header, string value) => Headers.Add(new(header, value));
        }
    }
}

namespace AndroidX.Activity
{
    public class ComponentActivity : Android.App.Activity
    {
        public OnBackPressedDispatcher OnBackPressedDispatcher { get; } = new();
    }

    public class OnBackPressedDispatcher : Java.Lang.Object
    {
        internal List<OnBackPressedCallback> Callbacks { get; } = new();

        /// <summary>
        /// The owner is ignored, so the callback stays registered for good; Android removes it when
        /// the owner's lifecycle is destroyed.
        /// </summary>
        public void AddCallback(Java.Lang.Object owner, OnBackPressedCallback callback) => Callbacks.Add(callback);
    }

    public abstract class OnBackPressedCallback : Java.Lang.Object
    {
        protected OnBackPressedCallback(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        protected OnBackPressedCallback(bool enabled) => Enabled = enabled;

        public bool Enabled { get; set; }

        public abstract void HandleOnBackPressed();
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Only prints the request: no system prompt appears and no result callback ever reaches
        /// the activity, unlike Android.
        /// </summary>
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode)
            => Phone.Print("permissions requested: " + string.Join(", ", permissions.Select(p => p.Split('.').Last())));
    }

    public class NotificationManagerCompat
    {
        public static NotificationManagerCompat From(Context context) => new();

        public void Notify(int id, Android.App.Notification notification) => Phone.Notify(id, notification);
    }

    public static class NotificationCompat
    {
        public const int PriorityHigh = 1;

        public class Builder
        {
            private string? _title, _text;
            private Android.App.PendingIntent? _intent;

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetSmallIcon(int icon) => this;

            public Builder SetContentTitle(string? title) => Set(() => _title = title);

            public Builder SetContentText(string? text) => Set(() => _text = text);

            public Builder SetPriority(int priority) => this;

            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentIntent(Android.App.PendingIntent intent) => Set(() => _intent = intent);

            public Android.App.Notification Build() => new() { Title = _title, Text = _text, ContentIntent = _intent };

            private Builder Set(Action change)
            {
                change();
                return this;
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// Always reports Granted, whatever the permission, where Android answers by what the user
        /// has allowed.
        /// </summary>
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission)
            => Android.Content.PM.Permission.Granted;
    }

    public static class FileProvider
    {
        // A content address for a file, for an authority that the manifest declares.
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!Phone.ProviderAuthorities.Contains(authority))
                throw new Java.Lang.IllegalArgumentException("Couldn't find meta-data for provider with authority " + authority);

            // Uses the file name alone; Android's provider maps the file through its configured
            // roots, giving the root's name and relative path, and rejects files outside them.
            return Android.Net.Uri.Parse($"content://{authority}/{Path.GetFileName(file.AbsolutePath)}");
        }
    }
}
