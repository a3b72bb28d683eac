/*
 * Holds the progress state of one sender that WaitDialog shows as a label and a bar: its step
 * count and the percentage each step adds, the step and value reached, and the id of the creating
 * thread. It also holds a flag that throttles updates through a one-shot timer.
 */
using System;
using torneTec.EIF.GUI.Definitions;
using torneTec.EIF.GUI.Definitions.Interfaces;
using System.Threading;
using System.Diagnostics;

namespace torneTec.EIF.GUI.Base
{
  internal class SenderObject
  {
    private string sender;
    private int progressHandle;
    private int stepCount;
    private double stepInc;
    private int currentStep;
    private int currentValue;
    private int threadId;
    private bool allowAdd;

    private Timer timer;

    public SenderObject(string sender, int stepCount, int progressHandle)
    {
      Sender = sender;
      StepCount = stepCount;
      ProgressHandle = progressHandle;
      StepInc = 0;
      AllowAdd = true;

      // Created without a due time, so the timer fires only after AllowAdd is set to false and
      // arms it.
      timer = new Timer(timerCallback);

      // StepInc is the percentage one step adds: a stepCount of 4 gives 25.0. With zero steps it
      // stays 0, which WaitDialog treats as a sender without stepped progress.
      if (stepCount != 0)
        StepInc = 100.0 / stepCount;
      CurrentStep = 0;
      CurrentValue = 0;
      // Recorded so that WaitDialog only passes progress on to earlier senders created on the same
      // thread.
      ThreadId = Thread.CurrentThread.ManagedThreadId;
    }

    private void timerCallback(System.Object state)
    {
      lock (this)
      {
        //Process our timer handling code.
        AllowAdd = true;
      }
    }

    #region properties

    public string Sender
    {
      get { return sender; }
      set { sender = value; }
    }

    public int ProgressHandle
    {
      get { return progressHandle; }
      set { progressHandle = value; }
    }

    public int StepCount
    {
      get { return stepCount; }
      set { stepCount = value; }
    }

    public double StepInc
    {
      get { return stepInc; }
      set { stepInc = value; }
    }

    public int CurrentStep
    {
      get { return currentStep; }
      set { currentStep = value; }
    }

    public int ThreadId
    {
      get { return threadId; }
      set { threadId = value; }
    }

    public int CurrentValue
    {
      get { return currentValue; }
      set { currentValue = value; }
    }

    public bool AllowAdd
    {
      get { return allowAdd; }
      set 
      { 
         allowAdd = value;
         // Each clearing re-arms the timer for one run 200 ms later (period -1 disables repeats),
         // after which timerCallback sets the flag back to true.
         if (!allowAdd)
           timer.Change(200, -1);
      }
    }

    #endregion
  }
}
