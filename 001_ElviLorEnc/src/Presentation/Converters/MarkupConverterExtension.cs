using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace ElviLor.Enc.Presentation.Converters;

/// <summary>
/// A converter usable as a XAML markup extension. ProvideValue hands back this instance, the one
/// XAML has configured.
/// </summary>
public abstract class MarkupConverterExtension<T> : MarkupExtension, IValueConverter
{
    public override object ProvideValue(IServiceProvider serviceProvider) => this;

    public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

    public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}

public static class ObjectExtensions
{
    public static T To<T>(this object value) => (T)System.Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
}
