using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using torneTec.EIF.GUI.Library;
using torneTec.EIF.GUI.Views;
using torneTec.EIF.Messages;
using torneTec.EIF.GUI.Base;
using torneTec.EIF.Messages.Definitions.Interfaces;
using Xunit;
using Xunit.Abstractions;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("torneTec.EIF.Tests.ExitTestsLast", "EIF.Tests")]

namespace torneTec.EIF.Tests
{
  using Object = torneTec.EIF.Object.Object;

  /// <summary>
  /// Runs the program as its Main joins it, on a thread of its own, and reaches into its window.
  /// </summary>
  internal static class Gui
  {
    public static readonly string Example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "project.xml");
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    private static MainGUI window;
    private static Thread program;

    /// <summary>
    /// The program, started once as its Main joins it with the example project on the command
    /// line, on a thread of its own; the tests share it, as Mono runs one such window reliably.
    /// </summary>
    public static MainGUI Window
    {
      get
      {
        if (window != null)
          return window;
        if (program == null)
        {
          program = new Thread(() => Program.Main(new[] { Example }));
          program.SetApartmentState(ApartmentState.STA);
          program.IsBackground = true;
          program.Start();
        }
        MainGUI gui = null;
        Wait(() => (gui = Forms().OfType<MainGUI>().FirstOrDefault(form => form.IsHandleCreated)) != null);
        // The tests begin once the start has opened the example project.
        List<string> messages = Field<List<string>>(Get<MessagesTool>("torneTec.EIF.Messages"), "messages");
        Wait(() => Run(gui, () => messages.Any(message => message.EndsWith(Example + " opened."))));
        return window = gui;
      }
    }

    /// <summary>
    /// Opens a project in the shared window, which also clears the steps, the filters and the
    /// search buffer that a test before may have left.
    /// </summary>
    public static MainGUI Open(string path = null)
    {
      MainGUI gui = Window;
      Run(gui, () => Library().OpenProject(path ?? Example));
      return gui;
    }

    public static T Get<T>(string objectName) where T : class
    {
      return Object.GetInterface<T>(Object.CreateObject<Object>(objectName));
    }

    public static GuiConfiguration Library()
    {
      return Get<GuiConfiguration>("torneTec.EIF.GuiConfiguration");
    }

    public static TreeView Tree()
    {
      return (TreeView)Get<ConfigurationView>("torneTec.EIF.Views.Configuration").Control;
    }

    /// <summary>
    /// The configuration tree as text, e.g. "Engine(CanIf,Com),Body".
    /// </summary>
    public static string Nodes(MainGUI gui)
    {
      return Run(gui, () => Text(Tree().Nodes));
    }

    private static string Text(TreeNodeCollection nodes)
    {
      return string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? "(" + Text(n.Nodes) + ")" : "")));
    }

    /// <summary>
    /// The element of the first configuration node with that text.
    /// </summary>
    public static XmlElement Node(MainGUI gui, string text)
    {
      return Run(gui, () => (XmlElement)All(Tree().Nodes).First(n => n.Text == text).Tag);
    }

    private static TreeNode[] All(TreeNodeCollection nodes)
    {
      return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes))).ToArray();
    }

    /// <summary>
    /// The element of the Library item with that text, e.g. "CanIf 4.2".
    /// </summary>
    public static XmlElement Module(MainGUI gui, string text)
    {
      ListView list = (ListView)Get<LibraryView>("torneTec.EIF.Views.Library").Control;
      return Run(gui, () => (XmlElement)list.Items.Cast<ListViewItem>().First(i => i.Text == text).Tag);
    }

    public static T Run<T>(Control control, Func<T> func)
    {
      return (T)control.Invoke(func);
    }

    public static void Run(Control control, Action action)
    {
      control.Invoke(action);
    }

    /// <summary>
    /// The session's messages as SaveLogMessages writes them to EIF.log.
    /// </summary>
    public static string Log(MainGUI gui)
    {
      Run(gui, () => Get<IFMessages>("torneTec.EIF.Messages").SaveLogMessages());
      return File.ReadAllText("EIF.log");
    }

    public static void Wait(Func<bool> condition)
    {
      DateTime end = DateTime.Now.AddSeconds(20);
      while (!condition())
      {
        Assert.True(DateTime.Now < end, "timed out");
        Thread.Sleep(50);
      }
    }

    public static T Field<T>(object owner, string name)
    {
      for (Type type = owner.GetType(); type != null; type = type.BaseType)
      {
        FieldInfo field = type.GetField(name, Any);
        if (field != null)
          return (T)field.GetValue(owner);
      }
      throw new MissingFieldException(name);
    }

    public static object Call(object owner, string name, params object[] args)
    {
      for (Type type = owner.GetType(); ; type = type.BaseType)
      {
        MethodInfo method = type.GetMethod(name, Any);
        if (method != null)
          return method.Invoke(owner, args);
      }
    }

    /// <summary>
    /// Clicks a menu item given by its path of texts, e.g. "Help", "About...", without waiting
    /// for what it opens.
    /// </summary>
    public static IAsyncResult Click(MainGUI gui, params string[] path)
    {
      return Later(gui, () =>
      {
        ToolStripItemCollection items = gui.MainMenuStrip.Items;
        ToolStripMenuItem item = null;
        foreach (string text in path)
        {
          item = items.OfType<ToolStripMenuItem>().First(i => i.Text.Replace("&", "") == text);
          items = item.DropDownItems;
        }
        item.PerformClick();
      });
    }

    /// <summary>
    /// Runs action on the window's thread without waiting, e.g. one that opens a dialog.
    /// </summary>
    public static IAsyncResult Later(Control control, Action action)
    {
      return control.BeginInvoke(action);
    }

    /// <summary>
    /// Waits for an open form of type T that match accepts.
    /// </summary>
    public static T Dialog<T>(Func<T, bool> match = null) where T : Form
    {
      T form = null;
      Wait(() => (form = Forms().OfType<T>().FirstOrDefault(f => f.Visible && (match == null || match(f)))) != null);
      return form;
    }

    private static Form[] Forms()
    {
      try
      {
        return Application.OpenForms.Cast<Form>().ToArray();
      }
      catch (InvalidOperationException)
      {
        return new Form[0];
      }
    }

    /// <summary>
    /// Clicks the dialog's button with that text and waits until what opened the dialog is done.
    /// </summary>
    public static void Press(Form form, string buttonText, IAsyncResult opener)
    {
      Run(form, () => form.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == buttonText).PerformClick());
      Assert.True(opener.AsyncWaitHandle.WaitOne(20000), "timed out");
    }
  }

  /// <summary>
  /// Runs ExitTests last: closing the window ends the program that the other tests share.
  /// </summary>
  public class ExitTestsLast : ITestCollectionOrderer
  {
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
    {
      return testCollections.OrderBy(collection => collection.DisplayName.Contains(nameof(ExitTests)));
    }
  }
}
