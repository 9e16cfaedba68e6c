using System;
using System.Collections.Generic;
using System.Linq;

namespace Schnapp.Services;

internal sealed class Snippet
{
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
    public string Content { get; set; } = "";
    public List<SnippetField> Fields { get; set; } = new();

    public bool HasFields => Fields.Count > 0;

    /// <summary>The non-empty field values, one per line.</summary>
    public string CombinedFieldText =>
        string.Join(Environment.NewLine, Fields.Select(f => f.Value).Where(v => !string.IsNullOrWhiteSpace(v)));
}

internal sealed class SnippetField
{
    public string Label { get; set; } = "";
    public string Value { get; set; } = "";
}
