using System;
using System.IO;
using Schnapp.Services;
using Xunit;

namespace Schnapp.Tests;

/// <summary>Settings and snippets share the program's folder, pointed here at a fresh temporary one.</summary>
public sealed class StorageTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "screenshottool-tests-" + Guid.NewGuid().ToString("N"));

    public StorageTests() => SettingsService.Folder = _folder;

    public void Dispose()
    {
        if (Directory.Exists(_folder)) Directory.Delete(_folder, recursive: true);
    }

    [Fact]
    public void SavedSettingsLoadWithEveryValue()
    {
        SettingsService.Save(new AppSettings
        {
            Modifiers = "Alt",
            Key = "PrintScreen",
            SnippetModifiers = "Control,Alt,Shift",
            SnippetKey = "F9",
            SaveFolder = "/tmp/bilder",
            AutoCopyToClipboard = true,
            AutoSaveToFolder = true
        });

        var loaded = SettingsService.Load();

        Assert.Equal("Alt", loaded.Modifiers);
        Assert.Equal("PrintScreen", loaded.Key);
        Assert.Equal("Control,Alt,Shift", loaded.SnippetModifiers);
        Assert.Equal("F9", loaded.SnippetKey);
        Assert.Equal("/tmp/bilder", loaded.SaveFolder);
        Assert.True(loaded.AutoCopyToClipboard);
        Assert.True(loaded.AutoSaveToFolder);
    }

    [Fact]
    public void LoadingWithoutFileGivesDefaults()
    {
        var loaded = SettingsService.Load();

        Assert.Equal("Control,Shift", loaded.Modifiers);
        Assert.Equal("S", loaded.Key);
        Assert.NotEqual((loaded.Modifiers, loaded.Key), (loaded.SnippetModifiers, loaded.SnippetKey));
        Assert.EndsWith("Screenshots", loaded.SaveFolder);
        Assert.False(loaded.AutoCopyToClipboard);
        Assert.False(loaded.AutoSaveToFolder);
    }

    [Fact]
    public void SnippetsFileLoadsSnippetsAndFields()
    {
        Directory.CreateDirectory(_folder);
        File.WriteAllText(SnippetService.FilePath, """
            [
              { "Name": "Gruß", "Category": "Mail", "Content": "Viele Grüße" },
              { "Name": "Adresse", "Category": "Kontakt", "Fields": [
                  { "Label": "Straße", "Value": "Hauptstraße 1" },
                  { "Label": "Zusatz", "Value": " " },
                  { "Label": "Ort", "Value": "12345 Berlin" } ] }
            ]
            """);

        var snippets = SnippetService.Load();

        Assert.Equal(2, snippets.Count);
        Assert.Equal(("Gruß", "Mail", "Viele Grüße"), (snippets[0].Name, snippets[0].Category, snippets[0].Content));
        Assert.False(snippets[0].HasFields);
        Assert.True(snippets[1].HasFields);
        Assert.Equal(3, snippets[1].Fields.Count);
        Assert.Equal("Ort", snippets[1].Fields[2].Label);
        Assert.Equal("Hauptstraße 1" + Environment.NewLine + "12345 Berlin", snippets[1].CombinedFieldText);
    }

    [Fact]
    public void LoadingWithoutSnippetsFileGivesEmptyList()
    {
        Assert.Empty(SnippetService.Load());
    }

    [Fact]
    public void EnsureFileCreatesAnEmptyListThatLoads()
    {
        SnippetService.EnsureFile();

        Assert.True(File.Exists(SnippetService.FilePath));
        Assert.Empty(SnippetService.Load());
    }
}
