using torneTec.EIF.GUI.Base;
using torneTec.EIF.GUI.Definitions;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using torneTec.EIF.GUI.Base.Properties;
using System.Threading;
using torneTec.EIF.GUI.Definitions.Interfaces;
namespace torneTec.EIF.GUI.Base
{
  public class ReplaceDialog : System.Windows.Forms.Form, torneTec.EIF.GUI.Definitions.Interfaces.IFMessagesReplace
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private Button YesButton;
    private Button NoButton;
    private Label ReplaceLabel;

    private object baseObject;
    private ReplaceDialog ReplaceDlg;
    private static Thread workerThread = null;
    private static bool doStop = false;
    private static bool dialogShown = false;
    private static DialogResult dialogres = DialogResult.Cancel;
    private static string msgText;
    private static int dlgWidth;


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReplaceDialog));
      this.YesButton = new System.Windows.Forms.Button();
      this.NoButton = new System.Windows.Forms.Button();
      this.ReplaceLabel = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // YesButton
      // 
      this.YesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.YesButton.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.YesButton.Location = new System.Drawing.Point(117, 55);
      this.YesButton.Name = "YesButton";
      this.YesButton.Size = new System.Drawing.Size(75, 23);
      this.YesButton.TabIndex = 1;
      this.YesButton.Text = "Yes";
      this.YesButton.UseVisualStyleBackColor = true;
      this.YesButton.Click += new System.EventHandler(this.YesButton_Click);
      // 
      // NoButton
      // 
      this.NoButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.NoButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.NoButton.Location = new System.Drawing.Point(198, 55);
      this.NoButton.Name = "NoButton";
      this.NoButton.Size = new System.Drawing.Size(75, 23);
      this.NoButton.TabIndex = 0;
      this.NoButton.Text = "No";
      this.NoButton.UseVisualStyleBackColor = true;
      this.NoButton.Click += new System.EventHandler(this.NoButton_Click);
      // 
      // ReplaceLabel
      // 
      this.ReplaceLabel.AutoSize = true;
      this.ReplaceLabel.Location = new System.Drawing.Point(12, 9);
      this.ReplaceLabel.Name = "ReplaceLabel";
      this.ReplaceLabel.Size = new System.Drawing.Size(256, 39);
      this.ReplaceLabel.TabIndex = 2;
      this.ReplaceLabel.Text = "Do you want to replace the existing Software Module\r\nthat is the target of the \r\nd" +
          "rop operation?";
      // 
      // ReplaceDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(285, 88);
      this.ControlBox = false;
      this.Controls.Add(this.ReplaceLabel);
      this.Controls.Add(this.NoButton);
      this.Controls.Add(this.YesButton);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "ReplaceDialog";
      this.ShowIcon = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Replace Software Module?";
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
    
    /// <summary>
    /// Starts a separate thread that owns the dialog's message loop and blocks until that thread
    /// has shown the form; nothing happens if this instance already holds a dialog.
    /// </summary>
    public void DialogShow()
    {
      // A dialog that DialogClose has stopped is let close first, so its worker still sees doStop.
      if (doStop && workerThread != null)
        workerThread.Join();
      if (ReplaceDlg == null)
      {
        dialogShown = false;
        doStop = false;
        dialogres = DialogResult.Cancel;
        workerThread = new Thread(new ThreadStart(ThreadWorker));
        workerThread.Start();

        while (!(workerThread.IsAlive && dialogShown))
        {
          Thread.Sleep(1);
        }
      }
    }

    /// <summary>
    /// Runs on the dialog thread: creates, shows and pumps the form with DoEvents every 100 ms
    /// until doStop is set, then closes it on the same thread that created it.
    /// </summary>
    private void ThreadWorker()
    {
      System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
      ReplaceDlg = new ReplaceDialog();
      ReplaceDlg.ReplaceLabel.Text = msgText;

      // Reading Handle forces the window handle to be created on this thread, so the form belongs
      // to it.
      IntPtr h = ReplaceDlg.Handle;

      ReplaceDlg.TopMost = true;
      ReplaceDlg.Show();
      dialogShown = true;

      while (!doStop)
      {
        System.Windows.Forms.Application.DoEvents();
        Thread.Sleep(100);
      }

      ReplaceDlg.TopMost = false;
      ReplaceDlg.Close();
      ReplaceDlg = null;
      dialogShown = false;
    }

    /// <summary>
    /// Only sets the stop flag; the form is closed later by the worker loop, within about 100 ms.
    /// </summary>
    public static void DialogClose()
    {
      doStop = true;
      System.Windows.Forms.Application.DoEvents();
      Thread.Sleep(10);
    }

    /// <summary>
    /// Set the text to display
    /// </summary>
    /// <param name="text"></param>
    public void ShowMe(string text)
    {
      msgText = text;

      //calculate max width of message, three lines
      //at the end add an additional 35 pixel 
      //to leave enough space at the borders of the label
      string rest = msgText;
      // Each of the three lines is measured and the widest one is kept. A text with fewer lines
      // measures its last line again where a "\n" is missing.
      int nlPos= msgText.IndexOf("\n");
      string line = nlPos < 0 ? rest : rest.Substring(0, nlPos);
      int len1 = TextRenderer.MeasureText(line, this.Font).Width;

      rest = rest.Substring(nlPos+1);
      nlPos= rest.IndexOf("\n");
      line = nlPos < 0 ? rest : rest.Substring(0, nlPos);
      int len2 = TextRenderer.MeasureText(line, this.Font).Width;
      if (len1<len2)
        len1 = len2;

      rest= rest.Substring(nlPos + 1);
      int len3 = TextRenderer.MeasureText(rest, this.Font).Width;
      if (len1<len3)
        len1 = len3;

      // Example: widest line 300 px gives a dialog width of 335.
      dlgWidth = len1+35;

      DialogShow();
      Thread.Sleep(100);
    }

    /// <summary>
    /// Check if the call at the defined title is closed.
    /// </summary>
    /// <returns>True if form was closed by the user otherwise false</returns>
    public bool ClosedMe()
    {
      System.Threading.Thread.Sleep(10);
      return(!dialogShown);
    }

    /// <summary>
    /// Get the result of the dialog after its closing
    /// </summary>
    /// <returns></returns>
    public DialogResult GetDialogClosedResult()
    {
      return dialogres;
    }

    #region constructor

    public ReplaceDialog(object baseObject)
    {
      this.baseObject = baseObject;
      this.InitializeComponent();

      //set icon
      this.Icon = Resources.ApplIco;
    }

    public ReplaceDialog()
    {
      this.InitializeComponent();

      //set icon
      this.Icon = Resources.ApplIco;

      // Only widens the form, never narrows it below the designer width of 285. dlgWidth is static
      // and is set by ShowMe before DialogShow creates this instance.
      if (dlgWidth>ClientSize.Width)
        ClientSize = new System.Drawing.Size(dlgWidth, ClientSize.Height);
    }

    #endregion

    #region button events

    private void YesButton_Click(object sender, EventArgs e)
    {
      // The result is kept in a static field so GetDialogClosedResult can read it after the form
      // is gone.
      dialogres = DialogResult.OK;
      DialogClose();
    }

    private void NoButton_Click(object sender, EventArgs e)
    {
      dialogres = DialogResult.Cancel;
      DialogClose();
    }

    #endregion
  }
}
