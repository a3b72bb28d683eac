/*
 * Declares the message types and the interfaces through which the messages tool, main window, GUI
 * library, undo/redo helper, replace dialog and views reach each other. Callers get them from
 * Object.GetInterface by object name, which gives null when a class lacks the interface.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.EIF.Datamanager;
using torneTec.EIF.Messages.Definitions;

namespace torneTec.EIF.Messages.Definitions
{
  public enum MessageType
  {
    Info,
    Error,
    Debug
  }
}

namespace torneTec.EIF.Messages.Definitions.Interfaces
{
  public interface IFMessages
  {
    /// <summary>
    /// The text is a format string filled from args when any are given; every shown caller passes a
    /// null textId.
    /// </summary>
    void AddMessage(MessageType type, string sender, string textId, string text, params object[] args);
    void SaveLogMessages();
  }

  public interface IFMessagesProgress
  {
    /// <summary>
    /// GuiConfiguration opens a handle with one step, reports step 1 on it and then releases it.
    /// </summary>
    int GetProgressHandle(string sender, int stepCount);
    void AddMessage(int progressHandle, int stepNo, string textId, string text, params object[] args);
    void ReleaseProgressHandle(int progressHandle);
  }
}

namespace torneTec.EIF.GUI.Definitions.Interfaces
{
  public interface IFMainGUI
  {
    void Start(Container Handle, Container flags);
    void AddNewControl(Control parent, string viewName, Control page);
    void RemoveControl(Control parent, Control page);
    void OpenAboutDlg();
    /// <summary>
    /// On true, current holds the chosen list, which the caller stores as "DebugFlags".
    /// </summary>
    bool OpenSetDebugFlagsDlg(List<string> initial, out List<string> current);
    void SetToolStripFilterIcon(bool filterUsed, string filtersSet);
    void ShowWaitCursor(bool show);
    void ClearFilter();
    void ClearSearchBuffer();
  }

  public interface IFMessagesReplace
  {
    /// <summary>
    /// ShowMe returns before the dialog closes: the caller polls ClosedMe until it is true, then
    /// reads the result, where OK means replace.
    /// </summary>
    void ShowMe(string text);
    bool ClosedMe();
    DialogResult GetDialogClosedResult();
  }

  public interface IFGUILibrary
  {
    void Init(Container handle, Container flags);
    /// <summary>
    /// Init and SetParentObject must run first, because this method refreshes the tree, which
    /// reaches mainGUI and the flags.
    /// </summary>
    void SetConfigurationVisibleTreeCtrl(Control treeCtrl);
    void MainGUIVisible();
    void OpenProject(string path);
    bool ApplicationExit();
    void OpenFilterDialog();
    void SetFilters(string filter, bool caseSensitive);
  }

  public interface IFGUILibrarySetGetObject
  {
    void SetParentObject(IFMainGUI parent);
  }

  public interface IFGUILibrarySetMenu
  {
    void SetMenuFile(MenuStrip menuStrip);
    void SetMenuView(MenuStrip menuStrip);
    void SetMenuExport(MenuStrip menuStrip);
    void SetMenuHelp(MenuStrip menuStrip);
  }

  public interface IFUndoRedo
  {
    void InitUndoRedoControls(ToolStripButton undoButton, ToolStripButton redoButton);
    /// <summary>
    /// The step counts as already done; a new step empties the redo stack.
    /// </summary>
    void AddStep(System.Action undo, System.Action redo);
    void Clear();
  }

  public interface IFGUILibraryLoadControl
  {
    /// <summary>
    /// The pane to load into; the shown implementations give "left", "middle", "right" or "bottom".
    /// </summary>
    string GetPosition();
    Control Load(Control parent, out string viewName);
  }

  public interface IFGUITreeViewSearch
  {
    void ClearSearchBuffer();
  }
}
