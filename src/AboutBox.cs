/*
 * Builds a fixed-size About dialog that shows the logo and the product name and version, both read
 * from the assembly holding AboutBox. The constructor places every control; OK is also the accept
 * button, so Enter closes the dialog as OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using torneTec.EIF.GUI.Base.Properties;

namespace torneTec.EIF.GUI.Base
{
  public class AboutBox : Form
  {
    private PictureBox pictureBoxLogo = new PictureBox();
    private Label labelProduct = new Label();
    private Label labelVersion = new Label();
    private Button buttonOK = new Button();

    public AboutBox()
    {
      Assembly assembly = typeof(AboutBox).Assembly;
      // The assembly must carry an AssemblyProductAttribute, since product.Product is read below
      // without a null check.
      AssemblyProductAttribute product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));

      pictureBoxLogo.Image = Resources.Logo.ToBitmap();
      pictureBoxLogo.Location = new Point(12, 12);
      pictureBoxLogo.Size = new Size(32, 32);
      labelProduct.Text = product.Product;
      // Based on the form's own font, so the product name differs only by being bold.
      labelProduct.Font = new Font(Font, FontStyle.Bold);
      labelProduct.Location = new Point(56, 12);
      labelProduct.Size = new Size(220, 16);
      labelVersion.Text = "Version " + assembly.GetName().Version;
      labelVersion.Location = new Point(56, 32);
      labelVersion.Size = new Size(220, 16);
      buttonOK.Text = "OK";
      // With this DialogResult, a click closes a modal dialog as OK without any Click handler.
      buttonOK.DialogResult = DialogResult.OK;
      buttonOK.Location = new Point(201, 60);

      Controls.AddRange(new Control[] { pictureBoxLogo, labelProduct, labelVersion, buttonOK });
      AcceptButton = buttonOK;
      ClientSize = new Size(288, 95);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Icon = Resources.ApplIco;
      Text = "About " + product.Product;
    }
  }
}
