/*
 * Theme registry mapping names to resource dictionary URIs, with Apply, a FollowSystem switch and
 * a ThemeChanged event carrying the name.
 */
namespace ElviLor.Enc.Presentation;

public interface IThemeService
{
    event EventHandler<string>? ThemeChanged;

    string CurrentTheme { get; }

    IReadOnlyCollection<string> RegisteredThemes { get; }

    bool FollowSystem { get; set; }

    void Register(string name, Uri dictionaryUri);

    void Apply(string name);
}
