/*
 * A small dialog lets the user edit a list of text flags in a single comma-separated text box. The
 * list constructor fills the box from the given list, and OK parses the box back into the public
 * flags field before closing. The caller reads flags after the dialog closes, and Cancel leaves
 * flags unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace torneTec.EIF.GUI.Base
{
    public class SetDebugFlags : Form
    {
        /// <summary>
        /// Holds the constructor's list until OK replaces it with a new parsed list.
        /// </summary>
        public List<string> flags;

        private IContainer components;

        private Label labelText;

        private TextBox textBoxFlags;

        private Button buttonOK;

        private Button buttonCancel;

        public SetDebugFlags()
        {
            this.InitializeComponent();
            base.Icon = torneTec.EIF.GUI.Base.Properties.Resources.ApplIco;
        }

        public SetDebugFlags(List<string> initialFlags)
        {
            this.InitializeComponent();
            base.Icon = torneTec.EIF.GUI.Base.Properties.Resources.ApplIco;
            this.flags = initialFlags;
            this.textBoxFlags.Text = "";
            foreach (string s in this.flags)
            {
                this.textBoxFlags.Text += s + ", ";
            }
            if (initialFlags.Count > 0)
            {
                // Drops the trailing ", " left by the loop, so ["a","b"] shows as "a, b".
                this.textBoxFlags.Text = this.textBoxFlags.Text.Substring(0, this.textBoxFlags.Text.Length - 2);
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Text that is empty or only whitespace leaves flags as this empty list.
            this.flags = new List<string>();
            string text = this.textBoxFlags.Text.Trim();
            if (!string.IsNullOrEmpty(text))
            {
                // Splitting on both spaces and commas turns "a, b" into "a", "", "b"; the filter
                // below discards the empty piece, giving ["a","b"].
                List<string> list = new List<string>(text.Split(new char[]
                {
                    ' ',
                    ','
                }));
                list.ForEach(delegate(string s)
                {
                    s.Trim();
                });
                this.flags = (from s in list
                              where !string.IsNullOrEmpty(s.Trim())
                              select s).ToList<string>();
            }
            base.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            new ComponentResourceManager(typeof(SetDebugFlags));
            this.labelText = new Label();
            this.textBoxFlags = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            base.SuspendLayout();
            this.labelText.AutoSize = true;
            this.labelText.Location = new Point(9, 9);
            this.labelText.Name = "labelText";
            this.labelText.Size = new Size(198, 13);
            this.labelText.TabIndex = 0;
            this.labelText.Text = "Messages Subtypes (comma separated):";
            this.textBoxFlags.Location = new Point(12, 30);
            this.textBoxFlags.Name = "textBoxFlags";
            this.textBoxFlags.ScrollBars = ScrollBars.Horizontal;
            this.textBoxFlags.Size = new Size(324, 20);
            this.textBoxFlags.TabIndex = 1;
            this.textBoxFlags.WordWrap = false;
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(354, 5);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 22);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(354, 29);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 22);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            base.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            base.CancelButton = this.buttonCancel;
            base.ClientSize = new Size(438, 59);
            base.Controls.Add(this.buttonCancel);
            base.Controls.Add(this.buttonOK);
            base.Controls.Add(this.textBoxFlags);
            base.Controls.Add(this.labelText);
            base.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "SetDebugFlags";
            base.ShowIcon = false;
            base.SizeGripStyle = SizeGripStyle.Hide;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Set Debug Flags";
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
