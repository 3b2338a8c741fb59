namespace Valnovik.Common;

/// <summary>A product's folders: settings (roaming), local data and its install folder.</summary>
public sealed record AppPaths(string SettingsDir, string LocalDataDir, string InstallDir)
{
    public static AppPaths ForCurrentUser(ProductInfo product)
    {
        var folders = UserFolders.Current();
        return new(Path.Combine(folders.RoamingAppData, product.Folder),
                   Path.Combine(folders.LocalAppData, product.Folder),
                   Path.Combine(folders.LocalAppData, "Programs", product.Folder));
    }
}
