using System.Diagnostics;
using Valnovik.Common;
using Xunit;

namespace RetroPocket.Tests;

/// <summary>The program's jobs, one at a time: each starts a window, a browser or a process.</summary>
public sealed class ProgramTests
{
    static readonly string Built = AppContext.BaseDirectory;

    static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "retro-" + Guid.NewGuid().ToString("N"))).FullName;

    static Process Mono(string exe, string args, string home)
    {
        var start = new ProcessStartInfo("mono", $"\"{exe}\" {args}") { UseShellExecute = false };
        start.EnvironmentVariables["HOME"] = home;
        return Process.Start(start)!;
    }

    [Fact]
    public void AFirstRunInstallsItselfThenStartsTheInstalledCopy()
    {
        var home = NewFolder();
        var download = Directory.CreateDirectory(Path.Combine(home, "Downloads")).FullName;
        foreach (var file in Directory.GetFiles(Built)) File.Copy(file, Path.Combine(download, Path.GetFileName(file)));
        try
        {
            var run = Mono(Path.Combine(download, "RetroPocket.exe"), "", home);
            Assert.True(run.WaitForExit(60_000));
            Assert.Equal(0, run.ExitCode);
            Assert.True(File.Exists(Path.Combine(home, ".local/share/Programs/RetroPocket/RetroPocket.exe")));
            Assert.True(File.Exists(Path.Combine(home, "Desktop/Retro Pocket.url")));
            // The installed copy's window makes its browser profile on start-up.
            var started = Path.Combine(home, ".local/share/RetroPocket/WebView2");
            for (var i = 0; i < 300 && !Directory.Exists(started); i++) Thread.Sleep(100);
            Assert.True(Directory.Exists(started));
        }
        finally { Process.Start("pkill", $"-f {home}")!.WaitForExit(); }
    }

    [Fact]
    public void ALaterStartOnlyKnocksOnTheFirst()
    {
        var product = Program.Product with { Id = "retro-pocket-test" };
        using var first = SingleInstance.Claim(product);
        Assert.NotNull(first);
        Assert.Null(SingleInstance.Claim(product));
    }
}
