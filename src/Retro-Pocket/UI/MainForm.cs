using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json.Nodes;
using Valnovik.Common;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using WinForms = System.Windows.Forms;

namespace RetroPocket;

/// <summary>The window: a host for the bundled web games, served over a virtual domain right out of
/// this EXE.</summary>
sealed class MainForm : WinForms.Form
{
    /// <summary>
    /// The request filter, the navigation check and every self-test URL are built from this one
    /// host name.
    /// </summary>
    private const string Host = "retro.valnovik";
    /// <summary>
    /// Extensions missing here are served as application/octet-stream by ReadWeb.
    /// </summary>
    static readonly Dictionary<string, string> WebTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        [".html"] = "text/html; charset=utf-8", [".js"] = "text/javascript; charset=utf-8",
        [".css"] = "text/css; charset=utf-8", [".otf"] = "font/otf",
        [".png"] = "image/png", [".svg"] = "image/svg+xml",
    };

    /// <summary>The saves live in one small file, written only on the page's explicit save
    /// (crash-safe: written whole, then moved).</summary>
    string StoreFile => Path.Combine(Program.Paths.SettingsDir, "store.json");

    readonly WebView2 _web = new() { Dock = WinForms.DockStyle.Fill };
    int _shots;
    bool _full;
    WinForms.FormWindowState _wasState;
    Rectangle _wasBounds;

    /// <summary>
    /// Starts at 1, so a self-test that closes before any report counts as failed, for example with
    /// no WebView2.
    /// </summary>
    internal int ExitCode = 1;

    public MainForm()
    {
        Text = "Retro Pocket";
        AutoScaleMode = WinForms.AutoScaleMode.Dpi;
        AutoScaleDimensions = new SizeF(96, 96);
        ClientSize = new Size(1060, 740);
        MinimumSize = new Size(560, 560);
        // Centered on the screen from the very first frame.
        StartPosition = WinForms.FormStartPosition.CenterScreen;
        Icon = AppIcon.ForWindow();
        BackColor = Color.FromArgb(17, 19, 23);
        _web.DefaultBackgroundColor = BackColor;
        Controls.Add(_web);
        // WebView2 is set up only once the window is shown, so the missing-runtime note has this
        // window as its owner.
        Shown += async (_, _) => await StartAsync();
    }

    async Task StartAsync()
    {
        try
        {
            // In a self-test the browser profile sits in the test folder and leaves the user's own
            // profile alone.
            var data = Path.Combine(Program.SelfTestDir ?? Program.Paths.LocalDataDir, "WebView2");
            Directory.CreateDirectory(data);
            await _web.EnsureCoreWebView2Async(await CoreWebView2Environment.CreateAsync(userDataFolder: data));
        }
        catch (Exception ex) when (ex is WebView2RuntimeNotFoundException or COMException or IOException or UnauthorizedAccessException)
        {
            // A machine without WebView2 gets a note, not a crash.
            ValnovikDialogs.Note(this, "Retro Pocket", "Retro Pocket needs Microsoft Edge WebView2",
                "Windows 10 and 11 normally have it. Install the free WebView2 Runtime from Microsoft " +
                "(search for \"WebView2 Runtime\"), then open Retro Pocket again.", WinForms.TaskDialogIcon.Warning);
            Close();
            return;
        }

        var cw = _web.CoreWebView2;
        cw.Settings.AreDevToolsEnabled = false;
        cw.Settings.IsStatusBarEnabled = false;
        cw.Settings.AreBrowserAcceleratorKeysEnabled = false;
        cw.Settings.IsZoomControlEnabled = false;
        cw.Settings.AreDefaultContextMenusEnabled = false;
        cw.Settings.IsGeneralAutofillEnabled = false;
        cw.Settings.IsSwipeNavigationEnabled = false;

        // The web app can only ever reach its own files: one virtual domain, every request
        // served from the resources embedded in this EXE.
        cw.AddWebResourceRequestedFilter($"https://{Host}/*", CoreWebView2WebResourceContext.All, CoreWebView2WebResourceRequestSourceKinds.All);
        cw.WebResourceRequested += (_, e) =>
        {
            // AbsolutePath drops the query, so "index.html?game=river" still serves index.html.
            var path = new Uri(e.Request.Uri).AbsolutePath;
            var bytes = ReadWeb(path, out var type);
            // Missing files get a plain-text 404; found files are marked no-store, so every load
            // reads the embedded copy.
            e.Response = bytes is null
                ? cw.Environment.CreateWebResourceResponse(new MemoryStream(Encoding.UTF8.GetBytes("Not found")), 404, "Not found", "Content-Type: text/plain")
                : cw.Environment.CreateWebResourceResponse(new MemoryStream(bytes), 200, "OK", $"Content-Type: {type}\nCache-Control: no-store");
        };

        // The page talks back in JSON messages.
        cw.WebMessageReceived += (_, e) =>
        {
            try
            {
                // A message that is not a string, or not a JSON object, never reaches OnMessage.
                if (JsonNode.Parse(e.TryGetWebMessageAsString()) is JsonObject m) OnMessage(m);
            }
            catch (Exception) { /* a bad message from the page is just ignored */ }
        };

        // One window: links that would open a new one, and anything off this page, stay right here.
        cw.NewWindowRequested += (_, e) => e.Handled = true;
        cw.NavigationStarting += (_, e) =>
        {
            if (!e.Uri.StartsWith($"https://{Host}/", StringComparison.OrdinalIgnoreCase)) e.Cancel = true;
        };
        // Dead browser process: bring the page back by itself so no one finds it broken.
        cw.ProcessFailed += (_, _) => cw.Reload();

        // The saves, read into the page before any game code runs; a save message from the page
        // writes them straight back onto that file.
        await cw.AddScriptToExecuteOnDocumentCreatedAsync("window.__retroStore = " + SavedStore() + ";");

        var start = $"https://{Host}/index.html";
        // "?selftest=1" is what switches the page into its self-test.
        cw.Navigate(start + (Program.SelfTestDir is null ? "" : "?selftest=1"));
        _web.Focus();
    }

    string SavedStore()
    {
        // A self-test always starts from empty saves, and OnMessage never writes them back.
        if (Program.SelfTestDir is not null) return "{}";
        // A missing, unreadable or non-object store gives "{}". Only re-serialized JSON is inlined
        // into the page's script.
        try { return (JsonNode.Parse(File.ReadAllText(StoreFile)) as JsonObject)?.ToJsonString() ?? "{}"; }
        catch (Exception) { return "{}"; }
    }

    void OnMessage(JsonObject m)
    {
        var type = (string?)m["type"] ?? "";
        var payload = (string?)m["payload"] ?? "";
        // The payload is stored as sent. If it does not parse to an object, SavedStore ignores it
        // next run.
        if (type == "save" && Program.SelfTestDir is null)
        {
            try
            {
                Directory.CreateDirectory(Program.Paths.SettingsDir);
                // Writing to .tmp and then moving means a crash mid-write leaves the previous
                // store.json whole.
                var tmp = StoreFile + ".tmp";
                // UTF8Encoding(false) writes no byte-order mark.
                File.WriteAllText(tmp, payload, new UTF8Encoding(false));
                File.Move(tmp, StoreFile, overwrite: true);
            }
            catch (Exception) { /* out of disk or access: the save is memory-only this run */ }
        }
        else if (type == "fullscreen") SetFullScreen(payload == "1");
        else if (type == "selftest" && Program.SelfTestDir is not null)
        {
            Directory.CreateDirectory(Program.SelfTestDir);
            File.WriteAllText(Path.Combine(Program.SelfTestDir, "selftest-report.txt"), payload.Replace("\n", "\r\n"));
            // 0 only when the page's report carries this marker; the full-screen check can still
            // set it back to 1.
            ExitCode = payload.Contains("RETRO-SELFTEST ALL PASS") ? 0 : 1;
            // Not awaited: the message handler returns while the pictures are taken.
            _ = PicturesThenQuit();
        }
    }

    void SetFullScreen(bool on)
    {
        // A request for the state already in force only resyncs the page.
        if (on != _full)
        {
            _full = on;
            SuspendLayout();
            if (on)
            {
                // Remember where the window was, then go borderless over the whole screen
                // (unmaximizing first).
                _wasState = WindowState;
                // A maximized or minimized window reports its normal size through RestoreBounds,
                // and that size is restored on exit.
                _wasBounds = WindowState == WinForms.FormWindowState.Normal ? Bounds : RestoreBounds;
                WindowState = WinForms.FormWindowState.Normal;  // maximized windows ignore the new border
                FormBorderStyle = WinForms.FormBorderStyle.None;
                Bounds = WinForms.Screen.FromControl(this).Bounds;
            }
            else
            {
                FormBorderStyle = WinForms.FormBorderStyle.Sizable;
                Bounds = _wasBounds;
                // A window that was minimized before full screen comes back Normal.
                WindowState = _wasState == WinForms.FormWindowState.Maximized ? WinForms.FormWindowState.Maximized : WinForms.FormWindowState.Normal;
            }
            ResumeLayout();
        }
        // Keep the page in step (its Full screen button words).
        _ = _web.CoreWebView2?.ExecuteScriptAsync($"window.__setFullscreen && window.__setFullscreen({(_full ? "true" : "false")})");
    }

    /// <summary>Self-test pictures, taken at the end into the test folder, then a full-screen check
    /// appended to the report, then Close().</summary>
    async Task PicturesThenQuit()
    {
        try
        {
            // Fixed delays give each page time to load and draw; nothing waits on the page itself.
            await Task.Delay(800);
            await Shot("1-home.png");
            _web.CoreWebView2.Navigate($"https://{Host}/index.html?game=river&keys=start");
            await Task.Delay(2500);
            await Shot("2-river-run.png");
            _web.CoreWebView2.Navigate($"https://{Host}/index.html?game=blocks");
            await Task.Delay(1500);
            await Shot("3-blocks-ready.png");
            _web.CoreWebView2.Navigate($"https://{Host}/index.html?game=pinball&keys=full");
            await Task.Delay(2500);
            // ExecuteScriptAsync returns JSON, so the label arrives quoted, or as "null"; Contains
            // still matches inside the quotes.
            var label = await _web.CoreWebView2.ExecuteScriptAsync("document.querySelector('[data-full] .words').textContent");
            var screen = WinForms.Screen.FromControl(this).Bounds;
            // A pass needs all three: no border, bounds exactly the screen's, and the button
            // reading "Exit full screen".
            var full = FormBorderStyle == WinForms.FormBorderStyle.None && Bounds == screen && label.Contains("Exit full screen");
            await Shot("4-pinball-full-screen.png");
            var report = Path.Combine(Program.SelfTestDir!, "selftest-report.txt");
            File.AppendAllText(report, $"\r\n{(full ? "PASS" : "FAIL")} full screen: window {Bounds}, screen {screen}, button says {label}\r\n");
            if (!full) ExitCode = 1;
        }
        catch (Exception) { /* pictures are a bonus: the report and its exit code still stand */ }
        // Close runs even after a failed picture, ending Application.Run so Main returns ExitCode.
        Close();
    }

    async Task Shot(string name)
    {
        using var fs = File.Create(Path.Combine(Program.SelfTestDir!, name));
        await _web.CoreWebView2.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, fs);
        _shots++;
    }

    /// <summary>One file out of the embedded resources ("/index.html" maps to "web/index.html").</summary>
    static byte[]? ReadWeb(string path, out string type)
    {
        // Paths arrive escaped; "%20" becomes a space before the lookup.
        var name = Uri.UnescapeDataString(path).TrimStart('/');
        // The bare root "/" serves index.html.
        if (name.Length == 0) name = "index.html";
        type = WebTypes.TryGetValue(Path.GetExtension(name), out var t) ? t : "application/octet-stream";
        // Any name containing ".." is answered as not found.
        if (name.Contains("..")) return null;
        // The resource must be embedded under exactly "web/" plus this name.
        using var s = typeof(MainForm).Assembly.GetManifestResourceStream("web/" + name);
        if (s is null) return null;
        using var ms = new MemoryStream();
        s.CopyTo(ms);
        return ms.ToArray();
    }
}
