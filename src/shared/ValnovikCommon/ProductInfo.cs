namespace Valnovik.Common;

/// <summary>What a program is called and where it goes.</summary>
public sealed record ProductInfo(string Name, string Folder, string Id, string Version, string Publisher, string ShortcutName, string? Website);
