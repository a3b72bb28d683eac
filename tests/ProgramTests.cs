/*
 * Checks the started window, the Help menu's About, Debug Flags and Contents items, and F1, on the
 * window that all tests share. ExitTests then closes that window, which ends the program, so the
 * collection orderer runs it after every other collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using torneTec.EIF.Datamanager;
using torneTec.EIF.GUI.Base;
using Xunit;

namespace torneTec.EIF.Tests
{
  public class ProgramTests
  {
    [Fact]
    public void StartShowsMenusPanesAndStartedMessage()
    {
      MainGUI gui = Gui.Window;
      Assert.Equal(new[] { "File", "View", "Export", "Help" }, Gui.Run(gui, () => gui.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text.Replace("&", "")).ToArray()));
      Assert.Equal("Messages", Gui.Run(gui, () => Gui.Field<TabControl>(gui, "tabControlBottom").TabPages[0].Text));
      Assert.Contains("Info GUI.Base: Application started!", Gui.Log(gui));
    }

    [Fact]
    public void AboutShowsNameAndVersionAndOkCloses()
    {
      MainGUI gui = Gui.Window;
      // Click returns at once because About opens a modal box; Press then waits for the click to
      // finish.
      IAsyncResult click = Gui.Click(gui, "Help", "About...");
      AboutBox about = Gui.Dialog<AboutBox>();
      Assert.Equal("ECU Interface Manager|Version 1.0.0.0", Gui.Run(about, () => string.Join("|", about.Controls.OfType<Label>().Select(l => l.Text))));
      Gui.Press(about, "OK", click);
    }

    /// <summary>
    /// A flag set in the dialog is shown when it reopens, and GUI.Library reports its commands as
    /// Debug messages only while its flag is set.
    /// </summary>
    [Fact]
    public void DebugFlagsAreKeptAndGateDebugMessages()
    {
      // Empties the flags and takes the log so far, so that only lines written after it, by this
      // test's Open, are searched for Debug.
      Gui.Field<Container>(Gui.Library(), "flags").Set("DebugFlags", new List<string>());
      string before = Gui.Log(Gui.Window);
      MainGUI gui = Gui.Open();
      Assert.DoesNotContain(" Debug ", Gui.Log(gui).Substring(before.Length));

      IAsyncResult click = Gui.Click(gui, "Help", "Debug Flags...");
      SetDebugFlags dialog = Gui.Dialog<SetDebugFlags>();
      Gui.Run(dialog, () => dialog.Controls.OfType<TextBox>().First().Text = "GUI.Library, Other");
      Gui.Press(dialog, "OK", click);
      click = Gui.Click(gui, "Help", "Debug Flags...");
      dialog = Gui.Dialog<SetDebugFlags>();
      Assert.Equal("GUI.Library, Other", Gui.Run(dialog, () => dialog.Controls.OfType<TextBox>().First().Text));
      Gui.Press(dialog, "Cancel", click);

      // With the flag kept, reopening now reports OpenProject as a Debug message.
      Gui.Open();
      Assert.Contains("Debug GUI.Library: OpenProject " + Gui.Example, Gui.Log(gui));
    }

    [Fact]
    public void ContentsAndF1StartTheHelpViewerWithTheShippedPage()
    {
      string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      Directory.CreateDirectory(folder);
      string viewer = Path.Combine(folder, "viewer.sh");
      // The script, set as MONO_HELP_VIEWER below, appends its first argument to the file "opened"
      // in the temp folder, one line per start.
      File.WriteAllText(viewer, "#!/bin/sh\necho \"$1\" >> \"" + folder + "/opened\"\n");
      Process.Start("chmod", "+x " + viewer).WaitForExit();
      Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
      MainGUI gui = Gui.Window;

      Gui.Click(gui, "Help", "Contents");
      Gui.Run(gui, () => Gui.Call(gui, "ProcessCmdKey", new Message(), Keys.F1));
      string opened = Path.Combine(folder, "opened");
      // The two lines come from the menu and from F1; Distinct().Single() then requires both to
      // name the same page, which must exist on disk.
      Gui.Wait(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2);
      string page = File.ReadAllLines(opened).Distinct().Single();
      Assert.EndsWith("Help/EIF.html", page);
      Assert.True(File.Exists(page));
    }
  }

  public class ExitTests
  {
    [Fact]
    public void ClosingWritesTheSessionMessagesToTheLog()
    {
      MainGUI gui = Gui.Open();
      // Deleted first, so the wait below sees the file that closing writes.
      File.Delete("EIF.log");
      // The program ends itself a second after closing; the test host must go on.
      gui.FormClosed += delegate { Gui.Field<System.Timers.Timer>(gui, "exitTimer").Stop(); };
      Gui.Run(gui, () => gui.Close());
      Gui.Wait(() => File.Exists("EIF.log"));
      Assert.Contains("Info GUI.Base: Application started!", File.ReadAllText("EIF.log"));
    }
  }
}
