// Stand-in for WebView2's control off Windows (see Core.cs): it paints Chromium's screencast and hands
// the page its size, keys and clicks.
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms;

public sealed class WebView2 : Control
{
    Image? _frame;

    public Color DefaultBackgroundColor { get => BackColor; set => BackColor = value; }
    public CoreWebView2 CoreWebView2 { get; private set; } = null!;

    public async Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
    {
        var core = new CoreWebView2(environment, (await environment.Browser.PagesAsync())[0], this);
        var client = core.Page.Client;
        await core.StartAsync();
        await core.Page.SetViewportAsync(new() { Width = Width, Height = Height });
        client.MessageReceived += (_, e) =>
        {
            if (e.MessageID != "Page.screencastFrame" || IsDisposed) return;
            _ = client.SendAsync("Page.screencastFrameAck", new { sessionId = e.MessageData.GetProperty("sessionId").GetInt32() });
            var frame = Image.FromStream(new MemoryStream(Convert.FromBase64String(e.MessageData.GetProperty("data").GetString()!)));
            BeginInvoke(() =>
            {
                _frame?.Dispose();
                _frame = frame;
                Invalidate();
            });
        };
        await client.SendAsync("Page.startScreencast");
        CoreWebView2 = core;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        if (_frame is not null) e.Graphics.DrawImage(_frame, ClientRectangle);
    }

    protected override void OnSizeChanged(EventArgs e)
    {
        base.OnSizeChanged(e);
        CoreWebView2?.Page.SetViewportAsync(new() { Width = Width, Height = Height });
    }

    protected override bool IsInputKey(Keys keyData) => true;
    protected override void OnKeyDown(KeyEventArgs e) => _ = Key(e.KeyCode) is { } key ? CoreWebView2?.Page.Keyboard.DownAsync(key) : null;
    protected override void OnKeyUp(KeyEventArgs e) => _ = Key(e.KeyCode) is { } key ? CoreWebView2?.Page.Keyboard.UpAsync(key) : null;

    static string? Key(Keys key) => key switch
    {
        >= Keys.Left and <= Keys.Down => "Arrow" + key,
        Keys.Space or Keys.Escape => key.ToString(),
        Keys.Enter => "Enter",
        >= Keys.A and <= Keys.Z => "Key" + key,
        _ => null,
    };

    protected override void OnMouseClick(MouseEventArgs e) => CoreWebView2?.Page.Mouse.ClickAsync(e.X, e.Y);

    /// <summary>Chromium ends with the control.</summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && CoreWebView2?.Environment.Browser.Process is { HasExited: false } browser)
        {
            browser.Kill();
            browser.WaitForExit();
        }
        base.Dispose(disposing);
    }
}
