/*
 * Holds the current UI language code and the matching string set, which SetLanguage updates
 * together.
 */
namespace IxmeTo.Services;

public sealed class LocalizationService
{
    public const string Turkish = "tr";
    public const string English = "en";

    private string _language = Turkish;

    public UiStrings Strings { get; private set; } = UiStrings.Tr;

    public string Language => _language;

    public void SetLanguage(string language)
    {
        _language = NormalizeLanguage(language);
        Strings = _language == English ? UiStrings.En : UiStrings.Tr;
    }

    /// <summary>
    /// any value other than "en" in any letter case, null included, falls back to Turkish.
    /// </summary>
    public static string NormalizeLanguage(string language)
    {
        return string.Equals(language, English, StringComparison.OrdinalIgnoreCase)
            ? English
            : Turkish;
    }
}
