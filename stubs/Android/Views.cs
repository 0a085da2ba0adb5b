// Stand-in for the Android platform (.NET for Android can't be had here): views, widgets, the layout
// inflater (which builds views from the app's Resources/layout files) and toasts.
using Android.Content;
using Android.OS;
using AndroidPhone;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum SoftInput
    {
        StateHidden = 2,
        AdjustResize = 16
    }

    public class View : Java.Lang.Object
    {
        public int Id { get; set; } = -1;

        public Context? Context { get; internal set; }

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public string? ContentDescription { get; set; }

        public int BackgroundResource { get; private set; }

        /// <summary>
        /// Always null, even for an attached view; on Android a view in a window returns that
        /// window's token.
        /// </summary>
        public IBinder? WindowToken => null;

        // The layout a view is the root of, for the phone's screen.
        internal string? LayoutName { get; set; }

        public event EventHandler? Click;

        public event EventHandler<FocusChangeEventArgs>? FocusChange;

        public void SetBackgroundResource(int resid) => BackgroundResource = resid;

        public bool Post(Action action)
        {
            Phone.Post(action);
            return true;
        }

        public virtual View? FindViewById(int id) => Id == id ? this : null;

        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);

        internal void PerformFocus(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        public List<View> Children { get; } = new();

        public void AddView(View child) => Children.Add(child);

        public void AddView(View child, LayoutParams layoutParams) => AddView(child);

        public override View? FindViewById(int id) => base.FindViewById(id) ?? Children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            public LayoutParams(int width, int height)
            {
            }
        }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new ViewGroup { Children = { new Android.Widget.FrameLayout { Id = Android.Resource.Id.Content } } };
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context _context;

        private LayoutInflater(Context context) => _context = context;

        public static LayoutInflater From(Context context) => new(context);

        public View Inflate(int resource, ViewGroup? root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup? root, bool attachToRoot)
        {
            var view = Phone.Inflate(resource, _context);
            if (attachToRoot)
                root!.AddView(view);
            return view;
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0
    }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder? windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class FrameLayout : ViewGroup
    {
    }

    public class LinearLayout : ViewGroup
    {
    }

    public class ProgressBar : View
    {
    }

    public class TextView : View
    {
        private string? _text;

        public string? Text
        {
            get => _text;
            set
            {
                // Setting the same text again raises no events here, whereas Android's TextView
                // notifies its text watchers on every assignment.
                if (_text == value)
                    return;

                _text = value;
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
                AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs());
            }
        }

        public string? Hint { get; set; }

        public event EventHandler<Android.Text.TextChangedEventArgs>? TextChanged;

        public event EventHandler<Android.Text.AfterTextChangedEventArgs>? AfterTextChanged;
    }

    public class EditText : TextView
    {
        public bool SelectAllOnFocus { get; private set; }

        public void SetSelectAllOnFocus(bool selectAllOnFocus) => SelectAllOnFocus = selectAllOnFocus;
    }

    public class Button : TextView
    {
    }

    public class CompoundButton : Button
    {
        /// <summary>
        /// Setting Checked never raises CheckedChange in this stub; Android's CompoundButton fires
        /// it whenever the state changes.
        /// </summary>
        public bool Checked { get; set; }

        public event EventHandler? CheckedChange;
    }

    public class SeekBar : View
    {
        public int Progress { get; set; }

        public event EventHandler? ProgressChanged;
    }

    public class RatingBar : View
    {
        public float Rating { get; set; }

        public event EventHandler? RatingBarChange;
    }

    public class RadioGroup : LinearLayout
    {
        public int CheckedRadioButtonId { get; private set; } = -1;

        public event EventHandler<CheckedChangeEventArgs>? CheckedChange;

        public void Check(int id)
        {
            CheckedRadioButtonId = id;
            // Fires even when the id is already checked and touches no radio button; Android skips
            // a repeat check and unchecks the previously checked button.
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) => CheckedId = checkedId;

            public int CheckedId { get; }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text) => _text = text;

        public static Toast MakeText(Context context, string text, ToastLength duration) => new(text);

        public void Show() => Phone.Print("toast: " + _text);
    }
}
