// Stand-in for the Microsoft.Web.WebView2 package off Windows (its runtime is Windows-only): MainForm's
// members, done by headless Chromium through PuppeteerSharp.
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PuppeteerSharp;

namespace Microsoft.Web.WebView2.Core;

public enum CoreWebView2WebResourceContext { All }
public enum CoreWebView2WebResourceRequestSourceKinds { All }
public enum CoreWebView2CapturePreviewImageFormat { Png }
public sealed class WebView2RuntimeNotFoundException : Exception;
public sealed record CoreWebView2WebResourceRequest(string Uri);
public sealed record CoreWebView2WebResourceResponse(Stream Content, int StatusCode, string Headers);
public sealed record CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest Request) { public CoreWebView2WebResourceResponse? Response; }
public sealed record CoreWebView2WebMessageReceivedEventArgs(string Message) { public string TryGetWebMessageAsString() => Message; }
public sealed record CoreWebView2NewWindowRequestedEventArgs { public bool Handled; }
public sealed record CoreWebView2NavigationStartingEventArgs(string Uri) { public bool Cancel; }
public sealed record CoreWebView2ProcessFailedEventArgs;

/// <summary>Kept as set: headless Chromium shows none of these parts.</summary>
public sealed class CoreWebView2Settings
{
    public bool AreDevToolsEnabled, IsStatusBarEnabled, AreBrowserAcceleratorKeysEnabled, IsZoomControlEnabled,
        AreDefaultContextMenusEnabled, IsGeneralAutofillEnabled, IsSwipeNavigationEnabled;
}

/// <summary>A headless Chromium on its own profile folder.</summary>
public sealed class CoreWebView2Environment
{
    internal IBrowser Browser = null!;

    public static async Task<CoreWebView2Environment> CreateAsync(string? userDataFolder = null)
    {
        var exe = Path.Combine(Environment.GetEnvironmentVariable("WEBVIEW2_BROWSER_EXECUTABLE_FOLDER") ?? "/usr/bin", "chromium");
        if (!File.Exists(exe)) throw new WebView2RuntimeNotFoundException();
        return new() { Browser = await Puppeteer.LaunchAsync(new() { ExecutablePath = exe, UserDataDir = userDataFolder, Args = ["--no-sandbox", "--disable-gpu"] }) };
    }

    public CoreWebView2WebResourceResponse CreateWebResourceResponse(Stream content, int statusCode, string reasonPhrase, string headers) =>
        new(content, statusCode, headers);
}

/// <summary>The page; its events are raised on the control's UI thread.</summary>
public sealed class CoreWebView2(CoreWebView2Environment environment, IPage page, Control ui)
{
    readonly List<Regex> _filters = [];

    internal IPage Page => page;
    public CoreWebView2Settings Settings { get; } = new();
    public CoreWebView2Environment Environment => environment;
    public event EventHandler<CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;
    public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
    public event EventHandler<CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;
    public event EventHandler<CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
    public event EventHandler<CoreWebView2ProcessFailedEventArgs>? ProcessFailed;

    internal async Task StartAsync()
    {
        await page.ExposeFunctionAsync("__webviewPost", (string m) => Raise(WebMessageReceived, new(m)));
        await page.EvaluateExpressionOnNewDocumentAsync("(window.chrome ??= {}).webview = { postMessage: m => __webviewPost(m) };");
        await page.SetRequestInterceptionAsync(true);
        page.Popup += (_, e) => { if (Raise(NewWindowRequested, new()).Handled) _ = e.PopupPage.CloseAsync(); };
        page.Error += (_, _) => Raise(ProcessFailed, new());
        // Navigations may be cancelled, filtered requests answered; the rest go on.
        page.Request += async (_, e) =>
        {
            var request = e.Request;
            try
            {
                if (request.IsNavigationRequest && request.Frame == page.MainFrame && Raise(NavigationStarting, new(request.Url)).Cancel)
                    await request.AbortAsync();
                else if (_filters.Any(f => f.IsMatch(request.Url)) && Raise(WebResourceRequested, new(new(request.Url))).Response is { } response)
                {
                    var body = new MemoryStream();
                    response.Content.CopyTo(body);
                    var headers = response.Headers.Split('\n').Select(h => h.Split([':'], 2)).ToDictionary(h => h[0].Trim(), h => (object)h[1].Trim());
                    await request.RespondAsync(new() { Status = (HttpStatusCode)response.StatusCode, BodyData = body.ToArray(), Headers = headers });
                }
                else await request.ContinueAsync();
            }
            catch (Exception) { /* the page went on */ }
        };
    }

    T Raise<T>(EventHandler<T>? handler, T args)
    {
        if (!ui.IsDisposed) ui.Invoke(() => handler?.Invoke(this, args));
        return args;
    }

    public void Navigate(string uri) => page.GoToAsync(uri);
    public void Reload() => page.ReloadAsync();
    public Task AddScriptToExecuteOnDocumentCreatedAsync(string script) => page.EvaluateExpressionOnNewDocumentAsync(script);

    /// <summary>The result as JSON text, as WebView2 gives it.</summary>
    public Task<string> ExecuteScriptAsync(string script) => page.EvaluateFunctionAsync<string>("s => JSON.stringify((0, eval)(s)) ?? 'null'", script);

    public async Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat format, Stream stream)
    {
        var png = await page.ScreenshotDataAsync();
        await stream.WriteAsync(png, 0, png.Length);
    }

    public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context, CoreWebView2WebResourceRequestSourceKinds kinds) =>
        _filters.Add(new Regex("^" + Regex.Escape(uri).Replace(@"\*", ".*") + "$"));
}
