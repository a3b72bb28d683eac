using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using torneTec.EIF.Datamanager;
using torneTec.EIF.GUI.Base;
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.GUI.Views;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;
using torneTec.EIF.Tools;

namespace torneTec.EIF.GUI.Library
{
  using Object = torneTec.EIF.Object.Object;

  /// <summary>
  /// The GUI library: holds the project, fills the menus and the views, opens and exports the
  /// project, filters the configuration tree and drops Library modules onto it. Each command it
  /// carries out is reported as a Debug message while "GUI.Library" is in the debug flags.
  /// </summary>
  public class GuiConfiguration : IFGUILibrary, IFGUILibrarySetGetObject, IFGUILibrarySetMenu
  {
    private const string Sender = "GUI.Library";
    private const string ProjectFilter = "Project files (*.xml)|*.xml|All files (*.*)|*.*";

    private Container flags;
    private IFMainGUI mainGUI;
    private IFMessages messages;
    private IFUndoRedo undoRedo;
    private TreeView tree;
    private List<ProjectView> views;
    private XmlDocument project = new XmlDocument();
    private bool changed;
    private Regex filter;
    private List<string> hiddenKinds = new List<string>();

    public GuiConfiguration()
    {
      project.LoadXml("<Project><Library/><Configuration/></Project>");
    }

    #region IFGUILibrary

    public void Init(Container handle, Container flags)
    {
      this.flags = flags;
      messages = Object.GetInterface<IFMessages>(handle.Get<Object>("Tool"));
      undoRedo = Object.GetInterface<IFUndoRedo>(Object.CreateObject<Object>("torneTec.EIF.UndoRedoHelper"));
    }

    /// <summary>
    /// Takes the tree of the Configuration view, finds the views among the children of the main
    /// window's object and wires dropping and selecting in the tree.
    /// </summary>
    public void SetConfigurationVisibleTreeCtrl(Control treeCtrl)
    {
      tree = (TreeView)treeCtrl;
      object mainGuiObject = Object.CreateObject<Object>("torneTec.EIF.MainGUI");
      views = Object.GetChildNames(mainGuiObject).Select(name => Object.GetInterface<ProjectView>(mainGuiObject, name)).Where(view => view != null).ToList();
      tree.AllowDrop = true;
      tree.DragOver += delegate(object sender, DragEventArgs e)
      {
        e.Effect = e.Data.GetDataPresent(typeof(XmlElement)) ? DragDropEffects.Copy : DragDropEffects.None;
      };
      tree.DragDrop += delegate(object sender, DragEventArgs e)
      {
        TreeNode target = tree.GetNodeAt(tree.PointToClient(new Point(e.X, e.Y)));
        if (target != null)
          DropModule((XmlElement)target.Tag, (XmlElement)e.Data.GetData(typeof(XmlElement)));
      };
      tree.AfterSelect += delegate { View<PropertiesView>().ShowElement(SelectedElement()); };
      ShowProject();
    }

    public void MainGUIVisible()
    {
      UpdateFilterIcon();
    }

    /// <summary>
    /// The progress dialog shows while the file is read. A file that can't be read as a project
    /// gives an Error message and leaves the project shown as it was.
    /// </summary>
    public void OpenProject(string path)
    {
      mainGUI.ShowWaitCursor(true);
      IFMessagesProgress progress = Object.GetInterface<IFMessagesProgress>(Object.CreateObject<Object>("torneTec.EIF.WaitDialog"));
      int progressHandle = progress.GetProgressHandle("Open Project", 1);
      progress.AddMessage(progressHandle, 1, null, "Reading {0}", path);
      XmlDocument document = new XmlDocument();
      string error = ReadProject(document, path);
      progress.ReleaseProgressHandle(progressHandle);
      if (error != null)
      {
        messages.AddMessage(MessageType.Error, Sender, null, "Project {0} could not be opened: {1}", path, error);
      }
      else
      {
        project = document;
        changed = false;
        filter = null;
        hiddenKinds.Clear();
        undoRedo.Clear();
        mainGUI.ClearFilter();
        mainGUI.ClearSearchBuffer();
        ShowProject();
        messages.AddMessage(MessageType.Info, Sender, null, "Project {0} opened.", path);
        Debug("OpenProject {0}", path);
      }
      mainGUI.ShowWaitCursor(false);
    }

    /// <summary>
    /// Asks whether to exit anyway when the configuration changed since it was opened or exported.
    /// </summary>
    public bool ApplicationExit()
    {
      if (!changed)
        return true;
      return MessageBox.Show("The configuration has changed since it was opened or exported.\nExit anyway?",
        "Exit", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
    }

    /// <summary>
    /// Lists the element kinds of the configuration; OK hides the unchecked kinds with what lies
    /// below them, Cancel changes nothing.
    /// </summary>
    public void OpenFilterDialog()
    {
      using (Form dialog = new Form())
      {
        CheckedListBox kinds = new CheckedListBox();
        kinds.CheckOnClick = true;
        kinds.SetBounds(8, 8, 224, 200);
        foreach (string kind in project.DocumentElement["Configuration"].SelectNodes(".//*").Cast<XmlElement>().Select(element => element.Name).Distinct())
          kinds.Items.Add(kind, !hiddenKinds.Contains(kind));
        Button ok = new Button();
        ok.Text = "OK";
        ok.DialogResult = DialogResult.OK;
        ok.Location = new Point(76, 216);
        Button cancel = new Button();
        cancel.Text = "Cancel";
        cancel.DialogResult = DialogResult.Cancel;
        cancel.Location = new Point(157, 216);
        dialog.Controls.AddRange(new Control[] { kinds, ok, cancel });
        dialog.AcceptButton = ok;
        dialog.CancelButton = cancel;
        dialog.ClientSize = new Size(240, 248);
        dialog.FormBorderStyle = FormBorderStyle.FixedToolWindow;
        dialog.StartPosition = FormStartPosition.CenterParent;
        dialog.Text = "Filter Configuration";
        if (dialog.ShowDialog(tree.FindForm()) != DialogResult.OK)
          return;
        hiddenKinds = kinds.Items.Cast<string>().Where((kind, index) => !kinds.GetItemChecked(index)).ToList();
      }
      RefreshTree();
      Debug("Standard filters set, hidden: {0}", string.Join(", ", hiddenKinds));
    }

    public void SetFilters(string filterText, bool caseSensitive)
    {
      filter = string.IsNullOrEmpty(filterText) ? null : WildcardFilter(filterText, caseSensitive);
      RefreshTree();
      Debug("Wildcard filter set to '{0}', case sensitive: {1}", filterText, caseSensitive);
    }
    #endregion
    #region IFGUILibrarySetGetObject, IFGUILibrarySetMenu

    public void SetParentObject(IFMainGUI parent)
    {
      mainGUI = parent;
    }

    public void SetMenuFile(MenuStrip menuStrip)
    {
      ToolStripMenuItem file = new ToolStripMenuItem("&File");
      file.DropDownItems.Add("&Open Project...", null, delegate { AskForFile(new OpenFileDialog(), OpenProject); });
      file.DropDownItems.Add(new ToolStripSeparator());
      file.DropDownItems.Add("E&xit", null, delegate { menuStrip.FindForm().Close(); });
      menuStrip.Items.Add(file);
    }

    /// <summary>
    /// A check item for each view of the left, middle and right panes: unchecking removes the
    /// view's page, checking adds it back.
    /// </summary>
    public void SetMenuView(MenuStrip menuStrip)
    {
      ToolStripMenuItem viewMenu = new ToolStripMenuItem("&View");
      foreach (ProjectView view in views)
      {
        ProjectView shown = view;
        Control pane = shown.Control;
        while (!(pane is CustomTabCtrl))
          pane = pane.Parent;
        ToolStripMenuItem item = new ToolStripMenuItem(shown.ViewName);
        item.Checked = true;
        item.CheckOnClick = true;
        item.CheckedChanged += delegate
        {
          if (item.Checked)
            mainGUI.AddNewControl(pane, shown.ViewName, shown.Control);
          else
            mainGUI.RemoveControl(pane, shown.Control);
          Debug("View {0} {1}", shown.ViewName, item.Checked ? "shown" : "hidden");
        };
        viewMenu.DropDownItems.Add(item);
      }
      menuStrip.Items.Add(viewMenu);
    }

    public void SetMenuExport(MenuStrip menuStrip)
    {
      ToolStripMenuItem export = new ToolStripMenuItem("&Export");
      export.DropDownItems.Add("&Configuration...", null, delegate { AskForFile(new SaveFileDialog(), ExportProject); });
      menuStrip.Items.Add(export);
    }

    public void SetMenuHelp(MenuStrip menuStrip)
    {
      ToolStripMenuItem help = new ToolStripMenuItem("&Help");
      ToolStripMenuItem contents = new ToolStripMenuItem("&Contents", null, delegate { OnlineHelp.OpenContentsHelp(menuStrip.FindForm()); });
      contents.ShortcutKeyDisplayString = "F1";
      help.DropDownItems.Add(contents);
      help.DropDownItems.Add("&Debug Flags...", null, delegate
      {
        List<string> current;
        if (mainGUI.OpenSetDebugFlagsDlg(flags.Get<List<string>>("DebugFlags"), out current))
          flags.Set("DebugFlags", current);
      });
      help.DropDownItems.Add(new ToolStripSeparator());
      help.DropDownItems.Add("&About...", null, delegate { mainGUI.OpenAboutDlg(); });
      menuStrip.Items.Add(help);
    }

    /// <summary>
    /// Asks for a project file with the dialog and hands the chosen path to use.
    /// </summary>
    private static void AskForFile(FileDialog dialog, Action<string> use)
    {
      using (dialog)
      {
        dialog.Filter = ProjectFilter;
        if (dialog.ShowDialog() == DialogResult.OK)
          use(dialog.FileName);
      }
    }
    #endregion
    #region Project

    /// <summary>
    /// Null when the file was read as a project, else why not.
    /// </summary>
    private static string ReadProject(XmlDocument document, string path)
    {
      try
      {
        document.Load(path);
        return document.SelectSingleNode("/Project[Library and Configuration]") == null ? "it is not a project file." : null;
      }
      catch (Exception ex)
      {
        return ex.Message;
      }
    }

    /// <summary>
    /// Writes the project as it stands, in the format it is opened from.
    /// </summary>
    internal void ExportProject(string path)
    {
      try
      {
        project.Save(path);
        changed = false;
        messages.AddMessage(MessageType.Info, Sender, null, "Configuration exported to {0}.", path);
        Debug("ExportProject {0}", path);
      }
      catch (Exception ex)
      {
        messages.AddMessage(MessageType.Error, Sender, null, "Configuration could not be exported to {0}: {1}", path, ex.Message);
      }
    }

    /// <summary>
    /// Adds a copy of the module below target. Where target already holds a module of the same
    /// Name, the replace dialog asks; Yes replaces that module's attributes, No changes nothing.
    /// Each add and each replace is one step of the undo/redo helper.
    /// </summary>
    internal void DropModule(XmlElement target, XmlElement module)
    {
      string what = ProjectView.NodeText(module) + " in " + ProjectView.NodeText(target);
      XmlElement existing = target.ChildNodes.OfType<XmlElement>().FirstOrDefault(element =>
        element.Name == module.Name && element.GetAttribute("Name") == module.GetAttribute("Name"));
      if (existing == null)
      {
        XmlElement added = (XmlElement)module.CloneNode(true);
        Step("Drop: added " + what, delegate { target.RemoveChild(added); }, delegate { target.AppendChild(added); });
        return;
      }
      IFMessagesReplace replace = Object.GetInterface<IFMessagesReplace>(Object.CreateObject<Object>("torneTec.EIF.ReplaceDialog"));
      replace.ShowMe("Do you want to replace the existing Software Module\n" + what + "\nwith the dropped one?");
      // No messages are pumped here while the dialog's own thread pumps (see WaitDialog.workerThread).
      System.Threading.SpinWait.SpinUntil(replace.ClosedMe);
      if (replace.GetDialogClosedResult() != DialogResult.OK)
      {
        Debug("Drop: kept " + what);
        return;
      }
      XmlElement before = (XmlElement)existing.CloneNode(false);
      XmlElement after = (XmlElement)module.CloneNode(false);
      Step("Drop: replaced " + what, delegate { CopyAttributes(before, existing); }, delegate { CopyAttributes(after, existing); });
    }

    private static void CopyAttributes(XmlElement from, XmlElement to)
    {
      to.RemoveAllAttributes();
      foreach (XmlAttribute attribute in from.Attributes)
        to.SetAttribute(attribute.Name, attribute.Value);
    }

    private void Step(string what, Action undo, Action redo)
    {
      redo();
      undoRedo.AddStep(delegate { undo(); Changed("Undo: " + what); }, delegate { redo(); Changed("Redo: " + what); });
      Changed(what);
    }

    private void Changed(string what)
    {
      changed = true;
      RefreshTree();
      Debug(what);
    }
    #endregion
    #region Views and filters

    private T View<T>() where T : ProjectView
    {
      return views.OfType<T>().First();
    }

    private XmlElement SelectedElement()
    {
      return tree.SelectedNode == null ? null : (XmlElement)tree.SelectedNode.Tag;
    }

    private void ShowProject()
    {
      View<LibraryView>().ShowModules(project.DocumentElement["Library"]);
      RefreshTree();
    }

    /// <summary>
    /// Builds the tree anew from the configuration with both filters, keeping the selection where
    /// its node is still shown.
    /// </summary>
    private void RefreshTree()
    {
      XmlElement selected = SelectedElement();
      tree.BeginUpdate();
      tree.Nodes.Clear();
      tree.SelectedNode = null;
      AddNodes(tree.Nodes, project.DocumentElement["Configuration"], selected);
      tree.ExpandAll();
      tree.EndUpdate();
      View<PropertiesView>().ShowElement(SelectedElement());
      UpdateFilterIcon();
    }

    /// <summary>
    /// A hidden kind is left out with what lies below it; a node stays when the wildcard filter
    /// matches its text or a node below it stays.
    /// </summary>
    private void AddNodes(TreeNodeCollection nodes, XmlElement parent, XmlElement selected)
    {
      foreach (XmlElement element in parent.ChildNodes.OfType<XmlElement>())
      {
        if (hiddenKinds.Contains(element.Name))
          continue;
        TreeNode node = nodes.Add(ProjectView.NodeText(element));
        node.Tag = element;
        AddNodes(node.Nodes, element, selected);
        if (node.Nodes.Count == 0 && filter != null && !filter.IsMatch(node.Text))
          node.Remove();
        else if (element == selected)
          tree.SelectedNode = node;
      }
    }

    /// <summary>
    /// '*' stands for any run of characters, "[abc]" for one of those characters, everything else
    /// is literal, and the whole name must match.
    /// </summary>
    internal static Regex WildcardFilter(string text, bool caseSensitive)
    {
      string pattern = Regex.Replace(text, @"\[[^\]]+\]|\*|.", match =>
        match.Value == "*" ? ".*" :
        match.Length > 1 ? "[" + Regex.Escape(match.Value.Substring(1, match.Length - 2)) + "]" :
        Regex.Escape(match.Value));
      return new Regex("^" + pattern + "$", caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// The button shows the used state while a kind is hidden or the filters leave no node; the
    /// label names the hidden kinds and says when all nodes are filtered out.
    /// </summary>
    private void UpdateFilterIcon()
    {
      bool filteredOut = tree.Nodes.Count == 0 && project.DocumentElement["Configuration"].SelectSingleNode("*") != null;
      string filtersSet = "Standard Filter: " + (hiddenKinds.Count > 0 ? string.Join(", ", hiddenKinds) : "none");
      if (filteredOut)
        filtersSet += " - all nodes filtered out!";
      mainGUI.SetToolStripFilterIcon(hiddenKinds.Count > 0 || filteredOut, filtersSet);
    }

    private void Debug(string text, params object[] args)
    {
      if (flags.Get<List<string>>("DebugFlags").Contains(Sender))
        messages.AddMessage(MessageType.Debug, Sender, null, text, args);
    }
    #endregion
  }
}
