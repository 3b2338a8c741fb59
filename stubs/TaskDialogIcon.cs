// Stand-in for System.Windows.Forms.TaskDialogIcon (.NET 5+), which .NET Framework and Mono lack.
namespace System.Windows.Forms;

public sealed class TaskDialogIcon
{
    public static readonly TaskDialogIcon Warning = new();
}
