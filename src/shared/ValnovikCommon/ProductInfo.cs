namespace Valnovik.Common;

/// <summary>Who a program is: its name, install folder, id, version, publisher, shortcut name and website.</summary>
public sealed record ProductInfo(string Name, string Folder, string Id, string Version, string Publisher, string ShortcutName, string? Website);
