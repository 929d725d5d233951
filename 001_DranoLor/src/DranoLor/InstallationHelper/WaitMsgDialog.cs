using System.Drawing;
using System.Windows.Forms;


namespace DranoLor.Common.InstallationHelper
{
    /// <summary>
    /// A small modeless box that shows one message while the program works; it has no buttons.
    /// </summary>
    public class WaitMsgDialog : Form
    {
        public WaitMsgDialog(string message)
        {
            Label label = new Label();
            label.Text = message;
            label.Dock = DockStyle.Fill;
            label.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(label);

            this.ClientSize = new Size(320, 90);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "";
        }
    } /* class WaitMsgDialog */
} /* namespace DranoLor.Common.InstallationHelper */
