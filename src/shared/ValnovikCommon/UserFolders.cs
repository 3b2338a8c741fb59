namespace Valnovik.Common;

/// <summary>The user folders the installer reads: Local Application Data, Roaming,
/// the Start Menu Programs folder and the Desktop.</summary>
public sealed record UserFolders(string LocalAppData, string RoamingAppData, string StartMenuPrograms = "", string Desktop = "")
{
    /// <summary>
    /// DoNotVerify returns each path without checking that the folder exists; a folder the system
    /// cannot resolve comes back as "".
    /// </summary>
    public static UserFolders Current() => new(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        Environment.GetFolderPath(Environment.SpecialFolder.Programs, Environment.SpecialFolderOption.DoNotVerify),
        Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolderOption.DoNotVerify));
}
