// Stand-in for MvvmCross (not served by the package registry): fluent bindings between a view and its
// view model. A view model property feeds the view through PropertyChanged; a view property feeds the
// view model back through the view's event named <Property>Changed. Without For(), a command binds to
// the view's Click event and anything else to its Text, both ways.
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Converters;

namespace MvvmCross.Binding.BindingContext
{
    public enum MvxBindingMode
    {
        Default,
        OneWay,
        OneWayToSource,
        TwoWay
    }

    public interface IMvxApplicableBinding
    {
        void Apply(object source);
    }

    public class MvxFluentBindingDescriptionSet<TOwner, TSource>
    {
        private readonly Func<TSource> _source;
        private readonly List<IMvxApplicableBinding> _bindings = new();

        public MvxFluentBindingDescriptionSet(Func<TSource> source) => _source = source;

        public MvxFluentBindingDescription<TTarget, TSource> Bind<TTarget>(TTarget target)
        {
            var binding = new MvxFluentBindingDescription<TTarget, TSource>(target);
            _bindings.Add(binding);
            return binding;
        }

        public void Apply()
        {
            foreach (var binding in _bindings)
                binding.Apply(_source()!);
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> : IMvxApplicableBinding
    {
        private readonly TTarget _target;
        private string? _targetProperty;
        private string? _sourceProperty;
        private MvxBindingMode _mode;
        private IMvxValueConverter? _converter;
        private object? _converterParameter;
        private bool _updating;

        public MvxFluentBindingDescription(TTarget target) => _target = target;

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> property)
        {
            _targetProperty = NameOf(property);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> property) => To(NameOf(property));

        public MvxFluentBindingDescription<TTarget, TSource> To(string sourcePropertyName)
        {
            _sourceProperty = sourcePropertyName;
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> OneWay() => Mode(MvxBindingMode.OneWay);

        public MvxFluentBindingDescription<TTarget, TSource> OneWayToSource() => Mode(MvxBindingMode.OneWayToSource);

        public MvxFluentBindingDescription<TTarget, TSource> TwoWay() => Mode(MvxBindingMode.TwoWay);

        public MvxFluentBindingDescription<TTarget, TSource> WithConversion<TConverter>(object? converterParameter = null)
            where TConverter : IMvxValueConverter, new()
        {
            _converter = new TConverter();
            _converterParameter = converterParameter;
            return this;
        }

        private MvxFluentBindingDescription<TTarget, TSource> Mode(MvxBindingMode mode)
        {
            _mode = mode;
            return this;
        }

        public void Apply(object source)
        {
            // A source property that is not found gives null here and a NullReferenceException at
            // its first use, unlike MvvmCross, which logs a binding warning and leaves the view
            // unbound instead of throwing.
            var sourceProperty = source.GetType().GetProperty(_sourceProperty!)!;

            if (_targetProperty == null && typeof(ICommand).IsAssignableFrom(sourceProperty.PropertyType))
            {
                Subscribe("Click", () =>
                {
                    if (sourceProperty.GetValue(source) is ICommand command && command.CanExecute(null))
                        command.Execute(null);
                });
                return;
            }

            var mode = _mode != MvxBindingMode.Default ? _mode
                : _targetProperty == null ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;
            var targetProperty = _target!.GetType().GetProperty(_targetProperty ?? "Text")!;

            if (mode != MvxBindingMode.OneWayToSource)
            {
                void UpdateTarget() => Guarded(() => targetProperty.SetValue(_target,
                    Convert(sourceProperty.GetValue(source), targetProperty.PropertyType, false)));

                UpdateTarget();
                if (source is INotifyPropertyChanged notifying)
                    notifying.PropertyChanged += (_, args) =>
                    {
                        if (args.PropertyName == sourceProperty.Name)
                            UpdateTarget();
                    };
            }

            if (mode != MvxBindingMode.OneWay)
                Subscribe(targetProperty.Name + "Changed", () => Guarded(() => sourceProperty.SetValue(source,
                    Convert(targetProperty.GetValue(_target), sourceProperty.PropertyType, true))));
        }

        private object? Convert(object? value, Type type, bool back)
        {
            if (_converter == null)
                return value;

            return back
                ? _converter.ConvertBack(value, type, _converterParameter, CultureInfo.CurrentUICulture)
                : _converter.Convert(value, type, _converterParameter, CultureInfo.CurrentUICulture);
        }

        // Keeps a two-way binding from echoing its own update back.
        private void Guarded(Action update)
        {
            if (_updating)
                return;

            _updating = true;
            try
            {
                update();
            }
            finally
            {
                _updating = false;
            }
        }

        private void Subscribe(string eventName, Action handler)
        {
            var eventInfo = _target!.GetType().GetEvent(eventName)
                ?? throw new InvalidOperationException($"{_target.GetType().Name} has no event {eventName}");
            var relay = new EventRelay(handler);
            eventInfo.AddEventHandler(_target, Delegate.CreateDelegate(eventInfo.EventHandlerType!, relay, EventRelay.Method));
        }

        private static string NameOf(LambdaExpression expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return ((MemberExpression)body).Member.Name;
        }

        private class EventRelay
        {
            public static readonly MethodInfo Method = typeof(EventRelay).GetMethod(nameof(Handle))!;
            private readonly Action _handler;

            public EventRelay(Action handler) => _handler = handler;

            public void Handle(object? sender, EventArgs args) => _handler();
        }
    }

    public class MvxTaskBasedBindingContext : IDisposable
    {
        /// <summary>
        /// Disposing does nothing in this stub, so bindings set up through Apply stay subscribed to
        /// their view and view model events; MvvmCross's binding context clears its bindings when
        /// it is disposed.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
