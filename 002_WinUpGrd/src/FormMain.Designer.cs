namespace WinUpGrd
{
    partial class FormMain
    {
        private System.ComponentModel.IContainer components = null;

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
            this.webBrowser_headerPanel = new System.Windows.Forms.WebBrowser();
            this.panel_footer_button = new System.Windows.Forms.Panel();
            this.button_cancel = new System.Windows.Forms.Button();
            this.button_manual = new System.Windows.Forms.Button();
            this.panel_taskList = new System.Windows.Forms.Panel();
            this.label_current_task_taskList = new System.Windows.Forms.Label();
            this.listView_taskList = new System.Windows.Forms.ListView();
            this.columnHeader_name = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_state = new System.Windows.Forms.ColumnHeader();
            this.columnHeader_progress = new System.Windows.Forms.ColumnHeader();
            this.label_remainingTime_taskList = new System.Windows.Forms.Label();
            this.progressBar_taskList = new System.Windows.Forms.ProgressBar();
            this.panel_webBrowser = new System.Windows.Forms.Panel();
            this.webBrowser_mainPanel = new System.Windows.Forms.WebBrowser();
            this.panel_footer_button.SuspendLayout();
            this.panel_taskList.SuspendLayout();
            this.panel_webBrowser.SuspendLayout();
            this.SuspendLayout();
            // 
            // webBrowser_headerPanel
            // 
            this.webBrowser_headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.webBrowser_headerPanel.Name = "webBrowser_headerPanel";
            this.webBrowser_headerPanel.ScrollBarsEnabled = false;
            this.webBrowser_headerPanel.Size = new System.Drawing.Size(784, 60);
            this.webBrowser_headerPanel.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_headerPanel_DocumentCompleted);
            // 
            // panel_footer_button
            // 
            this.panel_footer_button.Controls.Add(this.button_cancel);
            this.panel_footer_button.Controls.Add(this.button_manual);
            this.panel_footer_button.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel_footer_button.Name = "panel_footer_button";
            this.panel_footer_button.Size = new System.Drawing.Size(784, 48);
            // 
            // button_cancel
            // 
            this.button_cancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.button_cancel.Location = new System.Drawing.Point(664, 10);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(108, 28);
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // button_manual
            // 
            this.button_manual.Location = new System.Drawing.Point(12, 10);
            this.button_manual.Name = "button_manual";
            this.button_manual.Size = new System.Drawing.Size(108, 28);
            this.button_manual.Click += new System.EventHandler(this.button_manual_Click);
            // 
            // panel_taskList
            // 
            this.panel_taskList.Controls.Add(this.listView_taskList);
            this.panel_taskList.Controls.Add(this.label_current_task_taskList);
            this.panel_taskList.Controls.Add(this.progressBar_taskList);
            this.panel_taskList.Controls.Add(this.label_remainingTime_taskList);
            this.panel_taskList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_taskList.Name = "panel_taskList";
            this.panel_taskList.Padding = new System.Windows.Forms.Padding(12);
            this.panel_taskList.Visible = false;
            // 
            // label_current_task_taskList
            // 
            this.label_current_task_taskList.Dock = System.Windows.Forms.DockStyle.Top;
            this.label_current_task_taskList.Name = "label_current_task_taskList";
            this.label_current_task_taskList.Size = new System.Drawing.Size(760, 28);
            // 
            // listView_taskList
            // 
            this.listView_taskList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_name,
            this.columnHeader_state,
            this.columnHeader_progress});
            this.listView_taskList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView_taskList.FullRowSelect = true;
            this.listView_taskList.Name = "listView_taskList";
            this.listView_taskList.View = System.Windows.Forms.View.Details;
            this.columnHeader_name.Width = 360;
            this.columnHeader_state.Width = 180;
            this.columnHeader_progress.Width = 200;
            // 
            // label_remainingTime_taskList
            // 
            this.label_remainingTime_taskList.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label_remainingTime_taskList.Name = "label_remainingTime_taskList";
            this.label_remainingTime_taskList.Size = new System.Drawing.Size(760, 24);
            // 
            // progressBar_taskList
            // 
            this.progressBar_taskList.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar_taskList.Name = "progressBar_taskList";
            this.progressBar_taskList.Size = new System.Drawing.Size(760, 22);
            // 
            // panel_webBrowser
            // 
            this.panel_webBrowser.Controls.Add(this.webBrowser_mainPanel);
            this.panel_webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel_webBrowser.Name = "panel_webBrowser";
            // 
            // webBrowser_mainPanel
            // 
            this.webBrowser_mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser_mainPanel.Name = "webBrowser_mainPanel";
            this.webBrowser_mainPanel.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser_mainPanel_Navigating);
            this.webBrowser_mainPanel.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_mainPanel_DocumentCompleted);
            // 
            // FormMain
            // 
            this.ClientSize = new System.Drawing.Size(784, 521);
            this.Controls.Add(this.panel_taskList);
            this.Controls.Add(this.panel_webBrowser);
            this.Controls.Add(this.panel_footer_button);
            this.Controls.Add(this.webBrowser_headerPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.panel_footer_button.ResumeLayout(false);
            this.panel_taskList.ResumeLayout(false);
            this.panel_webBrowser.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.WebBrowser webBrowser_headerPanel;
        private System.Windows.Forms.Panel panel_footer_button;
        private System.Windows.Forms.Button button_cancel;
        private System.Windows.Forms.Button button_manual;
        private System.Windows.Forms.Panel panel_taskList;
        private System.Windows.Forms.Label label_current_task_taskList;
        private System.Windows.Forms.ListView listView_taskList;
        private System.Windows.Forms.ColumnHeader columnHeader_name;
        private System.Windows.Forms.ColumnHeader columnHeader_state;
        private System.Windows.Forms.ColumnHeader columnHeader_progress;
        private System.Windows.Forms.Label label_remainingTime_taskList;
        private System.Windows.Forms.ProgressBar progressBar_taskList;
        private System.Windows.Forms.Panel panel_webBrowser;
        private System.Windows.Forms.WebBrowser webBrowser_mainPanel;
    }
}
