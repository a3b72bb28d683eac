using System;
using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.EIF.GUI.Definitions.Interfaces;

namespace torneTec.EIF.Tools
{
  /// <summary>
  /// Keeps the steps that can be undone and redone; each step is the pair of actions that takes
  /// it back and does it again. A button is enabled only while it has a step.
  /// </summary>
  public class UndoRedoHelper : IFUndoRedo
  {
    private Stack<Action[]> undoSteps = new Stack<Action[]>();
    private Stack<Action[]> redoSteps = new Stack<Action[]>();
    private ToolStripButton undoButton;
    private ToolStripButton redoButton;

    public void InitUndoRedoControls(ToolStripButton undoButton, ToolStripButton redoButton)
    {
      this.undoButton = undoButton;
      this.redoButton = redoButton;
      undoButton.Click += delegate { Move(undoSteps, redoSteps, 0); };
      redoButton.Click += delegate { Move(redoSteps, undoSteps, 1); };
      UpdateButtons();
    }

    public void AddStep(Action undo, Action redo)
    {
      undoSteps.Push(new Action[] { undo, redo });
      redoSteps.Clear();
      UpdateButtons();
    }

    public void Clear()
    {
      undoSteps.Clear();
      redoSteps.Clear();
      UpdateButtons();
    }

    private void Move(Stack<Action[]> from, Stack<Action[]> to, int action)
    {
      if (from.Count == 0)
        return;
      Action[] step = from.Pop();
      step[action]();
      to.Push(step);
      UpdateButtons();
    }

    private void UpdateButtons()
    {
      undoButton.Enabled = undoSteps.Count > 0;
      redoButton.Enabled = redoSteps.Count > 0;
    }
  }
}
