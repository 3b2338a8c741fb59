using Valnovik.Common;
using WinForms = System.Windows.Forms;

namespace RetroPocket;

/// <summary>Entry point: installs itself on first run, keeps a single instance and opens the game window.</summary>
static class Program
{
    internal static readonly ProductInfo Product = new(
        "Retro Pocket",
        "RetroPocket",
        "retro-pocket",
        "1.0.5",
        "",
        "Retro Pocket",
        null
    );
    internal static readonly AppPaths Paths = AppPaths.ForCurrentUser(Product);

    /// <summary>--selftest DIR: run with no installer, drive the real form, write selftest-report.txt
    /// and the pictures into DIR, then close.</summary>
    internal static string? SelfTestDir;
    [STAThread]
    private static int Main(string[] args)
    {
        var i = Array.IndexOf(args, "--selftest");
        // A folder right after "--selftest" is used as given; with no value after the flag, the
        // test writes into RetroPocket-test under the temp folder.
        if (i >= 0) SelfTestDir = i + 1 < args.Length ? args[i + 1] : Path.Combine(Path.GetTempPath(), "RetroPocket-test");
        ValnovikApp.Initialize();
        // A self-test skips installing and the single-instance claim, so it can run beside an open
        // copy, and its exit code is the form's verdict.
        if (SelfTestDir is not null)
        {
            var w = new MainForm();
            WinForms.Application.Run(w);
            return w.ExitCode;
        }

        // When SelfInstall.Run returns false, this run opens no window and exits with 0.
        if (!SelfInstall.Run(Product, args)) return 0;
        using var instance = SingleInstance.Claim(Product);
        // No claim: exit quietly with 0.
        if (instance is null) return 0;

        var window = new MainForm();
        ValnovikTheme.FollowInTitleBar(window);
        instance.BringForwardOnRequest(window, () =>
        {
            if (window.WindowState == WinForms.FormWindowState.Minimized) window.WindowState = WinForms.FormWindowState.Normal;
            window.Activate();
        });
        WinForms.Application.Run(window);
        return 0;
    }
}
