/*
 * Exercises the configuration tree's filters on the shared window: the wildcard matcher on its
 * own, the filter text box by setting its text and calling its KeyDown handler, and the filter
 * dialog opened from its toolbar button. Calls that touch controls go through Gui.Run or
 * Gui.Later, so they run on the window's thread. Results are read back as the tree text from
 * Gui.Nodes and the state of the standard-filter label.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.EIF.GUI.Base;
using torneTec.EIF.GUI.Library;
using torneTec.EIF.GUI.Views;
using Xunit;

namespace torneTec.EIF.Tests
{
  public class FilterTests
  {
    /// <summary>
    /// The text is set and the handler is called in one call on the window's thread, with a null
    /// sender and the given key.
    /// </summary>
    private static void Type(MainGUI gui, string text, Keys key)
    {
      Gui.Run(gui, () =>
      {
        Gui.Field<ToolStripTextBox>(gui, "toolStripTextBoxFilter").Text = text;
        Gui.Call(gui, "toolStripTextBoxFilter_KeyDown", null, new KeyEventArgs(key));
      });
    }

    /// <summary>
    /// Gives the label's text, with " (red)" added when its fore color is red, or "hidden" when it
    /// isn't visible; e.g. "Standard Filter: Module".
    /// </summary>
    private static string Label(MainGUI gui)
    {
      ToolStripLabel label = Gui.Field<ToolStripLabel>(gui, "toolStripLabelStandardFilters");
      return Gui.Run(gui, () => label.Visible ? label.Text + (label.ForeColor == Color.Red ? " (red)" : "") : "hidden");
    }

    [Fact]
    public void WildcardMatchesWholeNamesWithStarAndCharacterSets()
    {
      Func<string, bool, string, bool> matches = (filter, caseSensitive, name) => GuiConfiguration.WildcardFilter(filter, caseSensitive).IsMatch(name);
      Assert.True(matches("CAN*", false, "CanIf"));
      // A filter must cover the whole name: "CAN" is no prefix match, and "*IF" fails on "CanIfX"
      // because the name must also end there.
      Assert.False(matches("CAN", false, "CanIf"));
      Assert.False(matches("*IF", false, "CanIfX"));
      Assert.True(matches("C[ao]m", false, "Com"));
      Assert.False(matches("C[ao]m", false, "Cim"));
      // A dot is taken literally, and a lone "[" matches itself instead of failing as a broken
      // set.
      Assert.False(matches("Can.f", false, "CanIf"));
      Assert.True(matches("[", false, "["));
      Assert.False(matches("can*", true, "CanIf"));
      Assert.True(matches("Can*", true, "CanIf"));
    }

    /// <summary>
    /// Enter applies the filter box, and Properties empties when it hides the selected node; Esc
    /// clears it; with the case box checked "can*" leaves no node and the label says so in red;
    /// opening a project clears the filter.
    /// </summary>
    [Fact]
    public void FilterBoxFiltersTheConfigurationTree()
    {
      MainGUI gui = Gui.Open();
      ListView properties = (ListView)Gui.Get<PropertiesView>("torneTec.EIF.Views.Properties").Control;
      // Selects Rpm, Engine's third child, so that "CAN*" hides the selected node.
      Gui.Run(gui, () => Gui.Tree().SelectedNode = Gui.Tree().Nodes[0].Nodes[2]);
      Type(gui, "CAN*", Keys.Return);
      // Engine stays as the parent of CanIf although "Engine" doesn't match; Body, with no match
      // below it, goes.
      Gui.Wait(() => Gui.Nodes(gui) == "Engine(CanIf)");
      Assert.Equal(0, Gui.Run(gui, () => properties.Items.Count));
      Type(gui, "CAN*", Keys.Escape);
      Assert.Equal("Engine(CanIf,Com,Rpm),Body(Dcm,DoorState)", Gui.Nodes(gui));
      Assert.Equal("hidden", Label(gui));

      Gui.Run(gui, () => Gui.Field<CheckBox>(gui, "checkBoxSearchCaseSensitive").Checked = true);
      Type(gui, "can*", Keys.Return);
      Gui.Wait(() => Gui.Nodes(gui) == "");
      Assert.Equal("Standard Filter: none - all nodes filtered out! (red)", Label(gui));

      Gui.Run(gui, () => Gui.Library().OpenProject(Gui.Example));
      Assert.Equal("", Gui.Run(gui, () => Gui.Field<ToolStripTextBox>(gui, "toolStripTextBoxFilter").Text));
      Assert.Equal("Engine(CanIf,Com,Rpm),Body(Dcm,DoorState)", Gui.Nodes(gui));
      Assert.Equal("hidden", Label(gui));
      // The window is shared by later tests, so the case box is unchecked again.
      Gui.Run(gui, () => Gui.Field<CheckBox>(gui, "checkBoxSearchCaseSensitive").Checked = false);
    }

    [Fact]
    public void PasteIntoTheFilterBoxIsCleanedAndUppercased()
    {
      MainGUI gui = Gui.Open();
      Gui.Run(gui, () => Clipboard.SetText("can-if *"));
      // Pastes "can-if *" into an empty box; the expected "CANIF*" has the hyphen and the space
      // dropped, the letters uppercased and the star kept.
      Type(gui, "", Keys.Control | Keys.V);
      Assert.Equal("CANIF*", Gui.Run(gui, () => Gui.Field<ToolStripTextBox>(gui, "toolStripTextBoxFilter").Text));
    }

    /// <summary>
    /// The dialog lists the element kinds; OK hides the unchecked ones with what lies below, the
    /// button and the label show it; Cancel changes nothing; checking the kind again restores all.
    /// </summary>
    [Fact]
    public void FilterDialogHidesUncheckedKinds()
    {
      MainGUI gui = Gui.Open();
      ToolStripButton button = Gui.Field<ToolStripButton>(gui, "toolStripButtonOpenFilter");
      // Later opens the dialog because it is modal and would block Run; one kind's check is set,
      // then Press clicks the answer and waits for the button's click to return.
      Action<string, bool, string> filter = (kind, check, answer) =>
      {
        IAsyncResult opened = Gui.Later(gui, () => button.PerformClick());
        Form dialog = Gui.Dialog<Form>(f => f.Text == "Filter Configuration");
        CheckedListBox kinds = Gui.Run(dialog, () => dialog.Controls.OfType<CheckedListBox>().Single());
        Assert.Equal("Ecu,Module,Signal", Gui.Run(dialog, () => string.Join(",", kinds.Items.Cast<string>())));
        Gui.Run(dialog, () => kinds.SetItemChecked(kinds.Items.IndexOf(kind), check));
        Gui.Press(dialog, answer, opened);
      };

      // Unchecking Module drops CanIf, Com and Dcm and leaves each Ecu with its Signal child.
      filter("Module", false, "OK");
      Assert.Equal("Engine(Rpm),Body(DoorState)", Gui.Nodes(gui));
      Assert.Equal("Standard Filter: Module", Label(gui));
      Assert.True(Gui.Run(gui, () => button.Checked));
      filter("Module", true, "Cancel");
      Assert.Equal("Engine(Rpm),Body(DoorState)", Gui.Nodes(gui));
      // With Ecu also unchecked the top nodes go, and the signals below them go too, so the label
      // turns red.
      filter("Ecu", false, "OK");
      Assert.Equal("Standard Filter: Ecu, Module - all nodes filtered out! (red)", Label(gui));
      filter("Ecu", true, "OK");
      filter("Module", true, "OK");
      Assert.Equal("Engine(CanIf,Com,Rpm),Body(Dcm,DoorState)", Gui.Nodes(gui));
      Assert.Equal("hidden", Label(gui));
      Assert.False(Gui.Run(gui, () => button.Checked));
    }
  }
}
