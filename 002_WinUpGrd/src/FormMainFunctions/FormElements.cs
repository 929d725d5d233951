/*
 * Holds references to the main form's controls (two browsers, the footer and task-list panels, the
 * cancel and manual buttons, the task list view with its two labels and progress bar) and an array
 * of header HTML elements, so that other code can reach them through one object; every member
 * stays null until assigned.
 */
using System.Windows.Forms;

namespace WinUpGrd.FormMainFunctions
{
    public class FormElements
    {

        // WEBブラウザ
        public WebBrowser webBrowser_headerPanel { get; set;}

        // パネル
        public Panel panel_footer_button { get; set; }
        
        // ボタン
        public Button button_cancel { get; set; }
        public Button button_manual { get; set; }
        
        // パネル
        public Panel panel_taskList { get; set; }
        
        // リストビュー
        public ListView listView_taskList { get; set; }
        
        // ラベル
        public Label label_current_task_taskList { get; set; }
        public Label label_remainingTime_taskList { get; set; }
        
        // プログレスバー
        public ProgressBar progressBar_taskList { get; set; }
        
        // パネル
        public Panel panel_webBrowser { get; set; }
        
        // WEBブラウザ
        public WebBrowser webBrowser_mainPanel { get; set; }

        // メインHTMLヘッダDIV要素
        public HtmlElement[] headerElementUpdate;
    }
}
