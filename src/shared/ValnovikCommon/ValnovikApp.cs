using System.Windows.Forms;

namespace Valnovik.Common;

/// <summary>Windows Forms start-up, before the first window.</summary>
public static class ValnovikApp
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
