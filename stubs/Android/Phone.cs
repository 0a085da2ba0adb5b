// The phone: a stand-in for the Android host (the app can't run on a device here). It creates the app's
// [Application], starts the launcher activity, runs one main thread, keeps the activity stack, builds
// views from the app's layouts, and takes commands on standard input (see the README), printing the
// screen after each. What a phone keeps between runs lives in the data folder.
using System.Collections.Concurrent;
using DiagnosticListener = System.Diagnostics.DiagnosticListener;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Environment = System.Environment;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Activity;

namespace AndroidPhone
{
    public static class Phone
    {
        private const string UserAgent = "Mozilla/5.0 (Linux; Android 14) GarsazaPhone";
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly BlockingCollection<Action> Queue = new();
        private static readonly List<Activity> Stack = new();
        private static readonly HttpClient Http = new(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false });
        private static readonly Dictionary<string, Java.Lang.Object> Services = new()
        {
            [Context.NotificationService] = new NotificationManager(),
            [Context.DownloadService] = new DownloadManager(),
            [Context.InputMethodService] = new Android.Views.InputMethods.InputMethodManager(),
        };
        private static Thread? _mainThread;
        private static int _busy;
        private static long _lastWork;
        private static Assembly _app = null!;
        private static Dictionary<string, int> _ids = new();
        private static Dictionary<int, string> _layouts = new();
        private static AlertDialog? _dialog;
        private static readonly List<(int Id, Notification Notification)> Notifications = new();
        private static (Activity Activity, int RequestCode)? _pendingResult;
        private static Firebase.Messaging.FirebaseMessagingService? _messaging;

        public static string DataDir { get; private set; } = Path.GetFullPath("phone-data");
        public static string PackageName { get; private set; } = "";
        public static List<string> ProviderAuthorities { get; } = new();
        public static string? FirebaseToken { get; private set; }
        public static List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers { get; } = new();
        public static View? Focused { get; private set; }
        public static bool OnMainThread => Thread.CurrentThread == _mainThread;

        private static Activity? Top => Stack.LastOrDefault();

        // Starts the app from its assembly: `[--data DIR] [key=value ...]` (the extras for the launcher activity).
        public static int Run(Assembly app, string[] args)
        {
            var dataIndex = Array.IndexOf(args, "--data");
            if (dataIndex >= 0)
                DataDir = Path.GetFullPath(args[dataIndex + 1]);
            Directory.CreateDirectory(DataDir);
            var tokenFile = Path.Combine(DataDir, "firebase-token");
            FirebaseToken = File.Exists(tokenFile) ? File.ReadAllText(tokenFile) : null;
            Load(app);
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            _mainThread = new Thread(MainLoop) { IsBackground = true, Name = "main" };
            _mainThread.Start();

            var extras = args.Where((_, i) => dataIndex < 0 || (i != dataIndex && i != dataIndex + 1)).ToArray();
            Execute(() =>
            {
                var applicationType = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
                Application.Context = application;
                application.OnCreate();
                var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                StartActivity(WithExtras(new Intent(application, launcher), extras), null, -1);
            });

            while (Console.ReadLine() is { } line && line.Trim() != "quit")
            {
                if (line.Trim().Length > 0)
                    Execute(() => Command(line.Trim()));
            }

            return 0;
        }

        private static void Load(Assembly app)
        {
            _app = app;
            using (var manifest = app.GetManifestResourceStream("AndroidManifest.xml"))
            {
                var root = XDocument.Load(manifest!).Root!;
                PackageName = (string)root.Attribute("package")!;
                ProviderAuthorities.AddRange(root.Descendants("provider").Select(p => (string)p.Attribute(AndroidNs + "authorities")!));
            }

            Dictionary<string, int> Constants(string kind) => app.GetType("_Microsoft.Android.Resource.Designer.ResourceConstant+" + kind)!
                .GetFields().ToDictionary(f => f.Name, f => (int)f.GetRawConstantValue()!);
            _ids = Constants("Id");
            _layouts = Constants("Layout").ToDictionary(l => l.Value, l => l.Key);
        }

        private static Intent WithExtras(Intent intent, IEnumerable<string> pairs)
        {
            string? key = null;
            foreach (var word in pairs)
            {
                var pair = word.Split('=', 2);
                if (pair.Length == 2)
                    intent.PutExtra(key = pair[0], pair[1]);
                else if (key != null)
                    intent.PutExtra(key, intent.Extras!.GetString(key) + " " + word);
            }

            return intent;
        }

        // Runs the work on the main thread, waits until nothing has been queued for a quiet spell, then prints the screen.
        private static void Execute(Action work)
        {
            Post(work);
            var deadline = Environment.TickCount64 + 30_000;
            while (Environment.TickCount64 < deadline && (_busy > 0 || Environment.TickCount64 - _lastWork < 500))
                Thread.Sleep(25);

            // With no activity left the whole run ends, where Android would keep the app's
            // process.
            if (Stack.Count == 0)
            {
                Print("app closed");
                Environment.Exit(0);
            }

            PrintScreen();
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref _busy);
            Queue.Add(action);
        }

        private static void MainLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                // An exception from any queued action is printed as a crash and the loop goes on
                // with the next action, where an unhandled exception on Android's main thread ends
                // the app.
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Print("crash: " + ((exception as TargetInvocationException)?.InnerException ?? exception).Message);
                }
                finally
                {
                    Done();
                }
            }
        }

        private static void Done()
        {
            _lastWork = Environment.TickCount64;
            Interlocked.Decrement(ref _busy);
        }

        // Work off the main thread that the phone waits for before it prints the screen.
        private static void Background(Func<Task> work)
        {
            Interlocked.Increment(ref _busy);
            Task.Run(async () =>
            {
                try
                {
                    await work();
                }
                finally
                {
                    Done();
                }
            });
        }

        public static void Print(string text)
        {
            lock (Queue)
                Console.WriteLine(text);
        }

        public static Java.Lang.Object? SystemService(string name) => Services.GetValueOrDefault(name);

        public static void StartActivity(Intent intent, Activity? caller, int requestCode) => Post(() => Launch(intent, caller, requestCode));

        private static void Launch(Intent intent, Activity? caller, int requestCode)
        {
            // An intent with no component class is not resolved to another activity, as Android
            // would do with an implicit intent; it is only printed, and a request code is kept so
            // that the pick command can answer it later.
            if (intent.Component == null)
            {
                Print("leaves the app: " + intent);
                if (requestCode >= 0 && caller != null)
                    _pendingResult = (caller, requestCode);
                return;
            }

            // The existing instance and every activity above it are destroyed and a new instance
            // is created, whatever launch mode the activity declares; Android keeps and reuses the
            // instance of a singleTop activity.
            var cleared = intent.Flags.HasFlag(ActivityFlags.ClearTop) ? Stack.FindIndex(a => a.GetType() == intent.Component) : -1;
            if (cleared >= 0)
            {
                foreach (var old in Stack.Skip(cleared).Reverse().ToList())
                    Remove(old, resumeBelow: false);
            }

            var activity = (Activity)Activator.CreateInstance(intent.Component)!;
            activity.Intent = intent;
            var previous = Top;
            previous?.Perform("pause");
            activity.Perform("create");
            if (activity.IsFinishing)
            {
                activity.Destroyed = true;
                activity.Perform("destroy");
                previous?.Perform("resume");
                return;
            }

            Stack.Add(activity);
            activity.Perform("start");
            activity.Perform("resume");
            if (previous == null)
                return;

            previous.Perform("stop");
            if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                Remove(previous, resumeBelow: false);
        }

        public static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
                return;

            activity.IsFinishing = true;
            Post(() => Remove(activity, resumeBelow: true));
        }

        public static void FinishAll() => Stack.ToList().ForEach(Finish);

        /// <summary>
        /// When the top activity finishes, Android resumes the one below, calling its restart step
        /// first, before the finished one stops and is destroyed; here the finished one is paused,
        /// stopped and destroyed first, and the one below is then started and resumed with no
        /// restart step.
        /// </summary>
        private static void Remove(Activity activity, bool resumeBelow)
        {
            if (activity.Destroyed || !Stack.Contains(activity))
                return;

            var wasTop = activity == Top;
            activity.IsFinishing = true;
            if (wasTop)
                activity.Perform("pause");
            Stack.Remove(activity);
            activity.Perform("stop");
            activity.Destroyed = true;
            activity.Perform("destroy");
            if (wasTop && resumeBelow && Top is { IsFinishing: false } below)
            {
                below.Perform("start");
                below.Perform("resume");
            }
        }

        public static View Inflate(int resource, Context context)
        {
            var name = _layouts.TryGetValue(resource, out var layout) ? layout : throw new InvalidOperationException($"No layout resource {resource}");
            using var stream = _app.GetManifestResourceStream($"layout/{name}.xml")!;
            var view = Build(XDocument.Load(stream).Root!, context);
            view.LayoutName = name;
            return view;
        }

        private static View Build(XElement element, Context context)
        {
            // Only the id, text and hint attributes are read; a tag naming no View type in the
            // stub assembly becomes a plain View, or a ViewGroup when it has children, where
            // Android would create the class the tag names.
            var type = typeof(View).Assembly.GetTypes().FirstOrDefault(t => t.Name == element.Name.LocalName && typeof(View).IsAssignableFrom(t))
                ?? (element.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type)!;
            view.Context = context;
            if (((string?)element.Attribute(AndroidNs + "id"))?.Split('/').Last() is { } id)
                view.Id = _ids[id];
            if (view is TextView text)
            {
                text.Text = (string?)element.Attribute(AndroidNs + "text");
                text.Hint = (string?)element.Attribute(AndroidNs + "hint");
            }

            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Build(child, context));
            return view;
        }

        /// <summary>
        /// Only one dialog is kept: a new one replaces the one shown, where Android can show
        /// several at once.
        /// </summary>
        public static void ShowDialog(AlertDialog dialog)
        {
            _dialog = dialog;
            Print($"dialog: {dialog.Title} {dialog.Message}".TrimEnd());
        }

        // A notification with the id of one still shown replaces it.
        public static void Notify(int id, Notification notification)
        {
            Notifications.RemoveAll(n => n.Id == id);
            Notifications.Add((id, notification));
            Print($"notification: {notification.Title}: {notification.Text}");
        }

        // Fetches a page off the main thread with the cookies for it, following redirects; an attachment goes to the download listener.
        public static void LoadPage(WebView view, string url, Action<string, int> loaded) => Background(async () =>
        {
            try
            {
                for (var redirects = 0; ; redirects++)
                {
                    using var request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Headers.TryAddWithoutValidation("User-Agent", UserAgent);
                    if (CookieManager.Instance.GetCookie(url) is { } cookie)
                        request.Headers.TryAddWithoutValidation("Cookie", cookie);
                    using var response = await Http.SendAsync(request);
                    foreach (var setCookie in response.Headers.TryGetValues("Set-Cookie", out var values) ? values : Array.Empty<string>())
                        CookieManager.Instance.SetCookie(url, setCookie);

                    var status = (int)response.StatusCode;
                    if (status is >= 300 and < 400 && response.Headers.Location is { } location && redirects < 10)
                    {
                        url = new Uri(new Uri(url), location).ToString();
                        continue;
                    }

                    var disposition = response.Content.Headers.TryGetValues("Content-Disposition", out var d) ? string.Join(",", d) : null;
                    if (disposition?.StartsWith("attachment", StringComparison.OrdinalIgnoreCase) == true)
                    {
                        var mimeType = response.Content.Headers.ContentType?.MediaType ?? "";
                        var length = response.Content.Headers.ContentLength ?? -1;
                        Post(() => view.DownloadListener?.OnDownloadStart(url, UserAgent, disposition, mimeType, length));
                    }
                    else
                    {
                        var finalUrl = url;
                        Post(() => loaded(finalUrl, status));
                    }

                    return;
                }
            }
            catch (Exception exception)
            {
                Print($"page failed: {url}: {exception.Message}");
            }
        });

        public static void Download(string url, IEnumerable<KeyValuePair<string, string>> headers, string fileName) => Background(async () =>
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, url);
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                using var response = await Http.SendAsync(request);
                var bytes = await response.Content.ReadAsByteArrayAsync();
                if (!response.IsSuccessStatusCode)
                {
                    Print($"download failed: {url}: {(int)response.StatusCode}");
                    return;
                }

                var path = Path.Combine(Directory.CreateDirectory(Path.Combine(DataDir, Android.OS.Environment.DirectoryDownloads)).FullName, fileName);
                await File.WriteAllBytesAsync(path, bytes);
                Print($"download saved: {Android.OS.Environment.DirectoryDownloads}/{fileName} ({bytes.Length} bytes)");
            }
            catch (Exception exception)
            {
                Print($"download failed: {url}: {exception.Message}");
            }
        });

        private static void Command(string line)
        {
            var words = line.Split(' ', 3);
            var argument = line.Length > words[0].Length ? line[(words[0].Length + 1)..] : "";
            View ViewById() => Top?.FindViewById(_ids.TryGetValue(words[1], out var id) ? id : 0) ?? throw new InvalidOperationException("no view " + words[1]);
            WebView Web() => Stack.Select(a => Find<WebView>(a.Window.DecorView)).LastOrDefault(w => w != null) ?? throw new InvalidOperationException("no web view");

            switch (words[0])
            {
                case "type":
                    var edit = (EditText)ViewById();
                    if (Focused != edit)
                    {
                        Focused?.PerformFocus(false);
                        Focused = edit;
                        edit.PerformFocus(true);
                    }

                    edit.Text = words.Length > 2 ? words[2] : "";
                    break;
                case "tap":
                    var view = ViewById();
                    if (!view.Enabled || view.Visibility != ViewStates.Visible)
                        Print($"tap ignored: {words[1]} is {(view.Enabled ? "hidden" : "disabled")}");
                    else
                        view.PerformClick();
                    break;
                case "choose":
                    Choose(argument);
                    break;
                case "cancel":
                case "back" when _dialog != null:
                    var cancelled = _dialog;
                    _dialog = null;
                    cancelled?.Cancel();
                    break;
                case "back":
                    if (Top is ComponentActivity { OnBackPressedDispatcher.Callbacks: var callbacks } && callbacks.LastOrDefault(c => c.Enabled) is { } callback)
                        callback.HandleOnBackPressed();
                    else
                        Top?.Finish();
                    break;
                case "link":
                    var web = Web();
                    var link = new Uri(new Uri(web.Url ?? argument), argument).ToString();
                    if (link.StartsWith("blob:")) // a download link of the page's own data goes straight to the download listener
                        web.DownloadListener?.OnDownloadStart(link, UserAgent, "", "", -1);
                    else if (!web.Client.ShouldOverrideUrlLoading(web, new WebView.PageRequest(link)))
                        web.LoadUrl(link);
                    break;
                case "upload":
                    var page = Web();
                    page.ChromeClient.OnShowFileChooser(page, new PageFileInput(), new WebChromeClient.FileChooserParams());
                    break;
                case "ask":
                    Web().ChromeClient.OnPermissionRequest(new PermissionRequest(argument.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
                    break;
                case "pick":
                    if (_pendingResult is not { } pending)
                        throw new InvalidOperationException("no activity waits for a result");
                    _pendingResult = null;
                    var picked = argument.Length > 0 ? new Intent { Data = Android.Net.Uri.Parse(new Uri(Path.GetFullPath(argument)).ToString()) } : null;
                    pending.Activity.PerformResult(pending.RequestCode, picked != null ? Result.Ok : Result.Canceled, picked);
                    break;
                case "js":
                    var target = words[1].Split('.', 2);
                    var bridge = Web().Interfaces[target[0]];
                    var method = bridge.GetType().GetMethods().First(m => m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == target[1]);
                    method.Invoke(bridge, (words.Length > 2 ? words[2] : "").Split(' ', method.GetParameters().Length).Cast<object>().ToArray());
                    break;
                case "token":
                    File.WriteAllText(Path.Combine(DataDir, "firebase-token"), FirebaseToken = argument);
                    Messaging().OnNewToken(argument);
                    break;
                case "push":
                    var data = WithExtras(new Intent(), argument.Split(' ')).Extras!;
                    Messaging().OnMessageReceived(new Firebase.Messaging.RemoteMessage(data.KeySet().ToDictionary(k => k, k => data.GetString(k)!)));
                    break;
                case "notification":
                    // The tapped notification is always removed, where Android keeps it after a
                    // tap unless it was built to cancel itself.
                    var tapped = Notifications.Count > 0 ? Notifications[^1].Notification : throw new InvalidOperationException("no notification");
                    Notifications.RemoveAt(Notifications.Count - 1);
                    tapped.ContentIntent?.Send();
                    break;
                case "broadcast":
                    var broadcast = WithExtras(new Intent(words[1]), words.Length > 2 ? words[2].Split(' ') : Array.Empty<string>());
                    foreach (var (receiver, _) in Receivers.Where(r => r.Filter.Actions.Contains(words[1])).ToList())
                        receiver.OnReceive(Application.Context, broadcast);
                    break;
                // No restart step is performed before start, unlike Android, which calls onRestart
                // when a stopped activity comes back.
                case "home": // the home key, then back to the app from the recent apps
                    foreach (var step in new[] { "pause", "stop", "start", "resume" })
                        Top?.Perform(step);
                    break;
                case "screen":
                    break;
                default:
                    Print("unknown command: " + words[0]);
                    break;
            }
        }

        private static void Choose(string label)
        {
            var dialog = _dialog ?? throw new InvalidOperationException("no dialog");
            var index = Array.IndexOf(dialog.Items, label);
            var button = dialog.Buttons.FirstOrDefault(b => b.Label == label);
            if (index < 0 && button.Handler == null)
                throw new InvalidOperationException("no choice " + label);

            _dialog = null;
            if (index >= 0)
                dialog.ItemHandler?.Invoke(dialog, new DialogClickEventArgs(index));
            else
                button.Handler(dialog, new DialogClickEventArgs(button.Which));
        }

        private static Firebase.Messaging.FirebaseMessagingService Messaging() => _messaging ??= (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(
            _app.GetTypes().First(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t)))!;

        private static T? Find<T>(View view) where T : View
            => view as T ?? (view as ViewGroup)?.Children.Select(Find<T>).FirstOrDefault(v => v != null);

        private static void PrintScreen()
        {
            var screen = new StringBuilder($"== screen: {Top?.GetType().Name} ==\n");
            if (Top != null)
                Describe(Top.Window.DecorView, screen);
            if (_dialog is { } dialog)
            {
                screen.Append($"dialog: {dialog.Title}\n");
                if (dialog.Message != null)
                    screen.Append($"  {dialog.Message}\n");
                if (dialog.Items.Length > 0)
                    screen.Append($"  items: {string.Join(" | ", dialog.Items)}\n");
                screen.Append($"  buttons: {string.Join(" ", dialog.Buttons.Select(b => $"[{b.Label}]"))}\n");
            }

            Print(screen.Append("== end ==").ToString());
        }

        private static void Describe(View view, StringBuilder screen)
        {
            var name = view.Id != -1 ? _ids.FirstOrDefault(i => i.Value == view.Id).Key : view.LayoutName;
            if (name != null)
            {
                screen.Append($"{name}: {view.GetType().Name}");
                if (view is TextView text)
                    screen.Append($" \"{text.Text}\"");
                if (view is WebView web)
                    screen.Append($" {web.Url}");
                if (!view.Enabled)
                    screen.Append(" disabled");
                if (view.Visibility != ViewStates.Visible)
                    screen.Append(" " + view.Visibility.ToString().ToLowerInvariant());
                screen.Append('\n');
            }

            foreach (var child in (view as ViewGroup)?.Children ?? new List<View>())
                Describe(child, screen);
        }

        private class PageFileInput : Java.Lang.Object, IValueCallback
        {
            public void OnReceiveValue(Java.Lang.Object? value) => Print("page file input got: " + (value?.ToString() ?? "nothing"));
        }

        private class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object? state) => Phone.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object? state)
            {
                if (OnMainThread)
                    d(state);
                else
                    base.Send(d, state);
            }
        }

        // Counts the HTTP requests in flight, so that the phone waits for the answers before it prints the screen.
        private class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object?> value)
            {
                if (value.Key.EndsWith("HttpRequestOut.Start"))
                    Interlocked.Increment(ref _busy);
                else if (value.Key.EndsWith("HttpRequestOut.Stop"))
                    Done();
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }
}
