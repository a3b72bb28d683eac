/*
 * Main application window: a menu, a toolbar with undo/redo and a filter box, a status bar, three
 * side-by-side custom tab panes over a bottom tab strip. Start hands the form to a GUI
 * configuration object, loads each child control into the pane its reported position names, adds
 * the remaining menus, logs the start, then blocks in the message loop until the form closes. The
 * filter box limits typed and pasted characters, uppercases them unless Match case is checked, and
 * passes changed text to the library on Enter (through a 100 ms timer), on leaving the box, or
 * when cleared. Closing asks the library for permission, saves the log, then a one-second timer
 * ends the process.
 */
using System.Text.RegularExpressions;
using System.Timers;
using torneTec.EIF.Datamanager;
using torneTec.EIF.GUI.Base.Properties;
using torneTec.EIF.GUI.Definitions;
using torneTec.EIF.GUI.Definitions.Interfaces;
using torneTec.EIF.Messages.Definitions;
using torneTec.EIF.Messages.Definitions.Interfaces;
using torneTec.EIF.Object;
using torneTec.EIF.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace torneTec.EIF.GUI.Base
{
  using Container = torneTec.EIF.Datamanager.Container;
  using Object = torneTec.EIF.Object.Object;
  /// <summary>
  /// Implements IFMainGUI so the configuration library can add or remove pane pages, open dialogs,
  /// switch the filter icon and clear the filter.
  /// </summary>
  public class MainGUI : Form, IFMainGUI
  {
    #region Fields

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.MenuStrip menuStrip;
    private System.Windows.Forms.Panel mainPanel;
    private System.Windows.Forms.ToolStrip toolStrip;
    private System.Windows.Forms.ToolStripButton toolStripUndoButton;
    private System.Windows.Forms.ToolStripButton toolStripRedoButton;
    private System.Windows.Forms.SplitContainer HorizontalSplit;
    private System.Windows.Forms.SplitContainer VerticalSplit;
    private System.Windows.Forms.SplitContainer VerticalSplit1;
    private System.Windows.Forms.TabControl tabControlBottom;
    private System.Windows.Forms.StatusStrip statusStrip;
    private System.Windows.Forms.ToolStripStatusLabel toolStripStatusText;
    private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar;
    private System.Windows.Forms.ToolStripButton toolStripButtonOpenFilter;
    private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    private System.Windows.Forms.ToolStripTextBox toolStripTextBoxFilter;
    private System.Windows.Forms.ImageList imageListToolFilterButton;
    private System.Windows.Forms.ToolStripLabel toolStripLabelWildcardFilter;
    private System.Windows.Forms.ToolStripButton toolStripButtonClearFilter;
    private System.Windows.Forms.ToolStripLabel toolStripLabelStandardFilters;

    /// <summary>
    /// Startup container passed to Start; later read for "Tool" and "LoadProject".
    /// </summary>
    private Container handle;
    private Container flags;
    private CustomTabCtrl tabControlLeft;
    private CustomTabCtrl tabControlMiddle;
    private CustomTabCtrl tabControlRight;
    private System.Windows.Forms.CheckBox checkBoxSearchCaseSensitive;
    /// <summary>
    /// Assigned in Start from the "Tool" object. It logs the start message and message-loop errors,
    /// and saves the log when closing.
    /// </summary>
    private IFMessages IFMsg;
    /// <summary>
    /// Loader whose position was "middle". If several report that position, the last one is kept.
    /// ClearSearchBuffer casts it to IFGUITreeViewSearch.
    /// </summary>
    private IFGUILibraryLoadControl ifTreeViewControlMiddle;
    private IFGUILibrary ifGUILib;
    /// <summary>
    /// A System.Timers timer, so Elapsed runs on a pool thread rather than the UI thread.
    /// </summary>
    private System.Timers.Timer exitTimer;
    /// <summary>
    /// A Forms timer, so Tick runs on the UI thread and SetFilter can read the text box directly.
    /// </summary>
    private System.Windows.Forms.Timer filterTimer;
    private object baseObject;
    /// <summary>
    /// Stops a second close request from re-entering the closing logic while ApplicationExit is
    /// still deciding.
    /// </summary>
    private bool closeInProgress;
    /// <summary>
    /// Set in KeyDown for keys whose KeyPress character must skip the character filter in
    /// toolStripTextBoxFilter_KeyPress.
    /// </summary>
    private bool skipKeyPress;
    #endregion

    /// <summary>
    /// Text last sent through SetFilter; compared against the box so unchanged text is not applied
    /// again.
    /// </summary>
    string oldFilter = "";
    #region ctor

    public MainGUI()
    {
      InitializeComponent();
      InitializeTabsComponent();
    }

    public MainGUI(object baseObject)
    { 
      this.baseObject = baseObject;
      InitializeComponent();
      InitializeTabsComponent();
    }
    #endregion
    #region Designer

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainGUI));
      this.menuStrip = new System.Windows.Forms.MenuStrip();
      this.statusStrip = new System.Windows.Forms.StatusStrip();
      this.toolStripStatusText = new System.Windows.Forms.ToolStripStatusLabel();
      this.toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
      this.mainPanel = new System.Windows.Forms.Panel();
      this.HorizontalSplit = new System.Windows.Forms.SplitContainer();
      this.VerticalSplit = new System.Windows.Forms.SplitContainer();
      this.VerticalSplit1 = new System.Windows.Forms.SplitContainer();
      this.tabControlBottom = new System.Windows.Forms.TabControl();
      this.toolStrip = new System.Windows.Forms.ToolStrip();
      this.toolStripUndoButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripRedoButton = new System.Windows.Forms.ToolStripButton();
      this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
      this.toolStripButtonOpenFilter = new System.Windows.Forms.ToolStripButton();
      this.toolStripLabelWildcardFilter = new System.Windows.Forms.ToolStripLabel();
      this.toolStripTextBoxFilter = new System.Windows.Forms.ToolStripTextBox();
      this.toolStripButtonClearFilter = new System.Windows.Forms.ToolStripButton();
      this.toolStripLabelStandardFilters = new System.Windows.Forms.ToolStripLabel();
      this.imageListToolFilterButton = new System.Windows.Forms.ImageList(this.components);
      this.statusStrip.SuspendLayout();
      this.mainPanel.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.HorizontalSplit)).BeginInit();
      this.HorizontalSplit.Panel1.SuspendLayout();
      this.HorizontalSplit.Panel2.SuspendLayout();
      this.HorizontalSplit.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.VerticalSplit)).BeginInit();
      this.VerticalSplit.Panel2.SuspendLayout();
      this.VerticalSplit.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.VerticalSplit1)).BeginInit();
      this.VerticalSplit1.SuspendLayout();
      this.toolStrip.SuspendLayout();
      this.SuspendLayout();
      // 
      // menuStrip
      // 
      this.menuStrip.Location = new System.Drawing.Point(0, 0);
      this.menuStrip.Name = "menuStrip";
      this.menuStrip.Size = new System.Drawing.Size(888, 24);
      this.menuStrip.TabIndex = 0;
      this.menuStrip.Text = "menuStrip";
      // 
      // statusStrip
      // 
      this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.toolStripStatusText,
        this.toolStripProgressBar});
      this.statusStrip.Location = new System.Drawing.Point(0, 566);
      this.statusStrip.Name = "statusStrip";
      this.statusStrip.Size = new System.Drawing.Size(888, 22);
      this.statusStrip.TabIndex = 0;
      this.statusStrip.Text = "statusStrip";
      // 
      // toolStripStatusText
      // 
      this.toolStripStatusText.AutoSize = false;
      this.toolStripStatusText.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripStatusText.Name = "toolStripStatusText";
      this.toolStripStatusText.Size = new System.Drawing.Size(873, 17);
      this.toolStripStatusText.Spring = true;
      this.toolStripStatusText.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // toolStripProgressBar
      // 
      this.toolStripProgressBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
      this.toolStripProgressBar.AutoSize = false;
      this.toolStripProgressBar.MarqueeAnimationSpeed = 0;
      this.toolStripProgressBar.Name = "toolStripProgressBar";
      this.toolStripProgressBar.RightToLeft = System.Windows.Forms.RightToLeft.No;
      this.toolStripProgressBar.Size = new System.Drawing.Size(200, 16);
      this.toolStripProgressBar.Visible = false;
      // 
      // mainPanel
      // 
      this.mainPanel.Controls.Add(this.HorizontalSplit);
      this.mainPanel.Controls.Add(this.toolStrip);
      this.mainPanel.Controls.Add(this.statusStrip);
      this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.mainPanel.Location = new System.Drawing.Point(0, 24);
      this.mainPanel.Name = "mainPanel";
      this.mainPanel.Size = new System.Drawing.Size(888, 588);
      this.mainPanel.TabIndex = 1;
      // 
      // HorizontalSplit
      // 
      this.HorizontalSplit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.HorizontalSplit.Dock = System.Windows.Forms.DockStyle.Fill;
      this.HorizontalSplit.Location = new System.Drawing.Point(0, 27);
      this.HorizontalSplit.Margin = new System.Windows.Forms.Padding(0);
      this.HorizontalSplit.Name = "HorizontalSplit";
      this.HorizontalSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
      this.HorizontalSplit.Panel1.Controls.Add(this.VerticalSplit);
      this.HorizontalSplit.Panel2.Controls.Add(this.tabControlBottom);
      this.HorizontalSplit.Size = new System.Drawing.Size(888, 539);
      this.HorizontalSplit.SplitterDistance = 336;
      this.HorizontalSplit.SplitterWidth = 1;
      this.HorizontalSplit.TabIndex = 0;
      // 
      // VerticalSplit
      // 
      this.VerticalSplit.Dock = System.Windows.Forms.DockStyle.Fill;
      this.VerticalSplit.Location = new System.Drawing.Point(0, 0);
      this.VerticalSplit.Margin = new System.Windows.Forms.Padding(0);
      this.VerticalSplit.Name = "VerticalSplit";
      this.VerticalSplit.Panel1MinSize = 205;
      this.VerticalSplit.Panel2.Controls.Add(this.VerticalSplit1);
      this.VerticalSplit.Size = new System.Drawing.Size(886, 334);
      this.VerticalSplit.SplitterDistance = 246;
      this.VerticalSplit.SplitterWidth = 1;
      this.VerticalSplit.TabIndex = 0;
      // 
      // VerticalSplit1
      // 
      this.VerticalSplit1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.VerticalSplit1.Location = new System.Drawing.Point(0, 0);
      this.VerticalSplit1.Margin = new System.Windows.Forms.Padding(0);
      this.VerticalSplit1.Name = "VerticalSplit1";
      this.VerticalSplit1.Size = new System.Drawing.Size(639, 334);
      this.VerticalSplit1.SplitterDistance = 211;
      this.VerticalSplit1.SplitterWidth = 1;
      this.VerticalSplit1.TabIndex = 0;
      // 
      // tabControlBottom
      // 
      this.tabControlBottom.Alignment = System.Windows.Forms.TabAlignment.Bottom;
      this.tabControlBottom.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControlBottom.Location = new System.Drawing.Point(0, 0);
      this.tabControlBottom.Name = "tabControlBottom";
      this.tabControlBottom.SelectedIndex = 0;
      this.tabControlBottom.Size = new System.Drawing.Size(886, 200);
      this.tabControlBottom.TabIndex = 0;
      // 
      // toolStrip
      // 
      this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.toolStripUndoButton,
        this.toolStripRedoButton,
        this.toolStripSeparator1,
        this.toolStripButtonOpenFilter,
        this.toolStripLabelWildcardFilter,
        this.toolStripTextBoxFilter,
        this.toolStripButtonClearFilter,
        this.toolStripLabelStandardFilters});
      this.toolStrip.Location = new System.Drawing.Point(0, 0);
      this.toolStrip.Name = "toolStrip";
      this.toolStrip.Size = new System.Drawing.Size(888, 27);
      this.toolStrip.TabIndex = 0;
      this.toolStrip.Text = "toolStrip1";
      // 
      // toolStripUndoButton
      // 
      this.toolStripUndoButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripUndoButton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripUndoButton.Image")));
      this.toolStripUndoButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripUndoButton.Name = "toolStripUndoButton";
      this.toolStripUndoButton.Size = new System.Drawing.Size(23, 24);
      this.toolStripUndoButton.Text = "Undo";
      this.toolStripUndoButton.ToolTipText = "Undo";
      // 
      // toolStripRedoButton
      // 
      this.toolStripRedoButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripRedoButton.Image = ((System.Drawing.Image)(resources.GetObject("toolStripRedoButton.Image")));
      this.toolStripRedoButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripRedoButton.Name = "toolStripRedoButton";
      this.toolStripRedoButton.Size = new System.Drawing.Size(23, 24);
      this.toolStripRedoButton.Text = "Redo";
      this.toolStripRedoButton.ToolTipText = "Redo";
      // 
      // toolStripSeparator1
      // 
      this.toolStripSeparator1.Name = "toolStripSeparator1";
      this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
      // 
      // toolStripButtonOpenFilter
      // 
      this.toolStripButtonOpenFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButtonOpenFilter.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonOpenFilter.Image")));
      this.toolStripButtonOpenFilter.ImageTransparentColor = System.Drawing.Color.Transparent;
      this.toolStripButtonOpenFilter.Name = "toolStripButtonOpenFilter";
      this.toolStripButtonOpenFilter.Size = new System.Drawing.Size(23, 24);
      this.toolStripButtonOpenFilter.Text = "Open Filter Configuration dialog";
      this.toolStripButtonOpenFilter.ToolTipText = "Open Filter Configuration dialog";
      this.toolStripButtonOpenFilter.Click += new System.EventHandler(this.toolStripButtonOpenFilter_Click);
      // 
      // toolStripLabelWildcardFilter
      // 
      this.toolStripLabelWildcardFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.toolStripLabelWildcardFilter.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.toolStripLabelWildcardFilter.Name = "toolStripLabelWildcardFilter";
      this.toolStripLabelWildcardFilter.Size = new System.Drawing.Size(44, 24);
      this.toolStripLabelWildcardFilter.Text = "  Filter:";
      this.toolStripLabelWildcardFilter.ToolTipText = "Wildcard Filter";
      // 
      // toolStripTextBoxFilter
      // 
      this.toolStripTextBoxFilter.AutoToolTip = true;
      this.toolStripTextBoxFilter.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.toolStripTextBoxFilter.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.toolStripTextBoxFilter.Margin = new System.Windows.Forms.Padding(1, 1, -1, 2);
      this.toolStripTextBoxFilter.MaxLength = 100;
      this.toolStripTextBoxFilter.Name = "toolStripTextBoxFilter";
      this.toolStripTextBoxFilter.Size = new System.Drawing.Size(150, 24);
      this.toolStripTextBoxFilter.TextBox.MinimumSize = new System.Drawing.Size(150, 0);
      this.toolStripTextBoxFilter.ToolTipText = "Wildcard Filter text";
      this.toolStripTextBoxFilter.Leave += new System.EventHandler(this.toolStripTextBoxFilter_Leave);
      this.toolStripTextBoxFilter.KeyDown += new System.Windows.Forms.KeyEventHandler(this.toolStripTextBoxFilter_KeyDown);
      this.toolStripTextBoxFilter.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.toolStripTextBoxFilter_KeyPress);
      this.toolStripTextBoxFilter.KeyUp += new System.Windows.Forms.KeyEventHandler(this.toolStripTextBoxFilter_KeyUp);
      // 
      // toolStripButtonClearFilter
      // 
      this.toolStripButtonClearFilter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
      this.toolStripButtonClearFilter.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonClearFilter.Image")));
      this.toolStripButtonClearFilter.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
      this.toolStripButtonClearFilter.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
      this.toolStripButtonClearFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.toolStripButtonClearFilter.Margin = new System.Windows.Forms.Padding(-2, 1, 0, 2);
      this.toolStripButtonClearFilter.Name = "toolStripButtonClearFilter";
      this.toolStripButtonClearFilter.Size = new System.Drawing.Size(23, 24);
      this.toolStripButtonClearFilter.Text = "Clear Filter (Esc)";
      this.toolStripButtonClearFilter.Click += new System.EventHandler(this.toolStripButtonClearFilter_Click);
      // 
      // toolStripLabelStandardFilters
      // 
      this.toolStripLabelStandardFilters.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.toolStripLabelStandardFilters.Name = "toolStripLabelStandardFilters";
      this.toolStripLabelStandardFilters.Size = new System.Drawing.Size(96, 24);
      this.toolStripLabelStandardFilters.Text = "Standard Filter: ";
      this.toolStripLabelStandardFilters.ToolTipText = "Standard Filters selected in the Filter Configuration dialog";
      // 
      // imageListToolFilterButton
      // 
      this.imageListToolFilterButton.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListToolFilterButton.ImageStream")));
      this.imageListToolFilterButton.TransparentColor = System.Drawing.Color.Transparent;
      this.imageListToolFilterButton.Images.SetKeyName(0, "toolStripButtonOpenFilter");
      this.imageListToolFilterButton.Images.SetKeyName(1, "toolStripButtonOpenFilterUsed");
      // 
      // MainGUI
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(888, 612);
      this.Controls.Add(this.mainPanel);
      this.Controls.Add(this.menuStrip);
      this.KeyPreview = true;
      this.MainMenuStrip = this.menuStrip;
      this.Name = "MainGUI";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "ECU Interface Manager";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainGUI_FormClosing);
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainGUI_FormClosed);
      this.Load += new System.EventHandler(this.MainGUI_Load);
      this.VisibleChanged += new System.EventHandler(this.MainGUI_VisibleChanged);
      this.statusStrip.ResumeLayout(false);
      this.statusStrip.PerformLayout();
      this.mainPanel.ResumeLayout(false);
      this.mainPanel.PerformLayout();
      this.HorizontalSplit.Panel1.ResumeLayout(false);
      this.HorizontalSplit.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.HorizontalSplit)).EndInit();
      this.HorizontalSplit.ResumeLayout(false);
      this.VerticalSplit.Panel2.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.VerticalSplit)).EndInit();
      this.VerticalSplit.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.VerticalSplit1)).EndInit();
      this.VerticalSplit1.ResumeLayout(false);
      this.toolStrip.ResumeLayout(false);
      this.toolStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
    #region Init

    /// <summary>
    /// Must run after InitializeComponent because it uses the tool strip and split containers
    /// created there. It builds the three custom tab panes (only the middle one gets true), adds
    /// the Match case box, docks the panes, widens the splitters to 2 and creates both timers.
    /// </summary>
    private void InitializeTabsComponent()
    {
      this.Icon = Resources.ApplIco;
      this.tabControlLeft = new CustomTabCtrl(this, false);
      this.tabControlMiddle = new CustomTabCtrl(this, true);
      this.tabControlRight = new CustomTabCtrl(this, false);

      this.checkBoxSearchCaseSensitive = new System.Windows.Forms.CheckBox();
      this.checkBoxSearchCaseSensitive.Text = "Match case";
      this.checkBoxSearchCaseSensitive.Size = new System.Drawing.Size(120, 22);
      // Places the check box right after the clear button. With eight designer items the clear
      // button is at index 6, so the box goes to index 7, just before the Standard Filter label.
      this.toolStrip.Items.Insert(this.toolStrip.Items.IndexOf(this.toolStripButtonClearFilter) + 1, new ToolStripControlHost(this.checkBoxSearchCaseSensitive));

      this.mainPanel.SuspendLayout();
      this.HorizontalSplit.Panel1.SuspendLayout();
      this.HorizontalSplit.Panel2.SuspendLayout();
      this.HorizontalSplit.SuspendLayout();
      this.VerticalSplit.Panel1.SuspendLayout();
      this.VerticalSplit.Panel2.SuspendLayout();
      this.VerticalSplit.SuspendLayout();
      this.VerticalSplit1.Panel1.SuspendLayout();
      this.VerticalSplit1.Panel2.SuspendLayout();
      this.VerticalSplit1.SuspendLayout();
      this.tabControlBottom.SuspendLayout();
      this.toolStrip.SuspendLayout();
      this.SuspendLayout();
      
      // Minimum sizes of 25 leave room for a splitter distance of 333 inside a width of 636, since
      // 333 + 2 + 25 stays below 636.
      this.VerticalSplit1.Panel1MinSize = 25;
      this.VerticalSplit1.Panel2MinSize = 25;
      this.VerticalSplit1.Size = new Size(636, 340);
      this.VerticalSplit1.SplitterDistance = 333;

      this.VerticalSplit.Panel1.Controls.Add(this.tabControlLeft);
      this.VerticalSplit.Panel1MinSize = 25;
      // 
      // tabControlLeft
      // 
      this.tabControlLeft.BackColor = Color.White;
      this.tabControlLeft.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControlLeft.Location = new System.Drawing.Point(0, 0);
      this.tabControlLeft.MinimumSize = new System.Drawing.Size(25, 25);
      this.tabControlLeft.Name = "tabControlLeft";
      this.tabControlLeft.Size = new System.Drawing.Size(248, 340);
      this.tabControlLeft.TabIndex = 0;
      
      this.VerticalSplit1.Panel1.Controls.Add(this.tabControlMiddle);
      this.VerticalSplit1.Panel1MinSize = 25;
      this.VerticalSplit1.Panel2.Controls.Add(this.tabControlRight);
      this.VerticalSplit1.Size = new System.Drawing.Size(636, 340);
      this.VerticalSplit1.Panel2MinSize = 25;
      this.VerticalSplit1.SplitterDistance = 333;
      this.VerticalSplit1.TabIndex = 0;
      // 
      // tabControlMiddle
      // 
      this.tabControlMiddle.BackColor = Color.White;
      this.tabControlMiddle.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControlMiddle.Location = new System.Drawing.Point(0, 0);
      this.tabControlMiddle.MinimumSize = new System.Drawing.Size(25, 25);
      this.tabControlMiddle.Name = "tabControlMiddle";
      this.tabControlMiddle.Size = new System.Drawing.Size(333, 340);
      this.tabControlMiddle.TabIndex = 0;
      // 
      // tabControlRight
      // 
      this.tabControlRight.BackColor = Color.White;
      this.tabControlRight.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControlRight.Location = new System.Drawing.Point(0, 0);
      this.tabControlRight.MinimumSize = new System.Drawing.Size(25, 25);
      this.tabControlRight.Name = "tabControlRight";
      this.tabControlRight.Size = new System.Drawing.Size(299, 340);
      this.tabControlRight.TabIndex = 0;


      this.HorizontalSplit.SplitterWidth = 2;
      this.VerticalSplit.SplitterWidth = 2;
      this.VerticalSplit1.SplitterWidth = 2;

      this.mainPanel.ResumeLayout(false);
      this.mainPanel.PerformLayout();
      this.HorizontalSplit.Panel1.ResumeLayout(false);
      this.HorizontalSplit.Panel2.ResumeLayout(false);
      this.HorizontalSplit.ResumeLayout(false);
      this.VerticalSplit.Panel1.ResumeLayout(false);
      this.VerticalSplit.Panel2.ResumeLayout(false);
      this.VerticalSplit.ResumeLayout(false);
      this.VerticalSplit1.Panel1.ResumeLayout(false);
      this.VerticalSplit1.Panel2.ResumeLayout(false);
      this.VerticalSplit1.ResumeLayout(false);
      this.tabControlBottom.ResumeLayout(false);
      this.toolStrip.ResumeLayout(false);
      this.toolStrip.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

      // Started only from FormClosed, so the process ends about one second after the window
      // closes.
      exitTimer = new System.Timers.Timer();
      exitTimer.Interval = 1000;
      exitTimer.Elapsed += new ElapsedEventHandler(exitTimer_Elapsed);

      // Enter starts this timer, and its single tick applies the filter 100 ms later.
      filterTimer = new System.Windows.Forms.Timer();
      filterTimer.Interval = 100;
      filterTimer.Tick += new System.EventHandler(this.filterTimer_Tick);
    }

    /// <summary>
    /// Stops first so the event cannot repeat. Environment.Exit(0) ends the process even if other
    /// threads still run. Any exception it raises is ignored.
    /// </summary>
    private void exitTimer_Elapsed(object sender, System.EventArgs e)
    {
      exitTimer.Stop();
      try
      {
        Environment.Exit(0);
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Stops before filtering so one Enter press leads to exactly one SetFilter call.
    /// </summary>
    private void filterTimer_Tick(object sender, System.EventArgs e)
    {
      filterTimer.Stop();
      SetFilter();
    }
    #endregion
    #region IFMainGUI

    /// <summary>
    /// Call order matters. The library is initialised and given this form and the File menu before
    /// children load. The View, Export and Help menus are added afterwards. The call returns only
    /// after Application.Run ends.
    /// </summary>
    public void Start(Container Handle, Container flags)
    {
      handle = Handle;
      this.flags = flags;

      // The configuration object is created by name, and three of its interfaces are used for
      // init, parent registration and menus.
      Object guiConfiguration = Object.CreateObject<Object>("torneTec.EIF.GuiConfiguration");
      ifGUILib = Object.GetInterface<IFGUILibrary>(guiConfiguration);
      ifGUILib.Init(Handle, flags);
      IFGUILibrarySetGetObject setGetObject = Object.GetInterface<IFGUILibrarySetGetObject>(guiConfiguration);
      setGetObject.SetParentObject(this);
      IFGUILibrarySetMenu setMenu = Object.GetInterface<IFGUILibrarySetMenu>(guiConfiguration);
      setMenu.SetMenuFile(menuStrip);

      // The helper wires the undo and redo buttons. ProcessCmdKey's Ctrl+Z and Ctrl+Y reach it by
      // clicking these buttons.
      Object undoRedoHelper = Object.CreateObject<Object>("torneTec.EIF.UndoRedoHelper");
      IFUndoRedo undoRedo = Object.GetInterface<IFUndoRedo>(undoRedoHelper);
      undoRedo.InitUndoRedoControls(toolStripUndoButton, toolStripRedoButton);

      object mainGuiObject = Object.CreateObject<Object>("torneTec.EIF.MainGUI");
      IEnumerable<string> childNames = Object.GetChildNames(mainGuiObject);
      foreach (string childName in childNames)
      {
        IFGUILibraryLoadControl loadControl = Object.GetInterface<IFGUILibraryLoadControl>(mainGuiObject, childName);
        // Children with no load interface or with an empty name are skipped.
        if (loadControl == null || childName == "")
          continue;

        string position = loadControl.GetPosition();
        string viewName = null;
        Control parent = null;
        string title = "";
        // An unknown position leaves parent null, so that child is skipped. For "bottom" a new
        // page is added first, with TabIndex equal to the current page count (the third page gets
        // 2).
        switch (position)
        {
          case "left":
            parent = tabControlLeft;
            title = "Library";
            break;
          case "middle":
            parent = tabControlMiddle;
            title = "Configuration";
            ifTreeViewControlMiddle = loadControl;
            break;
          case "right":
            parent = tabControlRight;
            title = "Properties";
            break;
          case "bottom":
            TabPage tabPage = new TabPage();
            tabPage.TabIndex = tabControlBottom.TabCount;
            tabPage.UseVisualStyleBackColor = true;
            tabControlBottom.Controls.Add(tabPage);
            parent = tabPage;
            break;
        }

        if (parent != null)
        {
          // Load returns the control and the view name. If it returns null, nothing is added to a
          // side pane, but a bottom tab page created above remains in the strip.
          Control control = loadControl.Load(parent, out viewName);
          if (control != null)
          {
            // Bottom controls go straight into their tab page, which takes the view name as its
            // text. Side controls become a new page in the custom tab pane, and the pane title is
            // set.
            if (position == "bottom")
            {
              (parent as TabPage).Controls.Add(control);
              (parent as TabPage).Text = viewName;
            }
            else
            {
              (parent as CustomTabCtrl).AddNewPage(viewName, control);
              (parent as CustomTabCtrl).SetTitle(title);
            }
            control.Dock = DockStyle.Fill;
            control.Show();
          }
        }
      }

      // Runs after every child is loaded, so the library learns which middle page is currently
      // visible.
      ifGUILib.SetConfigurationVisibleTreeCtrl(tabControlMiddle.GetVisiblePage());
      setMenu.SetMenuView(menuStrip);
      setMenu.SetMenuExport(menuStrip);
      setMenu.SetMenuHelp(menuStrip);

      Object tool = Handle.Get<Object>("Tool");
      IFMsg = Object.GetInterface<IFMessages>(tool);
      IFMsg.AddMessage(MessageType.Info, "GUI.Base", null, "Application started!", new object[0]);
      // Forces the window to the front at startup; MainGUI_Load clears it again.
      TopMost = true;
      try
      {
        // Blocks until the form closes. An exception escaping the loop is logged and the log is
        // saved instead of being rethrown.
        Application.Run(this);
      }
      catch (Exception ex)
      {
        IFMsg.AddMessage(MessageType.Error, "GUI.Base", null, ex.ToString(), new object[0]);
        IFMsg.SaveLogMessages();
      }
    }

    /// <summary>
    /// The parent must be a CustomTabCtrl; any other control makes the as-cast null, and the next
    /// line throws.
    /// </summary>
    public void AddNewControl(Control parent, string viewName, Control page)
    {
      CustomTabCtrl tabCtrl = parent as CustomTabCtrl;
      tabCtrl.AddNewPage(viewName, page);
    }

    public void RemoveControl(Control parent, Control page)
    {
      CustomTabCtrl tabCtrl = parent as CustomTabCtrl;
      tabCtrl.RemovePage(page);
    }

    /// <summary>
    /// Modal; it is disposed once the user closes it.
    /// </summary>
    public void OpenAboutDlg()
    {
      AboutBox aboutBox = new AboutBox();
      aboutBox.ShowDialog();
      aboutBox.Dispose();
    }

    /// <summary>
    /// Shows the flags dialog seeded with initial. Only on OK is true returned along with the
    /// dialog's flag list; otherwise current is null.
    /// </summary>
    public bool OpenSetDebugFlagsDlg(List<string> initial, out List<string> current)
    {
      SetDebugFlags dialog = new SetDebugFlags(initial);
      DialogResult result = dialog.ShowDialog();
      dialog.Dispose();
      if (result == DialogResult.OK)
      {
        current = dialog.flags;
        return true;
      }
      current = null;
      return false;
    }

    /// <summary>
    /// When filterUsed is true, the icon switches to the "used" image. A non-empty summary is shown
    /// and turns red if it contains "filtered out!", for example "3 items filtered out!". When
    /// false, the icon resets and the label hides.
    /// </summary>
    public void SetToolStripFilterIcon(bool filterUsed, string filtersSet)
    {
      if (filterUsed)
      {
        toolStripButtonOpenFilter.Image = imageListToolFilterButton.Images["toolStripButtonOpenFilterUsed"];
        toolStripButtonOpenFilter.Checked = true;
        if (string.IsNullOrEmpty(filtersSet))
        {
          toolStripLabelStandardFilters.Visible = false;
          return;
        }
        toolStripLabelStandardFilters.Text = filtersSet;
        toolStripLabelStandardFilters.Visible = true;
        if (filtersSet.Contains("filtered out!"))
        {
          toolStripLabelStandardFilters.ForeColor = Color.Red;
          return;
        }
        toolStripLabelStandardFilters.ForeColor = toolStrip.ForeColor;
        return;
      }
      toolStripButtonOpenFilter.Image = imageListToolFilterButton.Images["toolStripButtonOpenFilter"];
      toolStripButtonOpenFilter.Checked = false;
      toolStripLabelStandardFilters.Visible = false;
    }

    public void ShowWaitCursor(bool show)
    {
      if (show)
      {
        this.Cursor = Cursors.WaitCursor;
        return;
      }
      this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Reuses the clear button's handler, which does nothing if the box is already empty.
    /// </summary>
    public void ClearFilter()
    {
      toolStripButtonClearFilter_Click(null, null);
    }

    /// <summary>
    /// Requires that a middle child was loaded and that it implements IFGUITreeViewSearch.
    /// </summary>
    public void ClearSearchBuffer()
    {
      ((IFGUITreeViewSearch)ifTreeViewControlMiddle).ClearSearchBuffer();
    }
    #endregion
    #region  Main form events (private)
    // Main form events

    private void MainGUI_FormClosing(object sender, FormClosingEventArgs e)
    {
      // A second close request while one is pending is cancelled.
      if (closeInProgress)
      {
        e.Cancel = true;
        return;
      }
      closeInProgress = true;

      // If the library refuses to exit, the flag is reset so the user can try to close again
      // later.
      if (ifGUILib.ApplicationExit() == false)
      {
        closeInProgress = false;
        e.Cancel = true;
        return;
      }
      IFMsg.SaveLogMessages();
    }

    private void MainGUI_FormClosed(object sender, FormClosedEventArgs e)
    {
      // Starts the forced exit; see exitTimer_Elapsed.
      exitTimer.Start();
    }

    private void MainGUI_Load(object sender, EventArgs e)
    {
      // Undoes the TopMost set in Start once the form has loaded.
      TopMost = false;
    }

    /// <summary>
    /// Each time the form becomes visible, the library is notified and a project named under
    /// "LoadProject" is opened if one is set.
    /// </summary>
    private void MainGUI_VisibleChanged(object sender, EventArgs e)
    {
      if (Visible)
      {
        ifGUILib.MainGUIVisible();
        string loadProject = handle.Get<string>("LoadProject");
        if (!string.IsNullOrEmpty(loadProject))
        {
          ifGUILib.OpenProject(loadProject);
        }
      }
    }
    #endregion
    #region Toolstrip events

    private void toolStripButtonOpenFilter_Click(object sender, EventArgs e)
    {
      ifGUILib.OpenFilterDialog();
    }
    /// <summary>
    /// Handles paste, Enter and Escape itself. Editing and navigation keys set skipKeyPress, so
    /// KeyPress does not filter their characters.
    /// </summary>
    private void toolStripTextBoxFilter_KeyDown(object sender, KeyEventArgs e)
    {
      skipKeyPress = false;

      if (Keys.V == e.KeyCode && e.Control)
      {
        // Example with Match case off: "ab-c.1" becomes "AB-C.1", and cleaning removes "-" to give
        // "ABC.1".
        string s = Clipboard.GetText();
        if (!checkBoxSearchCaseSensitive.Checked)
        {
          s = s.ToUpper();
        }
        s = CleanClipboard(s);
        InsertText(s);
       // Suppressing stops the default paste from also inserting the raw clipboard text.
       e.SuppressKeyPress = true;
       e.Handled = true;
       return;
      }

      if (Keys.Return == e.KeyCode)
      {
          e.SuppressKeyPress = true;
          e.Handled = true;
          // Only changed text schedules the filter, so repeated Enter presses on the same text do
          // nothing.
          if (toolStripTextBoxFilter.Text != oldFilter)
          {
              filterTimer.Start();
          }
          return;
      }
      if (Keys.Escape == e.KeyCode)
      {
        toolStripButtonClearFilter_Click(null, null);
        skipKeyPress = true;
        return;
      }
       
      if (Keys.Back == e.KeyCode || Keys.Delete == e.KeyCode || Keys.Insert == e.KeyCode ||
          Keys.ControlKey == e.KeyCode || Keys.Menu == e.KeyCode || Keys.ShiftKey == e.KeyCode || Keys.Capital == e.KeyCode || Keys.Alt == e.KeyCode ||
          Keys.Left == e.KeyCode || Keys.Right == e.KeyCode || Keys.Home == e.KeyCode || Keys.End == e.KeyCode)
      {
        skipKeyPress = true;
        return;
      }
    }
    private string CleanClipboard(string str)
    {
      // Removes every run of characters other than word characters, square brackets, dots and
      // asterisks.
      Regex pattern = new Regex(@"[^\w\[\]\.\*]+", RegexOptions.Compiled);
      return pattern.Replace(str, "");
    }
    private void InsertText(string text)
    {
      // Replaces the selection and puts the caret after the inserted text. Example: "ABCD" with
      // start 1, length 2, inserting "X" gives "AXD" with the caret at 2.
      int pos = toolStripTextBoxFilter.SelectionStart;
      int len = pos + toolStripTextBoxFilter.SelectionLength;
      toolStripTextBoxFilter.Text = toolStripTextBoxFilter.Text.Substring(0, pos) + text + toolStripTextBoxFilter.Text.Substring(len);
      toolStripTextBoxFilter.SelectionStart = pos + text.Length;
    }

    /// <summary>
    /// Allowed characters pass through, uppercased unless Match case is checked. Other symbol,
    /// punctuation, separator or number characters are rejected by setting Handled. Characters in
    /// none of those classes pass through unchanged.
    /// </summary>
    private void toolStripTextBoxFilter_KeyPress(object sender, KeyPressEventArgs e)
    {

      if (!skipKeyPress)
      {
        Regex pattern = new Regex(@"[\w\[\]\.\*]+", RegexOptions.Compiled);
        string key = e.KeyChar.ToString();
        if (pattern.IsMatch(key))
        {
          if (!checkBoxSearchCaseSensitive.Checked)
          {
            e.KeyChar = key.ToUpper()[0];
          }
          return;
        }

        if (char.IsSymbol(key, 0))
        {
          e.Handled = true;
        }
        if (char.IsPunctuation(key, 0))
        {
          e.Handled = true;
        }
        if (char.IsSeparator(key, 0))
        {
          e.Handled = true;
        }
        if (char.IsNumber(key, 0))
        {
          e.Handled = true;
        }
      }
    }

    /// <summary>
    /// Applies changed text right away, without going through the timer.
    /// </summary>
    private void toolStripTextBoxFilter_Leave(object sender, System.EventArgs e)
    {
        if (toolStripTextBoxFilter.Text != oldFilter)
        {
          SetFilter();
        }
    }
    /// <summary>
    /// Sends the text and the case flag to the library and records the text as oldFilter.
    /// </summary>
    private void SetFilter()
    {
      ifGUILib.SetFilters(toolStripTextBoxFilter.Text, checkBoxSearchCaseSensitive.Checked);
      oldFilter = toolStripTextBoxFilter.Text;
    }

    private void toolStripTextBoxFilter_KeyUp(object sender, KeyEventArgs e)
    {

    }

    /// <summary>
    /// Ctrl+Z and Ctrl+Y work from any focused control and are consumed. F1 opens help but still
    /// falls through to base handling. Escape is consumed only when the filter box has focus.
    /// </summary>
    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
      if (keyData == (Keys.Z | Keys.Control))
      {
        toolStripUndoButton.PerformClick();
        return true;
      }

      if (keyData == (Keys.Y | Keys.Control))
      {
        toolStripRedoButton.PerformClick();
        return true;
      }
      if (keyData == Keys.F1)
      {
        OnlineHelp.OpenContentsHelp(this);
      }
      
      if (keyData == Keys.Escape && toolStripTextBoxFilter.Focused)
      {
        toolStripButtonClearFilter_Click(null, null);
        return true;
      }
      return base.ProcessCmdKey(ref msg, keyData);
    }

    /// <summary>
    /// An empty box returns early, so no empty filter is sent twice. Otherwise the text is cleared
    /// and the empty filter is applied.
    /// </summary>
    private void toolStripButtonClearFilter_Click(object sender, System.EventArgs e)
    {
      if (string.IsNullOrEmpty(toolStripTextBoxFilter.Text))
        return;

      toolStripTextBoxFilter.Text = "";
      SetFilter();
    }
    #endregion
  }
}
