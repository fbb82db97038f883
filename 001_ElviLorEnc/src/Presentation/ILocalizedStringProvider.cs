/*
 * Source of localized strings looked up by key for a given culture.
 */
using System.Globalization;

namespace ElviLor.Enc.Presentation;

public interface ILocalizedStringProvider
{
    string GetString(string key, CultureInfo culture);
}
