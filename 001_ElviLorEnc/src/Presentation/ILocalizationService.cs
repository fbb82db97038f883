/*
 * Observable localization contract: a settable Culture, a CultureChanged event, string lookup by
 * key through a method or indexer, and pluggable string providers.
 */
using System.ComponentModel;
using System.Globalization;

namespace ElviLor.Enc.Presentation;

public interface ILocalizationService : INotifyPropertyChanged
{
    CultureInfo Culture { get; set; }

    /// <summary>
    /// Occurs when the culture is changed
    /// </summary>
    event EventHandler? CultureChanged;

    string GetString(string key);

    public string this[string key] { get; }

    void AddProvider(ILocalizedStringProvider provider);
}
