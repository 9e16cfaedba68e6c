using System;
using System.IO;

namespace Schnapp.Services;

/// <summary>
/// Modifiers are the names of Interop.ModifierKeys joined by commas in the order Control, Alt,
/// Shift; keys are WPF Key names.
/// </summary>
internal sealed class AppSettings
{
    public string Modifiers { get; set; } = "Control,Shift";
    public string Key { get; set; } = "S";
    public string SnippetModifiers { get; set; } = "Control,Shift";
    public string SnippetKey { get; set; } = "B";
    public string SaveFolder { get; set; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Screenshots");
    public bool AutoCopyToClipboard { get; set; }
    public bool AutoSaveToFolder { get; set; }
}
