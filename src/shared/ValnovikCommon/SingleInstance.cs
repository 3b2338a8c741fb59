using System.IO.Pipes;
using System.Windows.Forms;

namespace Valnovik.Common;

/// <summary>One running copy a user, over a named pipe.</summary>
public sealed class SingleInstance : IDisposable
{
    readonly NamedPipeServerStream _pipe;

    SingleInstance(NamedPipeServerStream pipe) => _pipe = pipe;

    /// <summary>This copy's claim, or null when another runs (it is asked to come forward).</summary>
    public static SingleInstance? Claim(ProductInfo product)
    {
        var name = "Valnovik." + product.Id + "." + Environment.UserName;
        try
        {
            using var knock = new NamedPipeClientStream(".", name, PipeDirection.Out);
            knock.Connect(300);
            knock.WriteByte(1);
            return null;
        }
        catch (Exception ex) when (ex is TimeoutException or IOException) { /* nobody there */ }
        return new(new NamedPipeServerStream(name, PipeDirection.In, 1));
    }

    /// <summary>Runs the action on the window's UI thread at each later start.</summary>
    public void BringForwardOnRequest(Control window, Action action) => new Thread(() =>
    {
        try
        {
            while (true)
            {
                _pipe.WaitForConnection();
                _pipe.ReadByte();
                _pipe.Disconnect();
                if (window.IsHandleCreated) window.BeginInvoke(action);
            }
        }
        catch (Exception) { /* the pipe closed at exit */ }
    }) { IsBackground = true }.Start();

    public void Dispose() => _pipe.Dispose();
}
