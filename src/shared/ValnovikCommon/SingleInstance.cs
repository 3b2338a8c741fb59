using System.IO.Pipes;
using System.Windows.Forms;

namespace Valnovik.Common;

/// <summary>One running copy a user: the first claims a named pipe, a later start knocks on it and ends.</summary>
public sealed class SingleInstance : IDisposable
{
    readonly NamedPipeServerStream _pipe;

    SingleInstance(NamedPipeServerStream pipe) => _pipe = pipe;

    static string PipeName(ProductInfo product) => "Valnovik." + product.Id + "." + Environment.UserName;

    /// <summary>This instance's claim, or null when another one runs (it is asked to come forward).</summary>
    public static SingleInstance? Claim(ProductInfo product)
    {
        try
        {
            using var knock = new NamedPipeClientStream(".", PipeName(product), PipeDirection.Out);
            knock.Connect(300);
            knock.WriteByte(1);
            return null;
        }
        catch (Exception ex) when (ex is TimeoutException or IOException) { /* nobody there: claim it */ }
        return new(new NamedPipeServerStream(PipeName(product), PipeDirection.In, 1));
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
