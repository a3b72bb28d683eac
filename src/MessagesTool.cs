using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;

namespace torneTec.EIF.Messages
{
  /// <summary>
  /// The messages tool: keeps every message of the session, lists them in the "Messages" view at
  /// the bottom of the main window, newest first, and writes them to EIF.log on SaveLogMessages.
  /// </summary>
  public class MessagesTool : IFMessages, IFGUILibraryLoadControl
  {
    private List<string> messages = new List<string>();
    private ListView listView = new ListView();

    public MessagesTool()
    {
      listView.View = View.Details;
      listView.FullRowSelect = true;
      listView.Columns.Add("Type", 60);
      listView.Columns.Add("Sender", 100);
      listView.Columns.Add("Message", 600);
    }

    /// <summary>
    /// textId names a text resource; there are none, so the text is formatted with its args.
    /// </summary>
    public void AddMessage(MessageType type, string sender, string textId, string text, params object[] args)
    {
      if (args != null && args.Length > 0)
        text = string.Format(text, args);
      messages.Add(string.Format("{0:yyyy-MM-dd HH:mm:ss} {1} {2}: {3}", DateTime.Now, type, sender, text));
      // The newest message comes first, so that it shows without scrolling the list.
      ListViewItem item = listView.Items.Insert(0, type.ToString());
      item.SubItems.Add(sender);
      item.SubItems.Add(text);
    }

    public void SaveLogMessages()
    {
      File.WriteAllLines("EIF.log", messages);
    }

    public string GetPosition()
    {
      return "bottom";
    }

    public Control Load(Control parent, out string viewName)
    {
      viewName = "Messages";
      return listView;
    }
  }
}
