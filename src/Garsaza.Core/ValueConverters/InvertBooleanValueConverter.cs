/*
 * A two-way binding converter that negates a bool in both directions, registered under the binding
 * name "InvertBoolean".
 */
using MvvmCross.Converters;
using System.Globalization;

namespace Garsaza.Core.ValueConverters;

public class InvertBooleanValueConverter : MvxValueConverter<bool, bool>
{
    public const string Name = "InvertBoolean";

    protected override bool Convert(bool value, Type targetType, object parameter, CultureInfo culture)
    {
        return !value;
    }

    protected override bool ConvertBack(bool value, Type targetType, object parameter, CultureInfo culture)
    {
        return !value;
    }
}
