/*
 * Registers each object name with its implementing class, then fills the handle and flags
 * containers and hands them to the main window's Start. All Define calls come first, because
 * CreateObject looks the name up in the registry and builds the implementation on first use.
 */
using System;
using System.Collections.Generic;
using torneTec.EIF.Datamanager;
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.GUI.Library;
using torneTec.EIF.GUI.Views;
using torneTec.EIF.Messages;
using torneTec.EIF.Tools;

namespace torneTec.EIF.GUI.Base
{
  using Object = torneTec.EIF.Object.Object;

  public static class Program
  {
    /// <summary>
    /// Defines the objects, fills the handle and flags containers and starts the main window. A
    /// project named as the first argument is opened once the window shows.
    /// </summary>
    [STAThread]
    public static void Main(string[] args)
    {
      Object.Define("torneTec.EIF.Messages", typeof(MessagesTool));
      Object.Define("torneTec.EIF.WaitDialog", typeof(WaitDialog));
      Object.Define("torneTec.EIF.ReplaceDialog", typeof(ReplaceDialog));
      Object.Define("torneTec.EIF.UndoRedoHelper", typeof(UndoRedoHelper));
      Object.Define("torneTec.EIF.GuiConfiguration", typeof(GuiConfiguration));
      Object.Define("torneTec.EIF.Views.Library", typeof(LibraryView));
      Object.Define("torneTec.EIF.Views.Configuration", typeof(ConfigurationView));
      Object.Define("torneTec.EIF.Views.Properties", typeof(PropertiesView));
      // GuiConfiguration scans these children for ProjectView implementations; the messages tool
      // is one of the children but is no ProjectView, so it is dropped from that list.
      Object.Define("torneTec.EIF.MainGUI", typeof(MainGUI), "torneTec.EIF.Views.Library",
        "torneTec.EIF.Views.Configuration", "torneTec.EIF.Views.Properties", "torneTec.EIF.Messages");

      Container handle = new Container();
      // This creates the one MessagesTool instance that every later lookup of this name returns;
      // GuiConfiguration.Init gets IFMessages from it.
      handle.Set("Tool", Object.CreateObject<Object>("torneTec.EIF.Messages"));
      if (args.Length > 0)
        handle.Set("LoadProject", args[0]);
      Container flags = new Container();
      // The list starts empty, so no Debug messages appear until "GUI.Library" is added to it.
      flags.Set("DebugFlags", new List<string>());

      Object mainGui = Object.CreateObject<Object>("torneTec.EIF.MainGUI");
      Object.GetInterface<IFMainGUI>(mainGui).Start(handle, flags);
    }
  }
}
