/*
 * Builds a fixed-size dialog in code that asks the user to do one install or uninstall by hand: a
 * label with the caller's message and the process's display name, and a row of four buttons. The
 * manual and folder buttons open files through LocalManual and leave the dialog open. Only Back
 * and Next write Selected, and both then close the dialog, so the caller reads Selected once
 * ShowDialog returns. The subclass only chooses the install or uninstall message from the flag and
 * passes the flag on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DranoLor.Common;
using WinUpGrd.General;
using WinUpGrd.Properties;

namespace WinUpGrd
{
    /// <summary>
    /// Asks the user to install or remove an application by hand, with its manual and its folder
    /// at hand. Next goes on; Back (or closing the box) asks the phase to suspend.
    /// </summary>
    public class UserOperation : Form
    {
        /// <summary>
        /// Result the caller reads from Selected after the dialog has closed.
        /// </summary>
        public enum UserSelected
        {
            Next,
            Back,
        }

        public UserSelected Selected { get; private set; }

        /// <summary>
        /// Written to only when the manual fails to open.
        /// </summary>
        private CDebugLog debugLog = new CDebugLog();
        private AppContext appContext;
        private ProcessDefInfo processDef;
        /// <summary>
        /// Passed on to OpenManual; it does not change the layout or the message.
        /// </summary>
        private bool isInstall;

        public UserOperation(AppContext _appContext, ProcessDefInfo _processDef, string message, bool _isInstall)
        {
            appContext = _appContext;
            processDef = _processDef;
            isInstall = _isInstall;
            // Set before any control exists; any close that does not go through Next leaves this
            // value.
            Selected = UserSelected.Back;

            // The display name comes from the resource set for the current locale and is shown
            // under the message after a blank line.
            ProcessDefInfo.ProcessResourcesSet resourceSet = ProcessInfoFunc.GetCurrentLocaleResourceSet(processDef);
            Label label = new Label();
            label.Text = message + "\n\n" + resourceSet.DisplayName;
            label.Location = new Point(12, 12);
            // 456 px fills the 480 px client width between two 12 px margins (12 + 456 + 12 =
            // 480).
            label.Size = new Size(456, 96);

            Controls.Add(label);
            // Left edges 12, 126, 246 and 360 with 108 px width give 6 px gaps inside each pair,
            // 12 px between the pairs and a 12 px right margin (360 + 108 = 468); at y 120 and 28
            // px high, the buttons end at 148 of the 160 px height.
            Controls.Add(newButton(Resources.ButtonOpenManual, 12, onClickOpenManual));
            Controls.Add(newButton(Resources.ButtonOpenFolder, 126, onClickOpenFolder));
            Controls.Add(newButton(Resources.ButtonBack, 246, onClickBack));
            Controls.Add(newButton(Resources.ButtonNext, 360, onClickNext));

            Text = Resources.AppName;
            ClientSize = new Size(480, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            // CenterParent takes effect when the dialog is shown modally with an owner.
            StartPosition = FormStartPosition.CenterParent;
        }

        private static Button newButton(string text, int left, EventHandler onClick)
        {
            Button button = new Button();
            button.Text = text;
            button.Location = new Point(left, 120);
            button.Size = new Size(108, 28);
            button.Click += onClick;
            return button;
        }

        private void onClickOpenManual(object sender, EventArgs e)
        {
            try
            {
                // A failure to open the manual is logged at level 10 and shown in a message box
                // instead of leaving the click handler.
                new LocalManual().OpenManual(appContext, processDef.ProcessDefName, isInstall);
            }
            catch (Exception exp)
            {
                debugLog.OutWithTag(this, 10, "Manual is not opened: " + exp.Message);
                MessageBox.Show(Resources.ErrorResourceFileNotFound, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);
            }
        }

        private void onClickOpenFolder(object sender, EventArgs e)
        {
            new LocalManual().OpenFolder(appContext, processDef.ProcessDefName);
        }

        private void onClickBack(object sender, EventArgs e)
        {
            Selected = UserSelected.Back;
            Close();
        }

        private void onClickNext(object sender, EventArgs e)
        {
            Selected = UserSelected.Next;
            Close();
        }
    }

    /// <summary>
    /// The same request for an application whose result cannot be checked: the user's Next stands
    /// for the check.
    /// </summary>
    public class UserOperationWithoutCheck : UserOperation
    {
        /// <summary>
        /// The flag both selects the install or uninstall manual task text and reaches the base for
        /// OpenManual.
        /// </summary>
        public UserOperationWithoutCheck(AppContext _appContext, ProcessDefInfo _processDef, bool _isInstall)
            : base(_appContext, _processDef, _isInstall ? Resources.TaskInstallUserManual : Resources.TaskUninstallUserManual, _isInstall)
        {
        }
    }
}
