using System.Drawing;
using System.Windows.Forms;

namespace torneTec.EIF.GUI.Base
{
  /// <summary>
  /// One pane of the main window: a title over the pages of its views. showTabs says whether the
  /// page headers are shown; without them the pane shows its selected page alone.
  /// </summary>
  public class CustomTabCtrl : UserControl
  {
    private Label titleLabel = new Label();
    private TabControl tabControl = new TabControl();

    public CustomTabCtrl(Form owner, bool showTabs)
    {
      titleLabel.Dock = DockStyle.Top;
      titleLabel.Height = 20;
      titleLabel.TextAlign = ContentAlignment.MiddleLeft;
      titleLabel.Font = new Font(Font, FontStyle.Bold);
      titleLabel.BackColor = SystemColors.InactiveCaption;
      tabControl.Dock = DockStyle.Fill;
      if (!showTabs)
      {
        tabControl.Appearance = TabAppearance.FlatButtons;
        tabControl.SizeMode = TabSizeMode.Fixed;
        tabControl.ItemSize = new Size(0, 1);
      }
      Controls.Add(tabControl);
      Controls.Add(titleLabel);
    }

    public void SetTitle(string title)
    {
      titleLabel.Text = title;
    }

    public void AddNewPage(string viewName, Control page)
    {
      TabPage tabPage = new TabPage(viewName);
      tabPage.Controls.Add(page);
      tabControl.TabPages.Add(tabPage);
      tabControl.SelectedTab = tabPage;
    }

    public void RemovePage(Control page)
    {
      tabControl.TabPages.Remove((TabPage)page.Parent);
    }

    /// <summary>
    /// The view control of the selected page, null when the pane has no page.
    /// </summary>
    public Control GetVisiblePage()
    {
      if (tabControl.SelectedTab == null)
        return null;
      return tabControl.SelectedTab.Controls[0];
    }
  }
}
