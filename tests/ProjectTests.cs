/*
 * Tests the project side of the shared window: opening from the command line and with Gui.Open,
 * refusing a file that is no project, showing a node's properties, toggling panes from the View
 * menu, and exporting and reopening. The last test drives the progress dialog through
 * IFMessagesProgress from the window's thread, while the dialog's form runs on a thread of its own
 * and is read with Gui.Run on that form. It checks bar values, the five-handle limit, closing on
 * the last release, and two races between threads.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using torneTec.EIF.GUI.Base;
using torneTec.EIF.GUI.Views;
using torneTec.EIF.Messages.Definitions.Interfaces;
using Xunit;

namespace torneTec.EIF.Tests
{
  public class ProjectTests
  {
    private const string ExampleTree = "Engine(CanIf,Com,Rpm),Body(Dcm,DoorState)";

    /// <summary>
    /// The project named on the command line is opened once the window shows.
    /// </summary>
    [Fact]
    public void ProjectOnTheCommandLineFillsThePanes()
    {
      // The opened message must follow on the very next line, with exactly 20 characters before
      // "Info".
      Assert.Matches("Application started!\n.{20}Info GUI.Library: Project " + Regex.Escape(Gui.Example) + " opened.", Gui.Log(Gui.Window));
      MainGUI gui = Gui.Open();
      Assert.Equal(ExampleTree, Gui.Nodes(gui));
      ListView library = (ListView)Gui.Get<LibraryView>("torneTec.EIF.Views.Library").Control;
      Assert.Equal("CanIf 4.2,CanTp 4.2,Com 4.3,Dcm 4.0,NvM 4.1", Gui.Run(gui, () => string.Join(",", library.Items.Cast<ListViewItem>().Select(i => i.Text))));
      Assert.Contains("Info GUI.Library: Project " + Gui.Example + " opened.", Gui.Log(gui));
      // The progress dialog has closed after loading.
      Gui.Wait(() => Gui.Field<Form>(Gui.Get<WaitDialog>("torneTec.EIF.WaitDialog"), "waitDlg") == null);
    }

    [Fact]
    public void FileThatIsNoProjectGivesErrorAndKeepsTheProject()
    {
      MainGUI gui = Gui.Open();
      string path = Path.GetTempFileName();
      // Well-formed XML that isn't a project: the error is logged and the example tree stays.
      File.WriteAllText(path, "<Modules><Module Name=\"X\"/></Modules>");
      Gui.Run(gui, () => Gui.Library().OpenProject(path));
      Assert.Contains("Error GUI.Library: Project " + path + " could not be opened", Gui.Log(gui));
      Assert.Equal(ExampleTree, Gui.Nodes(gui));
    }

    [Fact]
    public void SelectingANodeShowsItsKindAndAttributes()
    {
      MainGUI gui = Gui.Open();
      ListView properties = (ListView)Gui.Get<PropertiesView>("torneTec.EIF.Views.Properties").Control;
      string shown = Gui.Run(gui, () =>
      {
        // Selects DoorState, Body's second child; setting SelectedNode is enough for Properties to
        // fill.
        Gui.Tree().SelectedNode = Gui.Tree().Nodes[1].Nodes[1];
        return string.Join(",", properties.Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text));
      });
      Assert.Equal("Kind=Signal,Name=DoorState,Length=8", shown);
    }

    [Fact]
    public void ViewItemsHideAndShowTheirPanes()
    {
      MainGUI gui = Gui.Open();
      // Each entry pairs a View menu item with the tab control field it toggles, split at the
      // colon.
      foreach (string pane in new[] { "Library:tabControlLeft", "Configuration:tabControlMiddle", "Properties:tabControlRight" })
      {
        string[] parts = pane.Split(':');
        CustomTabCtrl tabs = Gui.Field<CustomTabCtrl>(gui, parts[1]);
        Control page = Gui.Run(gui, () => tabs.GetVisiblePage());
        // Waiting on the click's handle lets the menu action finish before the pane is checked;
        // the second click must bring back the very same page.
        Gui.Click(gui, "View", parts[0]).AsyncWaitHandle.WaitOne();
        Assert.Null(Gui.Run(gui, () => tabs.GetVisiblePage()));
        Gui.Click(gui, "View", parts[0]).AsyncWaitHandle.WaitOne();
        Assert.Same(page, Gui.Run(gui, () => tabs.GetVisiblePage()));
      }
    }

    [Fact]
    public void ExportWritesTheEditedProjectSoThatItOpensAgain()
    {
      MainGUI gui = Gui.Open();
      // NvM 4.1 is dropped into Body so the exported file differs from the example.
      Gui.Run(gui, () => Gui.Library().DropModule(Gui.Node(gui, "Body"), Gui.Module(gui, "NvM 4.1")));
      string path = Path.GetTempFileName();
      Gui.Run(gui, () => Gui.Library().ExportProject(path));

      gui = Gui.Open(path);
      Assert.Equal("Engine(CanIf,Com,Rpm),Body(Dcm,DoorState,NvM)", Gui.Nodes(gui));
      Assert.Equal("4.1", Gui.Node(gui, "NvM").GetAttribute("Version"));
    }

    /// <summary>
    /// A bar per handle; a nested handle of the same thread moves its parent's bar; at most five
    /// handles; the dialog closes when the last handle is released. Driven from the window's
    /// thread, as OpenProject does, which pumps no messages while the dialog's own thread runs.
    /// </summary>
    [Fact]
    public void ProgressDialogNestsHandlesAndKeepsAtMostFive()
    {
      MainGUI gui = Gui.Window;
      WaitDialog waitDialog = Gui.Run(gui, () => Gui.Get<WaitDialog>("torneTec.EIF.WaitDialog"));
      string seen = Gui.Run(gui, () =>
      {
        IFMessagesProgress progress = waitDialog;
        int parent = progress.GetProgressHandle("Parent", 4);
        bool pumped = false;
        // Posted to the window's thread, which is busy running this lambda, so it runs only if a
        // call below pumps messages; the expected "pumped: False" shows none does.
        gui.BeginInvoke(new Action(() => pumped = true));
        progress.AddMessage(parent, 1, null, "step {0}", 1);
        int child = progress.GetProgressHandle("Child", 4);
        progress.AddMessage(child, 2, null, "half way");

        // The dialog's controls carry the handle number at the end of their names.
        Form dialog = Gui.Field<Form>(waitDialog, "waitDlg");
        Func<string, Control> control = name => dialog.Controls.Cast<Control>().First(c => c.Name == name);
        // Read with Run on the dialog, whose form belongs to its own thread.
        string bars = Gui.Run(dialog, () => ((ProgressBar)control("progressBarTask" + parent)).Value + "," +
          ((ProgressBar)control("progressBarTask" + child)).Value + "," + control("labelTask" + child).Text);

        // Three more handles make five in use, so the sixth request gets -1.
        int[] more = Enumerable.Range(0, 3).Select(i => progress.GetProgressHandle("More", 1)).ToArray();
        bars += "," + string.Join(" ", more) + "," + progress.GetProgressHandle("Sixth", 1);
        foreach (int handle in more.Concat(new[] { child }))
          progress.ReleaseProgressHandle(handle);
        bars += ", pumped: " + pumped;
        // The parent is released last, after all others, which closes the dialog, as checked just
        // after.
        progress.ReleaseProgressHandle(parent);
        return bars;
      });
      Assert.Equal("37,50,Child:    half way,2 3 4,-1, pumped: False", seen);
      Assert.Null(Gui.Field<Form>(waitDialog, "waitDlg"));

      // Another thread releases the parents while a child's message walks them.
      Exception walked = Gui.Run(gui, () =>
      {
        IFMessagesProgress progress = waitDialog;
        int[] tasks = Enumerable.Range(0, 3).Select(i => progress.GetProgressHandle("Task", 1)).ToArray();
        Exception error = null;
        Thread message = new Thread(() => { try { progress.AddMessage(tasks[2], 1, null, "last"); } catch (Exception e) { error = e; } });
        // The test holds the third task's sender entry and waits until the message thread blocks,
        // then releases the first two tasks; once the lock is let go, the message must finish
        // without an exception.
        lock (Gui.Field<System.Collections.IList>(waitDialog, "sendersObjs")[2])
        {
          message.Start();
          SpinWait.SpinUntil(() => message.ThreadState == ThreadState.WaitSleepJoin);
          progress.ReleaseProgressHandle(tasks[0]);
          progress.ReleaseProgressHandle(tasks[1]);
        }
        message.Join();
        progress.ReleaseProgressHandle(tasks[2]);
        return error;
      });
      Assert.Null(walked);

      // A handle taken on another thread while Stop closes the window gets a window of its own.
      string reopened = Gui.Run(gui, () =>
      {
        IFMessagesProgress progress = waitDialog;
        int first = progress.GetProgressHandle("First", 1);
        ManualResetEvent held = new ManualResetEvent(false);
        // Keeps the dialog's thread busy for a second once held is set, so the release below meets
        // it occupied while stopping.
        Gui.Field<Form>(waitDialog, "waitDlg").BeginInvoke(new Action(() => { held.Set(); Thread.Sleep(1000); }));
        held.WaitOne();
        int second = -1;
        // The taker asks for a handle as soon as doStop is set, while the window is being closed.
        Thread taker = new Thread(() => { SpinWait.SpinUntil(() => Gui.Field<bool>(waitDialog, "doStop")); second = progress.GetProgressHandle("Second", 1); });
        taker.IsBackground = true;
        taker.Start();
        progress.ReleaseProgressHandle(first);
        bool taken = taker.Join(5000);
        Form shown = Gui.Field<Form>(waitDialog, "waitDlg");
        // "True,True" means the taker got its handle within 5 seconds and the form now in waitDlg
        // holds that handle's bar.
        string result = taken + "," + (shown != null && Gui.Run(shown, () => shown.Controls.ContainsKey("progressBarTask" + second)));
        progress.ReleaseProgressHandle(second);
        return result;
      });
      Assert.Equal("True,True", reopened);
      Assert.Null(Gui.Field<Form>(waitDialog, "waitDlg"));
    }
  }
}
