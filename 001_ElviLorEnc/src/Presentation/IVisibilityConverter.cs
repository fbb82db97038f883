/*
 * Value converter carrying two settable Visibility values, TrueValue and FalseValue.
 */
namespace ElviLor.Enc.Presentation {
    using System.Windows;
    using System.Windows.Data;

    public interface IVisibilityConverter : IValueConverter {
        Visibility TrueValue { get; set; }
        Visibility FalseValue { get; set; }
    }
}
