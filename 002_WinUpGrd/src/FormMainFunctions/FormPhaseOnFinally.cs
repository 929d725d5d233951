/*
 * The last phase only prepares the screen: it shows the task list with the TaskFinally label,
 * hides the browser, clears the rows and sets cancelBreakPhaseSoon. Run and Dispose are empty, so
 * this class never calls phaseEnd itself.
 */
using System;
using System.Windows.Forms;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnFinally : FormPhaseCommon
    {
        public FormPhaseOnFinally(AppContext _appContext)
            : base(_appContext)
        {
        }

        /// <summary>
        /// フェーズ処理初期化。フェーズの最初で呼ばれる。
        /// </summary>
        /// <returns>初期化完了した</returns>
        public override bool Initialize()
        {
            this.appContext.FormElements.panel_taskList.Visible = true;
            this.appContext.FormElements.panel_webBrowser.Visible = false;
            this.appContext.FormElements.label_current_task_taskList.Text = Properties.Resources.TaskFinally;
            this.appContext.FormElements.listView_taskList.Items.Clear();
            this.cancelBreakPhaseSoon = true;

            //初期化処理終了
            return true;            
        }

        /// <summary>
        /// フェーズ処理実行。フェーズの中で呼ばれる。
        /// </summary>
        public override void Run()
        {
        }

        /// <summary>
        /// フェーズの処理が終わったらこのメゾットが呼ばれる
        /// </summary>
        public override void Dispose()
        {
        }
    }
}
