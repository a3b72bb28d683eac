using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using torneTec.EIF.Datamanager;
using torneTec.EIF.GUI.Base;
using torneTec.EIF.GUI.Definitions.Interfaces;
using Xunit;

namespace torneTec.EIF.Tests
{
  public class EditTests
  {
    private static void Key(MainGUI gui, Keys keys)
    {
      Gui.Run(gui, () => Gui.Call(gui, "ProcessCmdKey", new Message(), keys));
    }

    private static string Buttons(MainGUI gui)
    {
      return Gui.Run(gui, () => Gui.Field<ToolStripButton>(gui, "toolStripUndoButton").Enabled + "/" + Gui.Field<ToolStripButton>(gui, "toolStripRedoButton").Enabled);
    }

    /// <summary>
    /// A module the node doesn't hold is added; Ctrl+Z and Ctrl+Y take it back and forth, each
    /// button enabled only while it has a step, a new step drops what could be redone, and each is
    /// reported as a Debug message.
    /// </summary>
    [Fact]
    public void DropAddsModuleAndUndoRedoTakeItBackAndForth()
    {
      MainGUI gui = Gui.Open();
      Gui.Field<Container>(Gui.Library(), "flags").Get<List<string>>("DebugFlags").Add("GUI.Library");
      Key(gui, Keys.Control | Keys.Z);
      Assert.Equal("Engine(CanIf,Com,Rpm),Body(Dcm,DoorState)", Gui.Nodes(gui));
      Assert.Equal("False/False", Buttons(gui));

      Gui.Run(gui, () => Gui.Library().DropModule(Gui.Node(gui, "Body"), Gui.Module(gui, "CanTp 4.2")));
      Assert.Equal("Engine(CanIf,Com,Rpm),Body(Dcm,DoorState,CanTp)", Gui.Nodes(gui));
      Assert.Equal("True/False", Buttons(gui));
      Key(gui, Keys.Control | Keys.Z);
      Assert.Equal("Engine(CanIf,Com,Rpm),Body(Dcm,DoorState)", Gui.Nodes(gui));
      Assert.Equal("False/True", Buttons(gui));
      Key(gui, Keys.Control | Keys.Y);
      Assert.Equal("Engine(CanIf,Com,Rpm),Body(Dcm,DoorState,CanTp)", Gui.Nodes(gui));
      Assert.Equal("True/False", Buttons(gui));
      string log = Gui.Log(gui);
      Assert.Contains("Debug GUI.Library: Drop: added CanTp in Body", log);
      Assert.Contains("Debug GUI.Library: Undo: Drop: added CanTp in Body", log);
      Assert.Contains("Debug GUI.Library: Redo: Drop: added CanTp in Body", log);
      Key(gui, Keys.Control | Keys.Z);
      Gui.Run(gui, () => Gui.Library().DropModule(Gui.Node(gui, "Engine"), Gui.Module(gui, "NvM 4.1")));
      Assert.Equal("True/False", Buttons(gui));
    }

    /// <summary>
    /// Dropping a module the node holds asks with the three-line question, the window's thread
    /// pumping no messages meanwhile: No keeps the module, Yes replaces its attributes, and undo
    /// restores them.
    /// </summary>
    [Fact]
    public void DropOfAHeldModuleAsksAndOnlyYesReplaces()
    {
      MainGUI gui = Gui.Open();
      Func<IAsyncResult> drop = () => Gui.Later(gui, () => Gui.Library().DropModule(Gui.Node(gui, "Engine"), Gui.Module(gui, "CanIf 4.2")));

      IAsyncResult dropped = drop();
      ReplaceDialog dialog = Gui.Dialog<ReplaceDialog>();
      IAsyncResult pumped = Gui.Later(gui, () => { });
      Assert.Equal(3, Gui.Run(dialog, () => dialog.Controls.OfType<Label>().Single().Text.Split('\n').Length));
      Assert.False(pumped.AsyncWaitHandle.WaitOne(1000), "the window's thread pumps while the dialog's thread runs");
      Gui.Press(dialog, "No", dropped);
      Assert.Equal("4.1", Gui.Node(gui, "CanIf").GetAttribute("Version"));
      Assert.Equal("False/False", Buttons(gui));

      dropped = drop();
      Gui.Press(Gui.Dialog<ReplaceDialog>(), "Yes", dropped);
      Assert.Equal("4.2", Gui.Node(gui, "CanIf").GetAttribute("Version"));
      Assert.Equal("Engine(CanIf,Com,Rpm),Body(Dcm,DoorState)", Gui.Nodes(gui));
      Key(gui, Keys.Control | Keys.Z);
      Assert.Equal("4.1", Gui.Node(gui, "CanIf").GetAttribute("Version"));

      // A question of one line is shown as well.
      IFMessagesReplace replace = Gui.Get<IFMessagesReplace>("torneTec.EIF.ReplaceDialog");
      IAsyncResult asked = Gui.Later(gui, () => { replace.ShowMe("Replace CanIf?"); System.Threading.SpinWait.SpinUntil(replace.ClosedMe); });
      Gui.Press(Gui.Dialog<ReplaceDialog>(), "Yes", asked);
      Assert.Equal(DialogResult.OK, replace.GetDialogClosedResult());
    }

    /// <summary>
    /// Typed letters select the first node from the top whose text starts with them, in any case;
    /// ClearSearchBuffer starts the search anew ("dc" would select Dcm).
    /// </summary>
    [Fact]
    public void TypingSelectsTheFirstNodeStartingWithTheLetters()
    {
      MainGUI gui = Gui.Open();
      Func<char, string> type = letter => Gui.Run(gui, () =>
      {
        Gui.Call(Gui.Tree(), "OnKeyPress", new KeyPressEventArgs(letter));
        return Gui.Tree().SelectedNode.Text;
      });
      Assert.Equal("Dcm", type('D'));
      Assert.Equal("DoorState", type('o'));
      Gui.Run(gui, () => gui.ClearSearchBuffer());
      Assert.Equal("Dcm", type('d'));
      Gui.Run(gui, () => gui.ClearSearchBuffer());
      Assert.Equal("CanIf", type('c'));
    }

    /// <summary>
    /// Closing after a change asks; No keeps the window open.
    /// </summary>
    [Fact]
    public void ClosingAfterAChangeAsksAndNoKeepsTheWindow()
    {
      MainGUI gui = Gui.Open();
      Gui.Run(gui, () => Gui.Library().DropModule(Gui.Node(gui, "Body"), Gui.Module(gui, "CanTp 4.2")));
      IAsyncResult closing = Gui.Later(gui, () => gui.Close());
      Form question = Gui.Dialog<Form>(f => f.Text == "Exit");
      Gui.Press(question, "No", closing);
      Assert.True(Gui.Run(gui, () => gui.Visible && !gui.IsDisposed));
    }
  }
}
