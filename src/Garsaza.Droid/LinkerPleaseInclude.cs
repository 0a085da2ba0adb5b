/*
 * Gives the Android linker static references to members that MvvmCross reaches by reflection at
 * run time. These include widget events and properties used by data binding, collection and
 * property change events, and console members. They also include the constructors of MvvmCross
 * services. Preserve with AllMembers keeps every method here, and each method body touches the
 * members it names, so those members are kept through linking as well.
 */
using System;
using Android.Widget;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Webkit;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Newtonsoft.Json;
using Android.Gms.Tasks;
using Console = System.Console;
using Microsoft.Extensions.Logging;
using Garsaza.Droid.Utilities;
using Garsaza.Core;

namespace Garsaza.Droid
{
    /// <summary>
    /// AllMembers keeps each method of the class, which in turn keeps every type and member its
    /// body refers to.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class LinkerPleaseInclude
    {
        public void Include(Button button)
        {
            // Subscribing to Click and both reading and writing Text keeps the event and the
            // property that a binding looks up by name.
            button.Click += (s, e) =>
            {
                button.Text = $"{button.Text}";
            };
        }

        public void Include(View view)
        {
            view.Click += (s, e) =>
            {
                view.ContentDescription = $"{view.ContentDescription}";
            };
        }

        /// <summary>
        /// Keeps AfterTextChanged, which text bindings listen to, together with the Text and Hint
        /// properties.
        /// </summary>
        public void Include(TextView text)
        {
            text.AfterTextChanged += (sender, args) =>
            {
                text.Text = $"{text.Text}";
            };
            text.Hint = $"{text.Hint}";

        }

        /// <summary>
        /// Touching CheckedChange and both sides of Checked keeps them for checkbox and switch
        /// bindings, since CompoundButton is the base of both.
        /// </summary>
        public void Include(CompoundButton cb)
        {
            cb.CheckedChange += (sender, args) =>
            {
                cb.Checked = !cb.Checked;
            };
        }

        public void Include(SeekBar sb)
        {
            sb.ProgressChanged += (sender, args) =>
            {
                sb.Progress = sb.Progress + 1;
            };
        }

        public void Include(RadioGroup radioGroup)
        {
            radioGroup.CheckedChange += (sender, args) =>
            {
                radioGroup.Check(args.CheckedId);
            };
        }

        public void Include(RatingBar ratingBar)
        {
            ratingBar.RatingBarChange += (sender, args) =>
            {
                ratingBar.Rating = 0 + ratingBar.Rating;
            };
        }

        public void Include(Activity act) { act.Title = $"{act.Title}"; }

        /// <summary>
        /// References CanExecuteChanged, CanExecute and Execute, the three ICommand members a
        /// command binding calls.
        /// </summary>
        public void Include(ICommand command)
        {
            command.CanExecuteChanged += (s, e) =>
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            };
        }

        /// <summary>
        /// Reads every property of the event arguments so they remain available to code that
        /// inspects collection changes after linking.
        /// </summary>
        public void Include(INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (s, e) =>
            {
                var test = $"{e.Action}{e.NewItems}{e.NewStartingIndex}{e.OldItems}{e.OldStartingIndex}";
            };
        }

        public void Include(INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) =>
            {
                var test = e.PropertyName;
            };
        }

        /// <summary>
        /// Each of these expression-bodied methods calls a constructor only so that the linker
        /// keeps it.
        /// </summary>
        public void Include(MvxPropertyInjector injector) => new MvxPropertyInjector();

        public void Include(MvxTaskBasedBindingContext context)
        {
            context.Dispose();
            new MvxTaskBasedBindingContext().Dispose();
        }

        public void Include(MvxViewModelViewTypeFinder viewModelViewTypeFinder) => new MvxViewModelViewTypeFinder(null, null);

        /// <summary>
        /// The null arguments are enough here because only the constructor references matter to the
        /// linker.
        /// </summary>
        public void Include(MvxNavigationService service, IMvxViewModelLoader loader, IMvxViewDispatcher viewDispatcher)
        {
            new MvxNavigationService(null, viewDispatcher, Mvx.IoCProvider);
            new MvxAppStart<MvxNullViewModel>(null, null);
        }

        /// <summary>
        /// Keeps Console.Write, WriteLine, the ForegroundColor getter and setter, and the colour
        /// values assigned here.
        /// </summary>
        public void Include(ConsoleColor color)
        {
            Console.Write("");
            Console.WriteLine("");
            var t = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Red;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.ForegroundColor = ConsoleColor.White;
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.ForegroundColor = ConsoleColor.DarkGray;
        }

        public void Include(MvxSettings settings) => new MvxSettings();

        public void Include(MvxStringToTypeParser parser) => new MvxStringToTypeParser();

        public void Include(MvxViewModelLoader loader) => new MvxViewModelLoader(null);

        public void Include(MvxViewModelViewLookupBuilder builder) => new MvxViewModelViewLookupBuilder();

        public void Include(MvxCommandCollectionBuilder builder) => new MvxCommandCollectionBuilder();

        public void Include(MvxStringDictionaryNavigationSerializer serializer) => new MvxStringDictionaryNavigationSerializer();

        public void Include(MvxChildViewModelCache cache) => new MvxChildViewModelCache();
    }
}
