using System.IO;
using System.Windows.Forms;

namespace torneTec.EIF.Tools
{
  public static class OnlineHelp
  {
    /// <summary>
    /// Opens the help page shipped beside the program. Under Mono the viewer is the program named
    /// by MONO_HELP_VIEWER.
    /// </summary>
    public static void OpenContentsHelp(Control parent)
    {
      Help.ShowHelp(parent, Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Help", "EIF.html"));
    }
  }
}
