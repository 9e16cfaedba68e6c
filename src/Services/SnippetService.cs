using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Schnapp.Services;

internal static class SnippetService
{
    public static string FilePath => Path.Combine(SettingsService.Folder, "snippets.json");

    public static List<Snippet> Load()
    {
        if (!File.Exists(FilePath)) return new List<Snippet>();
        return JsonSerializer.Deserialize<List<Snippet>>(File.ReadAllText(FilePath), SettingsService.JsonOptions) ?? new List<Snippet>();
    }

    /// <summary>Creates the file as an empty list when it does not exist yet, so it can be opened for editing.</summary>
    public static void EnsureFile()
    {
        if (File.Exists(FilePath)) return;
        Directory.CreateDirectory(SettingsService.Folder);
        File.WriteAllText(FilePath, "[]");
    }
}
