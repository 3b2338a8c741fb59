using System.Diagnostics;
using System.Windows.Forms;

namespace Valnovik.Common;

/// <summary>Installs a program on its first run.</summary>
public static class SelfInstall
{
    /// <summary>True when this is the installed copy; false when the caller should exit.</summary>
    public static bool Run(ProductInfo product, string[] args)
    {
        var exe = Application.ExecutablePath;
        var from = Path.GetDirectoryName(exe)!;
        var to = AppPaths.ForCurrentUser(product).InstallDir;
        if (string.Equals(Path.GetFullPath(from), Path.GetFullPath(to), StringComparison.OrdinalIgnoreCase)) return true;

        foreach (var file in Directory.GetFiles(from, "*.dll", SearchOption.AllDirectories).Concat(Directory.GetFiles(from, Path.GetFileNameWithoutExtension(exe) + "*")))
        {
            var copy = to + file.Substring(from.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy, overwrite: true);
        }
        var installed = Path.Combine(to, Path.GetFileName(exe));

        var folders = UserFolders.Current();
        foreach (var dir in new[] { folders.StartMenuPrograms, folders.Desktop }.Where(d => d != ""))
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, product.ShortcutName + ".url"), $"[InternetShortcut]\r\nURL={new Uri(installed).AbsoluteUri}\r\n");
        }

        Process.Start(new ProcessStartInfo(installed, string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false });
        return false;
    }
}
