/*
 * MvvmCross value converter from a bool to a view's visibility, registered under Name. The
 * parameter picks the mapping: with none or true, true gives Visible and false gives Gone; false
 * reverses this; a Parameter instance supplies both states explicitly.
 */
using System;
using System.Globalization;
using Android.Views;
using MvvmCross.Converters;

namespace Garsaza.Droid.ValueConverters
{
    public class BoolToVisibleConverter : MvxValueConverter<bool, ViewStates>
    {
        public const string Name = "BoolToVisible";

        protected override ViewStates Convert(
            bool value,
            Type targetType,
            object parameter,
            CultureInfo culture
        )
        {
            if (parameter == null)
            {
                return ImplementDefaultLogic(value, true);
            }

            if (parameter is bool)
            {
                return ImplementDefaultLogic(value, (bool)parameter);
            }

            // E.g. new Parameter(ViewStates.Visible, ViewStates.Invisible) keeps the layout space
            // when the value is false instead of collapsing it.
            var param = parameter as Parameter;
            if (param != null)
            {
                if (value)
                    return param.ValueForTrue;
                return param.ValueForFalse;
            }

            // Any other parameter type falls back to the forward mapping.
            return ImplementDefaultLogic(value, true);
        }

        private ViewStates ImplementDefaultLogic(bool value, bool isForwardDirection)
        {
            if (isForwardDirection)
            {
                return value ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                return value ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public class Parameter
        {
            public Parameter(ViewStates valueForTrue, ViewStates valueForFalse)
            {
                ValueForTrue = valueForTrue;
                ValueForFalse = valueForFalse;
            }

            public ViewStates ValueForTrue { get; private set; }
            public ViewStates ValueForFalse { get; private set; }
        }
    }
}
