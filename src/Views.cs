using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using torneTec.EIF.GUI.Definitions.Interfaces;

namespace torneTec.EIF.GUI.Views
{
  /// <summary>
  /// A view of the project, loaded by MainGUI into the pane that its position names. The GUI
  /// library fills it.
  /// </summary>
  public abstract class ProjectView : IFGUILibraryLoadControl
  {
    public readonly string Position;
    public readonly string ViewName;
    public readonly Control Control;

    protected ProjectView(string position, string viewName, Control control)
    {
      Position = position;
      ViewName = viewName;
      Control = control;
    }

    public string GetPosition()
    {
      return Position;
    }

    public Control Load(Control parent, out string viewName)
    {
      viewName = ViewName;
      return Control;
    }

    /// <summary>
    /// The text of an element: its Name attribute, else its element name.
    /// </summary>
    public static string NodeText(XmlElement element)
    {
      string name = element.GetAttribute("Name");
      return name == "" ? element.Name : name;
    }
  }

  /// <summary>
  /// The modules of the project's Library; a module is dragged from here onto the configuration.
  /// </summary>
  public class LibraryView : ProjectView
  {
    private ListView listView;

    public LibraryView() : base("left", "Library", new ListView())
    {
      listView = (ListView)Control;
      listView.View = View.List;
      listView.ItemDrag += delegate(object sender, ItemDragEventArgs e)
      {
        listView.DoDragDrop(((ListViewItem)e.Item).Tag, DragDropEffects.Copy);
      };
    }

    public void ShowModules(XmlElement library)
    {
      listView.Items.Clear();
      foreach (XmlElement module in library.ChildNodes.OfType<XmlElement>())
      {
        ListViewItem item = listView.Items.Add((NodeText(module) + " " + module.GetAttribute("Version")).Trim());
        item.Tag = module;
      }
    }
  }

  /// <summary>
  /// The configuration tree, filled by the GUI library. Letters typed in the tree select the first
  /// node from the top whose text starts with them.
  /// </summary>
  public class ConfigurationView : ProjectView, IFGUITreeViewSearch
  {
    private TreeView treeView;
    private string searchBuffer = "";

    public ConfigurationView() : base("middle", "Configuration", new TreeView())
    {
      treeView = (TreeView)Control;
      treeView.HideSelection = false;
      treeView.KeyPress += treeView_KeyPress;
    }

    public void ClearSearchBuffer()
    {
      searchBuffer = "";
    }

    private void treeView_KeyPress(object sender, KeyPressEventArgs e)
    {
      if (char.IsControl(e.KeyChar))
        return;
      e.Handled = true;
      searchBuffer += e.KeyChar;
      TreeNode node = FindNode(treeView.Nodes, searchBuffer);
      // A letter that continues no node's text starts a new search with that letter.
      if (node == null)
      {
        searchBuffer = e.KeyChar.ToString();
        node = FindNode(treeView.Nodes, searchBuffer);
      }
      if (node != null)
        treeView.SelectedNode = node;
    }

    private static TreeNode FindNode(TreeNodeCollection nodes, string start)
    {
      foreach (TreeNode node in nodes)
      {
        if (node.Text.StartsWith(start, StringComparison.OrdinalIgnoreCase))
          return node;
        TreeNode below = FindNode(node.Nodes, start);
        if (below != null)
          return below;
      }
      return null;
    }
  }

  /// <summary>
  /// The kind and the attributes of the node selected in the configuration.
  /// </summary>
  public class PropertiesView : ProjectView
  {
    private ListView listView;

    public PropertiesView() : base("right", "Properties", new ListView())
    {
      listView = (ListView)Control;
      listView.View = View.Details;
      listView.Columns.Add("Property", 100);
      listView.Columns.Add("Value", 180);
    }

    public void ShowElement(XmlElement element)
    {
      listView.Items.Clear();
      if (element == null)
        return;
      listView.Items.Add("Kind").SubItems.Add(element.Name);
      foreach (XmlAttribute attribute in element.Attributes)
        listView.Items.Add(attribute.Name).SubItems.Add(attribute.Value);
    }
  }
}
