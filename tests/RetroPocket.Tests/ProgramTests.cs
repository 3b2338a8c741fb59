using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace RetroPocket.Tests;

public sealed class ProgramTests
{
    static readonly string Built = AppContext.BaseDirectory, Folder = Path.GetTempPath() + Guid.NewGuid();

    static bool Ran(string args, int seconds)
    {
        var start = new ProcessStartInfo("mono", args) { UseShellExecute = false };
        start.EnvironmentVariables["HOME"] = Folder;
        var run = Process.Start(start)!;
        return run.WaitForExit(seconds * 1000) && run.ExitCode == 0;
    }

    [Fact]
    public void AFirstRunInstallsItselfAndALaterStartOnlyKnocks()
    {
        var installed = Folder + "/.local/share/Programs/RetroPocket/RetroPocket.exe";
        try
        {
            Assert.True(Ran(Built + "/RetroPocket.exe", 60));
            Assert.True(File.Exists(installed) && File.Exists(Folder + "/Desktop/Retro Pocket.url"));
            // The installed copy's window makes its browser profile on start-up.
            for (var i = 0; i < 300 && !Directory.Exists(Folder + "/.local/share/RetroPocket/WebView2"); i++) Thread.Sleep(100);
            Assert.True(Ran(installed, 10));
        }
        finally { Process.Start("pkill", "-f " + Folder)!.WaitForExit(); }
    }

    /// <summary>A MainForm on this thread, with the job tried on its page until it goes through.</summary>
    static string InWindow(Func<CoreWebView2, Task<string>> job)
    {
        var window = new MainForm();
        var result = "";
        window.Shown += async (_, _) =>
        {
            while (result == "")
                try { result = await job(((WebView2)window.Controls[0]).CoreWebView2); }
                catch (Exception) { await Task.Delay(100); }  // no page yet
            window.Close();
        };
        Application.Run(window);
        return result;
    }

    [Fact]
    public void ASaveFromThePageIsHandedToTheNextWindow()
    {
        var best = (Environment.TickCount & 0xFFFF).ToString();
        var store = "{\"river\":" + best + "}";
        var file = Path.Combine(Program.Paths.SettingsDir, "store.json");
        var handed = "";
        // One UI thread, as in the program: Mono posts every await to the first.
        var ui = new Thread(() =>
        {
            InWindow(async page =>
            {
                await page.ExecuteScriptAsync($"chrome.webview.postMessage(JSON.stringify({{ type: 'save', payload: '{store}' }}))");
                while (!File.Exists(file) || File.ReadAllText(file) != store) await Task.Delay(100);
                return "saved";
            });
            handed = InWindow(page => page.ExecuteScriptAsync("window.__retroStore.river"));
        });
        ui.SetApartmentState(ApartmentState.STA);
        ui.Start();
        Assert.True(ui.Join(TimeSpan.FromMinutes(2)));
        Assert.Equal(best, handed);
    }

    [Fact]
    public void TheSelfTestPassesAndTakesItsPictures()
    {
        Assert.True(Ran($"{Built}/RetroPocket.exe --selftest {Folder}/selftest", 120));
        var report = File.ReadAllText(Folder + "/selftest/selftest-report.txt");
        Assert.True(report.Contains("RETRO-SELFTEST ALL PASS") && report.Contains("PASS full screen"), report);
        Assert.Equal(4, Directory.GetFiles(Folder + "/selftest", "*.png").Length);
    }
}
