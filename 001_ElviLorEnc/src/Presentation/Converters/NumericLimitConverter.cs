using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ElviLor.Enc.Presentation.Converters;

/// <summary>
/// Keeps a bound numeric value between Minimum and Maximum, in both directions of the binding. Both
/// bounds default to zero, so set them before use.
/// </summary>
public class NumericLimitConverter : MarkupConverterExtension<NumericLimitConverter>
{
    public decimal Minimum { get; set; }

    public decimal Maximum { get; set; }

    public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Sentinel values pass through unchanged so that WPF keeps its normal unset and no-op
        // handling.
        if (value is null || value == DependencyProperty.UnsetValue || value == Binding.DoNothing)
        {
            return value;
        }

        // A database null becomes a plain null and is never clamped.
        if (value == DBNull.Value)
        {
            return null;
        }

        switch (System.Convert.GetTypeCode(value))
        {
            case TypeCode.SByte:
            case TypeCode.Int16:
            case TypeCode.Int32:
            case TypeCode.Int64:
            case TypeCode.Single:
            case TypeCode.Double:
            case TypeCode.Decimal:
            case TypeCode.Byte:
            case TypeCode.UInt16:
            case TypeCode.UInt32:
            case TypeCode.UInt64:
                // The value is clamped as a decimal and converted back to its own type code, so an
                // int stays an int. For example, with a range of 0 to 100, an input of 150 comes
                // back as 100.
                // A float or double that no decimal can hold clamps as decimal's own limit on its
                // side would; NaN lies on neither side and passes through unchanged.
                if (value is float or double && System.Convert.ToDouble(value) is var d && !(Math.Abs(d) < (double)decimal.MaxValue))
                {
                    return double.IsNaN(d) ? value : System.Convert.ChangeType(Clamp(d > 0 ? decimal.MaxValue : decimal.MinValue), System.Convert.GetTypeCode(value), culture);
                }

                return System.Convert.ChangeType(Clamp(value.To<decimal>()), System.Convert.GetTypeCode(value), culture);
        }

        // Non-numeric input such as strings, booleans or dates gives UnsetValue, so the binding
        // falls back to its default.
        return DependencyProperty.UnsetValue;
    }

    public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string text)
        {
            // Text is parsed with the binding culture, so group and decimal separators follow that
            // culture.
            if (!decimal.TryParse(text, NumberStyles.Number, culture, out var result))
            {
                // Unparsable text leaves the source property untouched.
                return Binding.DoNothing;
            }

            // The result takes the source property's type (the underlying one for a Nullable).
            return System.Convert.ChangeType(Clamp(result), Nullable.GetUnderlyingType(targetType) ?? targetType, culture);
        }

        return Convert(value, targetType, parameter, culture);
    }

    /// <summary>
    /// Maximum is checked first, so if Minimum is above Maximum every value ends up at Minimum.
    /// </summary>
    private decimal Clamp(decimal value)
    {
        if (value > Maximum)
        {
            value = Maximum;
        }

        if (value < Minimum)
        {
            value = Minimum;
        }

        return value;
    }
}
