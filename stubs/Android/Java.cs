// Stand-in for the Android platform (.NET for Android can't be had here): the Java, runtime, Firebase and
// Play services types that the app calls, holding what they are given; the phone runner does the host's part.
using AndroidPhone;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        // The .NET value a converted Java object carries (an array, a string).
        internal object? Value { get; init; }

        public void Dispose()
        {
        }

        public override string ToString() => Value is Array array
            ? string.Join(", ", array.Cast<object>())
            : Value?.ToString() ?? base.ToString()!;

        public static implicit operator Object?(Object[]? value) => value == null ? null : new Object { Value = value };
    }

    public class IllegalArgumentException : System.Exception
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Java.Net
{
    public static class URLDecoder
    {
        public static string Decode(string s, string enc) => System.Uri.UnescapeDataString(s.Replace('+', ' '));
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = Path.GetFullPath(path);

        public string AbsolutePath { get; }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public class Task : Java.Lang.Object
    {
        public bool IsSuccessful { get; init; }

        public Java.Lang.Object? Result { get; init; }

        // Hands the finished task to the listener on the main thread, after the caller's callback.
        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            Phone.Post(() => listener.OnComplete(this));
            return this;
        }
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp InitializeApp(Android.Content.Context context) => new();
    }
}

namespace Firebase.Messaging
{
    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new();

        // Succeeds once Firebase has issued a token (the phone's `token` command).
        public Android.Gms.Tasks.Task GetToken()
        {
            var token = Phone.FirebaseToken;
            return new Android.Gms.Tasks.Task { IsSuccessful = token != null, Result = new Java.Lang.Object { Value = token } };
        }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) => Data = data;

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
