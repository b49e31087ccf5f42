/*
 * Holds the app's theme and language choices. The service reads them once at construction and
 * writes them back only when Save is called.
 */
using System.Text.Json;

namespace IxmeTo.Services;

public sealed class AppSettings
{
    public string Theme { get; set; } = "Light";
    public string Language { get; set; } = LocalizationService.Turkish;
}

/// <summary>
/// Keeps AppSettings as JSON under the user's application-data folder.
/// </summary>
public sealed class SettingsService
{
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "IxmeTo", "settings.json");

    public AppSettings Current { get; }

    public SettingsService()
    {
        // A missing, unreadable or malformed file, or JSON null, falls back to the defaults: the
        // Light theme and LocalizationService.Turkish.
        try { Current = JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath)) ?? new(); }
        catch { Current = new(); }
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(Current));
    }
}
