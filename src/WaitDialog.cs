/*
 * Shows a progress window with up to five label-and-bar pairs, one per progress handle, run by its
 * own worker thread that creates the window, pumps its messages and rebuilds its controls.
 * GetProgressHandle registers a SenderObject under Mtx and calls Start, which launches the worker
 * if needed and waits until the rebuild flag updateDialog is cleared. AddMessage updates a
 * handle's label and bar, marshalling to the worker thread, and raises the bars of earlier handles
 * from the same thread. ReleaseProgressHandle and CloseDialog remove handles and call Stop, which
 * rebuilds the remaining bars or ends the worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.EIF.Messages.Definitions.Interfaces;
using System.Threading;
using torneTec.EIF.GUI.Base.Properties;

namespace torneTec.EIF.GUI.Base
{
  public class WaitDialog : Form, IFMessagesProgress 
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    /// <summary>
    /// Parallel lists: the handle at index i belongs to the SenderObject at index i, kept in
    /// registration order, which AddMessage reads as parents before children.
    /// </summary>
    private List<int> sendersKeys = new List<int>();
    private List<SenderObject> sendersObjs = new List<SenderObject>();

    private object baseObject;

    /// <summary>
    /// The separate window that the worker thread creates and shows; the instance receiving the
    /// calls holds the lists and the thread.
    /// </summary>
    private WaitDialog waitDlg;
    // While it runs, the caller does not pump messages: Mono's X11 driver handles the X events of
    // all windows on whichever thread pumps, with state shared between threads and not locked.
    private Thread workerThread;
    /// <summary>
    /// Set by Stop to end the worker's loop; Start waits while it is set and a worker still exists.
    /// </summary>
    private bool doStop;
    /// <summary>
    /// Set by the worker once its window is shown; Start spins until then.
    /// </summary>
    private bool dialogShown;

    /// <summary>
    /// Guards sendersKeys and sendersObjs and orders rebuilds against handle changes.
    /// </summary>
    private Mutex Mtx = new Mutex();
    /// <summary>
    /// Rebuild request: Start and Stop set it and spin until RecreateDialog clears it. Being
    /// static, it is shared by every WaitDialog instance.
    /// </summary>
    private static bool updateDialog = false;
    /// <summary>
    /// Read by the worker on each loop pass to set the window's Visible.
    /// </summary>
    private bool dialogHide;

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
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WaitDialog));
      this.SuspendLayout();
      // 
      // WaitDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(444, 56);
      this.ControlBox = false;
      this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "WaitDialog";
      this.ShowIcon = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Please wait ...";
      this.ResumeLayout(false);

    }

    #endregion
    
    public void Start()
    {
      // A window that Stop is closing is waited out, so that a new one is shown for this handle.
      while (doStop && workerThread != null)
        Thread.Sleep(10);
      lock ((object)updateDialog)
      {
        // Asks the worker to rebuild, so the pair for a just-registered handle appears.
        updateDialog = true;
      }
      // Only the first handle starts a worker; later calls reuse the running one.
      if (waitDlg == null)
      {
        dialogShown = false;
        doStop = false;
        workerThread = new Thread(ThreadWorker);
        workerThread.Name = "Wait dialog working thread";
        workerThread.Start();
        while (!workerThread.IsAlive || !dialogShown)
        {
          Thread.Sleep(10);
        }
      }

      // Blocks until RecreateDialog has built controls for every registered handle, so SetProgress
      // finds them right after.
      while (updateDialog)
      {
        Thread.Sleep(10);
      }

    }

    private void ThreadWorker()
    {
      System.Windows.Forms.WindowsFormsSynchronizationContext.AutoInstall = false;
      waitDlg = new WaitDialog();

      // Reading Handle creates the window on this thread, so calls from other threads must go
      // through Invoke.
      IntPtr h = waitDlg.Handle;

      waitDlg.TopMost = true;
      waitDlg.Show();
      dialogShown = true;

      // Pumps messages every 10 ms and serves rebuild and hide requests until Stop sets doStop.
      while (!doStop)
      {
        waitDlg.Visible = !dialogHide;

        System.Windows.Forms.Application.DoEvents();
        Thread.Sleep(10);
        Thread.CurrentThread.Join(0);
        if (updateDialog)
          RecreateDialog();
      }

      waitDlg.TopMost = false;
      waitDlg.Close();
      // Clearing waitDlg lets the next Start launch a new worker.
      waitDlg = null;
      dialogShown = false;
    }

    public void Stop()
    {
      // The window is torn down only when no handles remain; otherwise the bars are rebuilt for
      // the remaining senders and this call waits for the rebuild.
      // Decided under Mtx, so that a handle taken meanwhile either is counted here or sees doStop.
      Mtx.WaitOne();
      if (sendersObjs.Count == 0)
      {
        doStop = true;
        Mtx.ReleaseMutex();
        // The pause and Join wait for the worker to close the window; clearing workerThread
        // releases a waiting Start.
        System.Threading.Thread.Sleep(200);
        if (workerThread != null)
        {
          workerThread.Join();
          workerThread = null;
        }
      }
      else
      {
        Mtx.ReleaseMutex();
        lock ((object)updateDialog)
        {
          updateDialog = true;
        }
        while (updateDialog)
        {
          System.Threading.Thread.Sleep(10);
        }
      }
    }

    private void RecreateDialog()
    {
      // Current label texts and bar values are collected by handle number before the controls go,
      // so surviving handles keep them.
      Dictionary<int, string> senText = new Dictionary<int, string>();
      Dictionary<int, int> senVal = new Dictionary<int, int>();
      Mtx.WaitOne();
      while (waitDlg.Controls.Count > 0)
      {
        var control = waitDlg.Controls[0];
        var labelNamePrefix = "labelTask";
        var progressBarNamePrefix = "progressBarTask";
        // Names end in the handle number: labelTask3 gives 3.
        if (control.Name.Contains(labelNamePrefix))
        {
          var l = (Label)control;
          int indx = Convert.ToInt32(control.Name.Substring(labelNamePrefix.Length));
          senText.Add(indx, l.Text);
        }

        if (control.Name.Contains(progressBarNamePrefix))
        {
          var pb = (ProgressBar)control;
          int indx = Convert.ToInt32(control.Name.Substring(progressBarNamePrefix.Length));
          senVal.Add(indx, pb.Value);
        }

        // Removing index 0 on each pass empties the collection.
        waitDlg.Controls.Remove(control);
        control.Dispose();
      }

      System.Drawing.Point pt = new System.Drawing.Point(12, 9);
      // Each handle gets a 16 px label and a 16 px bar below it, then 20 px more: starting at Y 9,
      // the bar sits at 25 and the next label at 45.
      foreach (var item in sendersKeys)
      {
        var lab = new System.Windows.Forms.Label();
        var prog = new System.Windows.Forms.ProgressBar();
        lab.Location = pt;
        lab.MaximumSize = new System.Drawing.Size(418, 0);
        lab.MinimumSize = new System.Drawing.Size(418, 0);
        lab.Name = "labelTask" + item;
        lab.Size = new System.Drawing.Size(418, 16);
        lab.Text = "";
        string text;
        if (senText.TryGetValue(item, out text))
        {
          lab.Text = text;
        }

        pt = new System.Drawing.Point(lab.Location.X, lab.Location.Y + 16);
        prog.Location = pt;
        prog.Name = "progressBarTask" + item;
        prog.Size = new System.Drawing.Size(418, 16);

        // New bars start at 1; a kept value is capped at 100.
        prog.Value = 1;
        int val;
        if (senVal.TryGetValue(item, out val))
        {
          prog.Value = val <= 100 ? val : 100;
        }

        // access Handle property to force hosted control creation
        IntPtr h1 = lab.Handle;
        IntPtr h2 = prog.Handle;
        waitDlg.Controls.Add(lab);
        waitDlg.Controls.Add(prog);
        pt.Y += 20;
      }

      // Height follows the last pair: one handle leaves pt.Y at 45, giving a client height of 53.
      waitDlg.ClientSize = new System.Drawing.Size(442, pt.Y + 8);
      waitDlg.MaximumSize = new System.Drawing.Size(450, waitDlg.ClientSize.Height + 26);
      // Minimum equals maximum, so the window cannot be resized.
      waitDlg.MinimumSize = new System.Drawing.Size(waitDlg.MaximumSize.Width, waitDlg.MaximumSize.Height);
      // Cleared before Mtx is released, so a handle added after the loop above sets it again.
      lock ((object)updateDialog)
      {
        updateDialog = false;
      }
      Mtx.ReleaseMutex();
      waitDlg.Invalidate();
      System.Windows.Forms.Application.DoEvents();
    }
    #region Progress calls

    /// <summary>
    /// Returns the lowest free number from 0 to 4, or -1 when all five are taken; the window is
    /// shown before returning.
    /// </summary>
    public int GetProgressHandle(string sender, int stepCount)
    {
      if (workerThread == null)
        System.Windows.Forms.Application.DoEvents();
      Thread.Sleep(10);
      // A new handle makes a hidden window visible again.
      dialogHide = false;

      int progressHandle = 0;
      Mtx.WaitOne();
      while (sendersKeys.Contains(progressHandle))
        progressHandle++;

      if (progressHandle > 4)
      {
        Mtx.ReleaseMutex();
        return -1;
      }
      sendersKeys.Add(progressHandle);
      sendersObjs.Add(new SenderObject(sender, stepCount, progressHandle));
      Mtx.ReleaseMutex();
      Start();
      return progressHandle;
    }

    delegate void SetProgressCallback(int progressHandle, string text, int progress);

    private void SetProgress(int progressHandle, string text, int progress)
    {
      // Calls from other threads are re-run on the worker thread through Invoke; exceptions from
      // Invoke are swallowed.
      if (waitDlg.InvokeRequired)
      {
        SetProgressCallback e = new SetProgressCallback(SetProgress);
        try
        {
          waitDlg.Invoke(e, new object[] { progressHandle, text, progress });
        }
        catch (Exception)
        { }
      }
      else
      {
        Label lab=null;
        ProgressBar prog = null;
        // Finds this handle's pair by name; nothing changes if the rebuild has not created it.
        foreach (Control ctrl in waitDlg.Controls)
        {
          if (ctrl.Name == "labelTask" + progressHandle.ToString())
          {
            lab = (ctrl as Label);
          }
          if (ctrl.Name == "progressBarTask" + progressHandle.ToString())
          {
            prog = (ctrl as ProgressBar);
          }
          if (lab != null && prog != null)
            break;
        }

        if (lab != null && prog != null)
        {
          if (text != null)
          {
            Graphics dc = waitDlg.CreateGraphics();
            Font fnt = lab.Font;
            // Text wider than the label is cut before the first overflowing character and ends in
            // "...": if 30 characters fit and 31 do not, 30 are kept.
            if ((int)dc.MeasureString(text, fnt).Width>lab.Width)
            {
              int width;
              int ret=0;
              for (int i = 0; i < text.Length; i++)
              {
                width = (int)dc.MeasureString(text.Substring(0,i+1), fnt).Width;
                if (width > lab.Width)
                {
                  ret = i;
                  break;
                }
              }
              lab.Text = text.Substring(0,ret) + "...";
            }
            else
            {
              lab.Text = text;
            }
            dc.Dispose();
          }
          // A nonzero value only ever raises the bar; zero switches it to a marquee.
          if (progress!=0)
          {
            if (prog.Value<progress)
              prog.Value = progress;
          }
          else
          {
            prog.Style = ProgressBarStyle.Marquee;
            prog.MarqueeAnimationSpeed = 30;
          }
          System.Windows.Forms.Application.DoEvents();
        }
      }
    }

    /// <summary>
    /// Clamps to the bar range: below 1 gives 2, above 100 gives 100, otherwise truncates, so 37.9
    /// gives 37.
    /// </summary>
    private int ApplyRangeCheck(double value)
    {
      if (value < 1)
        value = 2;
      else if (value > 100)
        value = 100;
      return (int) value;
    }

    public void AddMessage(int progressHandle, int stepNo, string textId, string text, params object[] args)
    {
      Mtx.WaitOne();
      int idx = sendersKeys.IndexOf(progressHandle);
      if (idx < 0)
      {
        Mtx.ReleaseMutex();
        return;
      }

      SenderObject item = sendersObjs[idx];
      // Earlier senders are copied as candidate parents while Mtx is held.
      List<SenderObject> parents = sendersObjs.GetRange(0, idx);
      Mtx.ReleaseMutex();

      // Calls within 200 ms of the last accepted one for this handle are dropped.
      lock (item)
      {
        //only call every 200ms, otherwise
        //actualisation of the dialog needs to much
        //cpu time!
        if (!item.AllowAdd)
          return;
        item.AllowAdd = false;
      }

      string newtext = text;
      string resourceText;
      // Without resource text, text is used as a format string only when args are given.
      if (GetTextFromResource(textId, out resourceText))
      {
        newtext = string.Format(resourceText, args);
      }
      else if (args != null && args.Length > 0)
      {
        newtext = string.Format(text, args);
      }

      // Walks back through earlier senders; each one on the same thread with steps shows its own
      // step plus the fraction its child reached. A parent with StepInc 25 at step 2 and a child
      // at step 3 of 6 gives 25 × (2 + 0.5) = 62.5, shown as 62.
      if (idx > 0)
      {
        bool first = true;
        SenderObject childObj = item;
        while (--idx >= 0)
        {
          SenderObject parentObj = parents[idx];
          if (childObj.ThreadId == parentObj.ThreadId && parentObj.StepInc!=0)
          {
            double val;
            if (first)
            {
              val = parentObj.StepInc * (parentObj.CurrentStep + ((double)stepNo / childObj.StepCount));
              first = false;
            }
            else
            {
              // Further up, the child's fraction is the CurrentValue percentage just computed for
              // it.
              val = parentObj.StepInc * (parentObj.CurrentStep + (childObj.CurrentValue / 100.0));
            }
            parentObj.CurrentValue = ApplyRangeCheck(val);
            SetProgress(parentObj.ProgressHandle, null, parentObj.CurrentValue);
            // Only matching parents become the next child; others are skipped.
            childObj = parentObj;
          }
        }
      }

      // A sender without steps keeps its CurrentValue, 0 unless set as a parent, and 0 makes
      // SetProgress show a marquee.
      item.CurrentStep = stepNo;
      if (item.StepInc != 0)
        item.CurrentValue = ApplyRangeCheck(item.StepInc * stepNo);
      SetProgress(progressHandle, item.Sender + ":    " + newtext, item.CurrentValue);
      System.Threading.Thread.Sleep(10);
    }

    public void ReleaseProgressHandle(int progressHandle)
    {
      Mtx.WaitOne();
      // Unknown handles are ignored; a known one leaves both lists before Stop rebuilds or closes
      // the window.
      int i = sendersKeys.IndexOf(progressHandle);
      if (i >= 0)
      {
        sendersKeys.Remove(progressHandle);
        sendersObjs.RemoveAt(i);
        Mtx.ReleaseMutex();
        Stop();
      }
      else
        Mtx.ReleaseMutex();
      System.Threading.Thread.Sleep(10);
      if (workerThread == null)
        System.Windows.Forms.Application.DoEvents();
    }

    public void CloseDialog()
    {
      Mtx.WaitOne();
      // Dropping every handle makes Stop end the worker and close the window.
      sendersKeys.Clear();
      sendersObjs.Clear();
      Mtx.ReleaseMutex();
      //To make sure that all progress bars are updated with
      //100% progress!
      Stop();
      System.Threading.Thread.Sleep(10);
      System.Windows.Forms.Application.DoEvents();
    }

    /// <summary>
    /// This function can be used to hide
    /// the progress dialog.
    /// </summary>
    /// <param name="hide"></param>
    public void Hide(bool hide)
    {
      // Applied by the worker on its next pass; the pause gives it time.
      dialogHide = hide;
      System.Threading.Thread.Sleep(100);
      System.Windows.Forms.Application.DoEvents();
    }
    #endregion

    /// <summary>
    /// Always reports no resource text, so AddMessage formats the text it is given.
    /// </summary>
    private bool GetTextFromResource(string textId, out string textIdRes)
    {
      textIdRes = "";
      return false;
    }

    #region constructor

    public WaitDialog(object baseObject)
    {
      this.baseObject = baseObject;
      this.InitializeComponent();
      this.Icon = global::torneTec.EIF.GUI.Base.Properties.Resources.ApplIco;
    }

    /// <summary>
    /// Used by the worker thread to create the window it shows.
    /// </summary>
    public WaitDialog()
    {
      this.InitializeComponent();
      this.Icon = global::torneTec.EIF.GUI.Base.Properties.Resources.ApplIco;
    }

    #endregion
  }
}
