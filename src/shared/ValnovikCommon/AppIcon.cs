using System.Drawing;
using System.Windows.Forms;

namespace Valnovik.Common;

/// <summary>The icon a window shows: the EXE's own.</summary>
public static class AppIcon
{
    public static Icon? ForWindow() => Icon.ExtractAssociatedIcon(Application.ExecutablePath);
}
