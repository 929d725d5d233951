/*
 * Base classes for the phases driven by the main form. FormPhaseCommon holds the shared AppContext
 * and debug log, and reports completion through one PhaseEventHandler via phaseEnd. It handles
 * suspend and abort: the cancel button records the user's wish in SuspendDesiredCondition, then
 * either ends the phase at once or shows a wait dialog until SuspendProject is called. It also
 * updates a process's state in the project lists, saving the file on change, and waits for the
 * network. FormPhaseCommonListView adds the manual index builder and a timer that ends the phase
 * once no suspend dialog is open. FormPhaseCommonWebBrowser polls the embedded browser on a timer
 * until its document can be read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WinUpGrd.General;
using WinUpGrd.Properties;

using DranoLor.Common.InstallationHelper;
using DranoLor.Common;
using System.Text;
using System.Net.NetworkInformation;

namespace WinUpGrd.FormMainFunctions {
    
    // Common
    abstract class FormPhaseCommon : IDisposable {
        /// <summary>
        /// Signature of the callback that phaseEnd invokes. e carries the phase result and the
        /// restart flag.
        /// </summary>
        public delegate void PhaseEventHandler( object sender, PhaseEventArgs e );

        protected CDebugLog debugLog = new CDebugLog();
        /// <summary>
        /// The constructor overwrites this field, so the instance created here is replaced in every
        /// constructed phase.
        /// </summary>
        protected AppContext appContext = new AppContext();

        /// <summary>
        /// One multicast delegate is shared by the PhaseFinishedHandler property and the private
        /// phaseFinished event. Assigning the property replaces every handler added before.
        /// </summary>
        private PhaseEventHandler phaseEventHandler;
   
        public FormPhaseCommon( AppContext _appContext ) {
            appContext = _appContext;
        }

        public abstract bool Initialize();
        public abstract void Run();

        /// <summary>
        /// ConditionalAttribute removes calls to this method from builds without the DEBUG symbol.
        /// The body is empty either way.
        /// </summary>
        [ConditionalAttribute ( "DEBUG" )]
        public void DebugStop() {
        }

        public PhaseEventHandler PhaseFinishedHandler {
            get {
                return phaseEventHandler;
            }
            set {
                phaseEventHandler = value;
            }
        }

        /// <summary>
        /// The event is private, so only this class can add or remove handlers through it. Both
        /// accessors edit the same field that the property exposes.
        /// </summary>
        private event PhaseEventHandler phaseFinished {
            add {
                phaseEventHandler += value;
            }
            remove {
                phaseEventHandler -= value;
            }
        }
        
        /// <summary>
        /// Order matters here. The success hook runs before the handler is told, so a subclass can
        /// finish its work while the phase is still current. requiredRestart is copied as it stands
        /// at this moment.
        /// </summary>
        protected void phaseEnd( PhaseResult result ) {
            debugLog.OutWithTag( this, 10, "phaseEnd with result=" + result );
            PhaseEventArgs args = new PhaseEventArgs();
            args.Result = result;
            args.RequiredRestart = requiredRestart;

            if( result == PhaseResult.Success ){
                additionalFuncOnPhaseSucceededBeforeSaveProject();
            }
            
            if( PhaseFinishedHandler != null ) {
                PhaseFinishedHandler( this, args );
            }
        }
        
        /// <summary>
        /// Called from phaseEnd, and only for PhaseResult.Success. By default it does nothing.
        /// </summary>
        protected virtual void additionalFuncOnPhaseSucceededBeforeSaveProject(){
            //  Default = Do NOTHING.
        }
    
        /// <summary>
        /// Disposes only the wait dialog. Subclasses override this to release their timers and then
        /// call this base version.
        /// </summary>
        public virtual void Dispose() {
            if( waitMsgDlg != null ) {
                waitMsgDlg.Dispose();
                waitMsgDlg = null;
            }
        }

        /// <summary>
        /// When true, confirming a suspend ends the phase at once. When false, the cancel button is
        /// disabled and the wait dialog shown, and SuspendProject is left for later.
        /// </summary>
        protected bool cancelBreakPhaseSoon { get; set; }
        /// <summary>
        /// phaseEnd copies this into PhaseEventArgs.RequiredRestart.
        /// </summary>
        protected bool requiredRestart = false;
        public virtual void onClick_cancel() {
            ConfirmSuspendProject();
        }
        
        /// <summary>
        /// NotDesired is the default value of the backing field. SuspendProject therefore returns
        /// false until a dialog choice sets one of the other two values.
        /// </summary>
        protected enum SUSPEND_DESIRED_CONDITION {
            NotDesired, DesiredSuspend, DesiredAbort
            
        };
        private SUSPEND_DESIRED_CONDITION _suspendDesiredCondition;
        /// <summary>
        /// The setter logs every change. checkNetworkAvailable polls this value while it waits.
        /// </summary>
        protected SUSPEND_DESIRED_CONDITION SuspendDesiredCondition{
            set {
                debugLog.OutWithTag( this, 10, "Suspend Desired : " + value);
                _suspendDesiredCondition = value;
            }
            get {
                return this._suspendDesiredCondition;
            }
        }
        
        /// <summary>
        /// True only while the suspend message box is open. onFinallyWaitSuspendDlgClose keeps
        /// rescheduling itself while this is true, so the phase does not end under an open box.
        /// </summary>
        protected bool IsDisplayingConfirmSuspendDlg{ get; set; }
        /// <summary>
        /// Returns false when the user cancels, leaving all state untouched. Otherwise the subclass
        /// hook runs, then the choice is recorded, then the phase ends now or after the wait
        /// dialog, depending on cancelBreakPhaseSoon. MessageBox.Show blocks this call but keeps
        /// the message loop running, so WinForms timers of this object can fire meanwhile.
        /// </summary>
        protected bool ConfirmSuspendProject(){
            debugLog.OutWithTag( this, 10, "プロジェクトの中断確認。" );
            
            IsDisplayingConfirmSuspendDlg = true;
            DialogResult dlgResult = MessageBox.Show( Resources.SuspendProject, Resources.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.None );
            IsDisplayingConfirmSuspendDlg = false;

            if( dlgResult == DialogResult.Cancel ) {
                debugLog.OutWithTag( this, 10, "プロジェクトの中断確認をキャンセル。" );
                return false;
            }
            
            // The hook runs before SuspendDesiredCondition is set, so an override still sees the
            // previous value.
            additionalFuncOnConfirmSuspendProject();
            
            if( dlgResult == DialogResult.OK ) {
                debugLog.OutWithTag( this, 10, "作業内容を保存が選択されました。" );
                SuspendDesiredCondition = SUSPEND_DESIRED_CONDITION.DesiredSuspend;
            } else if( dlgResult == DialogResult.No ) {
                debugLog.OutWithTag( this, 10, "作業内容を削除が選択されました。" );
                SuspendDesiredCondition = SUSPEND_DESIRED_CONDITION.DesiredAbort;
            }
            
            if( cancelBreakPhaseSoon ) {
                SuspendProject();
            } else {
                // Disabling the button keeps the confirmation from being opened again while the
                // phase winds down.
                appContext.FormElements.button_cancel.Enabled = false;
                showWaitDialog();
            }

            return true;
        }
        
        protected virtual void additionalFuncOnConfirmSuspendProject(){
            //Default = Do NOTHING;
        }

        /// <summary>
        /// Turns the recorded wish into a phaseEnd call: DesiredAbort ends with Abort and
        /// DesiredSuspend ends with Suspend. With NotDesired nothing happens and false is returned.
        /// A true result means the finished handler has already run.
        /// </summary>
        public bool SuspendProject() {
            if( SuspendDesiredCondition == SUSPEND_DESIRED_CONDITION.DesiredAbort ) {
                debugLog.OutWithTag( this, 10, "Abort Current Project." );
                phaseEnd( PhaseResult.Abort );
                return true;
            }
            if( SuspendDesiredCondition == SUSPEND_DESIRED_CONDITION.DesiredSuspend ) {
                debugLog.OutWithTag( this, 10, "Suspend Current Project." );
                phaseEnd( PhaseResult.Suspend );
                return true;
            }
            return false;
        }

        public void onClick_manual() {
            LocalManual lclManual = new LocalManual();
            lclManual.OpenManualIndex();
        }

        /// <summary>
        /// These browser hooks do nothing here. FormPhaseCommonWebBrowser overrides both.
        /// </summary>
        public virtual void onNavigating( WebBrowserNavigatingEventArgs e ) {

        }
        public virtual void onDocumentCompleted( WebBrowserDocumentCompletedEventArgs e ) {

        }

        
        protected WaitMsgDialog waitMsgDlg;
        /// <summary>
        /// Raised on each failed attempt to read the browser document and compared against
        /// HTML_WAIT_LOOP_MAX in checkWebBrowserDocumentReady.
        /// </summary>
        protected int nTryToGetFormElements = 0;
        
        /// <summary>
        /// Reuses one dialog, creating it again when it was never made or has been disposed;
        /// closing a modeless form disposes it. The dialog is shown owned by the cancel button's
        /// parent. Refresh paints it at once rather than waiting for the next idle message.
        /// </summary>
        protected void showWaitDialog() {
            if( waitMsgDlg == null || waitMsgDlg.IsDisposed ) {
                waitMsgDlg = new WaitMsgDialog( Resources.MessageWait );
            }

            if( !waitMsgDlg.Visible ) {
                waitMsgDlg.Show( appContext.FormElements.button_cancel.Parent );
            }
            waitMsgDlg.Refresh();
        }

        /// <summary>
        /// Close disposes the shown dialog, so showWaitDialog builds a fresh one next time. The
        /// field keeps pointing at the disposed instance until Dispose clears it.
        /// </summary>
        public void CloseWaitDialog() {
            if( waitMsgDlg != null ) {
                if( !waitMsgDlg.IsDisposed ) {
                    waitMsgDlg.Close();
                }
            }
        }
        
        /// <summary>
        /// Looks up the process definition by name. On a miss it logs, shows an error box and
        /// returns null, so callers must check for null.
        /// </summary>
        protected ProcessDefInfo GetProcessInfoFromDefName(string ProcessDefName) {
            ProcessDefInfo processDef = appContext.ProcessDefTable.GetProcessDefInfo( ProcessDefName );
            if( processDef == null ) {
                debugLog.OutWithTag( this, 10, "プロセス定義テーブルファイルから｢{0}｣の定義が取得できません。", ProcessDefName );
                MessageBox.Show( Resources.ErrorFileInvalid, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None );
            }
            return processDef;
        }

        /// <summary>
        /// Searches the four project lists in a fixed order: ListUpdateSid, ListUpdatePrerequisite,
        /// ListUpdateMandatory, then ListUpdateOption. It changes only the first entry whose
        /// ProcessDefName matches. The file is saved only when the state actually changed. A name
        /// found nowhere, or a state already equal to nextState, returns true without writing. For
        /// example, moving an entry to a new state returns SaveProjectDefFile's result, while
        /// repeating the same call returns true with no save.
        /// </summary>
        protected bool UpdateProcessState( string targetProcessDefName, ProjectDefData.ProcessStatus nextState ) {
            debugLog.OutWithTag( this, 1, "Update Process State. [" + targetProcessDefName + "] -> " + nextState );

            bool processFound = false;
            bool modifyFound = false;
            //  1. 成功条件（クリーンアップ？）
            if( !processFound ) {   
                foreach( ProjectDefData.ProcessInfo process in appContext.CurrentProject.ListUpdateSid ) {
                    if( process.ProcessDefName == targetProcessDefName ) {
                        processFound = true;
                        if( process.state == nextState ) {
                            break;
                        }
                        process.state = nextState;
                        modifyFound = true;
                        break;
                    }
                }
            }
            //  2. 前提条件１（未適用修正プログラムとサービスパック）
            if( !processFound ) {
                foreach( ProjectDefData.ProcessInfo process in appContext.CurrentProject.ListUpdatePrerequisite ) {
                    if( process.ProcessDefName == targetProcessDefName ) {
                        processFound = true;
                        if( process.state == nextState ) {
                            break;
                        }
                        process.state = nextState;
                        modifyFound = true;
                        break;
                    }
                }
            }
            //  3. 必須（未適用障害対策修正／重要な更新プログラム）
            if( !processFound ) {
                foreach( ProjectDefData.ProcessInfo process in appContext.CurrentProject.ListUpdateMandatory ) {
                    if( process.ProcessDefName == targetProcessDefName ) {
                        processFound = true;
                        if( process.state == nextState ) {
                            break;
                        }
                        process.state = nextState;
                        modifyFound = true;
                        break;
                    }
                }
            }
            //  4. オプション（未適用のその他更新プログラム）
            if( !processFound ) {
                foreach( ProjectDefData.ProcessInfo process in appContext.CurrentProject.ListUpdateOption ) {
                    if( process.ProcessDefName == targetProcessDefName ) {
                        processFound = true;
                        if( process.state == nextState ) {
                            break;
                        }
                        process.state = nextState;
                        modifyFound = true;
                        break;
                    }
                }
            }
            if( modifyFound ) {
                    debugLog.OutWithTag( this, 1, "Change found." );
                    debugLog.OutWithTag( this, 10, "Update Process State. [" + targetProcessDefName + "] -> " + nextState );
                    return AppContextFunc.SaveProjectDefFile( appContext );
            } else {
                debugLog.OutWithTag( this, 1, "Change NOT found." );
            }
            return true;
        }
        
        /// <summary>
        /// Returns true at once when a network interface is reported as available. This only means
        /// an interface is connected, not that the internet can be reached. Otherwise it disables
        /// the cancel button, shows a checking dialog and polls, pumping messages with DoEvents
        /// between tries. A suspend or abort request recorded meanwhile returns false without an
        /// error box. A timeout shows the error box. The cancel button gets its former state back
        /// only when the network returned.
        /// </summary>
        protected bool checkNetworkAvailable() {
            bool isAvailable = false;

            if( NetworkInterface.GetIsNetworkAvailable() ) {
                isAvailable = true;
            } else {
                debugLog.OutWithTag( this, 10, Resources.ErrorCannotConnectInternet );

                bool enabledBackup = appContext.FormElements.button_cancel.Enabled;
                appContext.FormElements.button_cancel.Enabled = false;
                WaitMsgDialog checkingNetMsgDlg = new WaitMsgDialog( Resources.MessageCheckingNetwork );
                checkingNetMsgDlg.Show( appContext.FormElements.button_cancel.Parent );
                checkingNetMsgDlg.Refresh();

                // 100 passes with a 1000 ms sleep each wait roughly 100 seconds, plus the time
                // spent in DoEvents.
                for( int i = 0; i < 100; i++ ) {
                    if( this.SuspendDesiredCondition == SUSPEND_DESIRED_CONDITION.DesiredAbort
                        || this.SuspendDesiredCondition == SUSPEND_DESIRED_CONDITION.DesiredSuspend ) {
                        isAvailable = false;
                        checkingNetMsgDlg.Close();
                        return isAvailable;
                    }
                    if( NetworkInterface.GetIsNetworkAvailable() ) {
                        isAvailable = true;
                        break;
                    } else {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep( 1000 );
                    }
                }
                if( checkingNetMsgDlg.IsDisposed == false ) {
                    checkingNetMsgDlg.Close();
                }

                if( isAvailable ) {
                    appContext.FormElements.button_cancel.Enabled = enabledBackup;
                }
            }

            if( !isAvailable ) {
                MessageBox.Show( Resources.ErrorCannotConnectInternet, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None );
            }
            return isAvailable;
        }


    }

    // Common for Phses to do with ListView control
    abstract class FormPhaseCommonListView : FormPhaseCommon {
                
        /// <summary>
        /// Holds one process row: the ListViewItem plus its status and progress subitems. The
        /// constructor creates each of them empty, so callers can fill in text without null checks.
        /// </summary>
        protected class ProcessListViewItem {
            public string ProcessDefName { get; set; }
            public string DisplayName { get; set; }
            public ListViewItem listItem { get; set; }
            public ListViewItem.ListViewSubItem listsubStatesItem { get; set; }
            public ListViewItem.ListViewSubItem listsubProgressItem{ get; set; }

            public ProcessListViewItem() {
                this.ProcessDefName     = null;
                this.DisplayName        = null;
                this.listItem           = new ListViewItem();
                this.listsubStatesItem  = new ListViewItem.ListViewSubItem();
                this.listsubProgressItem = new ListViewItem.ListViewSubItem();
            }
        }

        /// <summary>
        /// Created lazily by onFinallyWaitSuspendDlgClose, which is also its Tick handler. Dispose
        /// stops and releases it.
        /// </summary>
        protected System.Windows.Forms.Timer waitMsgDlgTimer;

        public FormPhaseCommonListView( AppContext _appContext ):base(_appContext) {
        }
        
        public override void Dispose() {
            if( waitMsgDlgTimer != null ) {
                waitMsgDlgTimer.Stop();
                waitMsgDlgTimer.Dispose();
                waitMsgDlgTimer = null;
            }
            base.Dispose();
        }

        ////////////////////////////////////////////
        // アプリケーション固有の処理
        public bool MakeManualIndex() {
            // Builds index.html in MY_MANUAL_FOLDER_PATH from three UTF-8 templates. It starts
            // with Index_a.html, with [title] replaced by the project's display name. It then adds
            // one copy of Index_b.html, with [destination] and [text] filled in, for each process
            // of CurrentProcessGrope whose extracted manual exists. It ends with Index_c.html. The
            // stylesheet is copied alongside, overwriting an older one. Returns false when a
            // locale resource set is missing or the write fails. File errors before the write are
            // not caught here.
            String HtmlIndexFilePath =AppInitialPath.MY_MANUAL_FOLDER_PATH;
            if( !Directory.Exists( HtmlIndexFilePath ) ) {
                Directory.CreateDirectory( HtmlIndexFilePath );
            }
            string srcCssFilePath = Path.Combine( AppInitialPath.RESOURCES_FOLDER_PATH, "UpdateManual.css" );
            string dstCssFilePath = Path.Combine( HtmlIndexFilePath, "UpdateManual.css" );
            System.IO.File.Copy( srcCssFilePath, dstCssFilePath, true );
            string tmpHtmlIndexBeginFile = "";
            using( StreamReader sr = new StreamReader( Path.Combine( AppInitialPath.RESOURCES_FOLDER_PATH, "Index_a.html" ), System.Text.Encoding.UTF8 ) ) {
                tmpHtmlIndexBeginFile = sr.ReadToEnd();
            }
            string tmpHtmlIndexContentFile = "";
            using( StreamReader sr = new StreamReader( Path.Combine( AppInitialPath.RESOURCES_FOLDER_PATH, "Index_b.html" ), System.Text.Encoding.UTF8 ) ) {
                tmpHtmlIndexContentFile = sr.ReadToEnd();
            }
            string tmpHtmlIndexEndFile = "";
            using( StreamReader sr = new StreamReader( Path.Combine( AppInitialPath.RESOURCES_FOLDER_PATH, "Index_c.html" ), System.Text.Encoding.UTF8 ) ) {
                tmpHtmlIndexEndFile = sr.ReadToEnd();
            }

            List<ProjectDefData.ProcessInfo> list = new List<ProjectDefData.ProcessInfo>();
            list.AddRange( appContext.CurrentProject.ListUpdateSid );
            list.AddRange( appContext.CurrentProject.ListUpdatePrerequisite );
            list.AddRange( appContext.CurrentProject.ListUpdateMandatory );
            list.AddRange( appContext.CurrentProject.ListUpdateOption );

            {
                ProjectDefData.ProjectResourcesSet projectResourceSet = ProjectDefDataFunc.GetCurrentLocaleResourceSet( appContext.CurrentProject );
                if( projectResourceSet == null ) {
                    this.debugLog.OutWithTag( this, "Error: Project resource data is invalid." );
                    return false;
                }
                tmpHtmlIndexBeginFile = tmpHtmlIndexBeginFile.Replace( "[title]", projectResourceSet.DisplayName );

                StringBuilder tmpHtmlIndexStringBuilder = new StringBuilder();
                tmpHtmlIndexStringBuilder.Append( tmpHtmlIndexBeginFile );

                // A process whose definition lookup fails is skipped, but
                // GetProcessInfoFromDefName shows an error box for each such process. A missing
                // manual file is skipped silently.
                foreach( ProjectDefData.ProcessInfo projectProcessInfo in this.appContext.CurrentProcessGrope ) {
                    string content = tmpHtmlIndexContentFile;
                    //プロセス定義一覧から同名のプロセス定義ファイルを得る
                    ProcessDefInfo processDefInfo = GetProcessInfoFromDefName(projectProcessInfo.ProcessDefName );
                    if( processDefInfo != null ) {
                        ProcessDefInfo.ProcessResourcesSet processResourceSet = ProcessInfoFunc.GetCurrentLocaleResourceSet( processDefInfo );
                        if( processResourceSet == null ) {
                            this.debugLog.OutWithTag( this, "Error: Process resource data is invalid." );
                            return false;
                        }

                        // Only manuals already extracted into the manual folder get a link.
                        // ExtractName serves both as the file name checked and as the link target,
                        // relative to index.html.
                        if( CFileExists.FileExists( Path.Combine( AppInitialPath.MY_MANUAL_FOLDER_PATH, processResourceSet.DocInfo.ExtractName ) ) ) {
                            content = content.Replace( "[destination]", processResourceSet.DocInfo.ExtractName );
                            content = content.Replace( "[text]", processResourceSet.DisplayName );
                            tmpHtmlIndexStringBuilder.Append( content );
                        }
                    }
                }

                tmpHtmlIndexStringBuilder.Append( tmpHtmlIndexEndFile );
                String tmpHtmlIndexFilePath = Path.Combine( HtmlIndexFilePath, "index.html" );
                // StreamWriter with Encoding.UTF8 writes a byte order mark. The finally block
                // disposes the writer, which flushes the text to disk after the return value has
                // been chosen.
                StreamWriter HtmlSw = new StreamWriter( tmpHtmlIndexFilePath, false, System.Text.Encoding.UTF8 );
                try {
                    HtmlSw.WriteLine( tmpHtmlIndexStringBuilder.ToString() );
                    return true;
                } catch {
                    return false;
                }finally{
                    if( HtmlSw != null ) {
                        ((IDisposable)HtmlSw).Dispose();
                    }
                }
            }
        }
        // アプリケーション固有の処理
        ////////////////////////////////////////////

        protected void onFinallyWaitSuspendDlgClose( object sender, EventArgs a ) {
            // Works both as a one-shot callback and as its own timer's Tick handler. It stops the
            // timer first. While the suspend confirmation box is open, it re-arms the timer to
            // check again after WAIT_STEP_SUSPEND_DLG milliseconds. Once no box is open, it ends
            // the phase with Success. This keeps phaseEnd from running while the user is still
            // choosing. Any exception ends the phase with Fail.
            try {
                if( waitMsgDlgTimer != null ) {
                    if( waitMsgDlgTimer.Enabled ) {
                        waitMsgDlgTimer.Stop();
                    }
                }

                if( IsDisplayingConfirmSuspendDlg ) {
                    if( waitMsgDlgTimer == null ) {
                        waitMsgDlgTimer = new System.Windows.Forms.Timer();
                        waitMsgDlgTimer.Tick += onFinallyWaitSuspendDlgClose;
                        waitMsgDlgTimer.Interval = (int)AppInitialParams.WAIT_STEP_SUSPEND_DLG;
                    }
                    waitMsgDlgTimer.Enabled = true;
                } else {
                    phaseEnd( PhaseResult.Success );
                }
            } catch( Exception exp ) {
                debugLog.OutWithTag( this, 10, "FAILED waitMsgDlgTimer new Timer() on onFinallyWaitSuspendDlgClose(): " + exp );
                phaseEnd( PhaseResult.Fail );
            }
            
        }
    }

    /// <summary>
    /// Base for phases that show an HTML resource in webBrowser_mainPanel. Navigation is limited to
    /// that resource. When it finishes loading, a timer polls getHtmlElementsOnAgreement until it
    /// succeeds or HTML_WAIT_LOOP_MAX failures end the phase with Fail.
    /// </summary>
    abstract class FormPhaseCommonWebBrowser : FormPhaseCommon {
        /// <summary>
        /// The one address the browser may show. Subclasses set it, and it is compared to
        /// Uri.OriginalString by exact, case-sensitive string equality.
        /// </summary>
        protected string htmlResourceOnMainPanel = null;
        protected System.Windows.Forms.Timer startTrigerTimer = null;

        public FormPhaseCommonWebBrowser( AppContext _appContext ):base(_appContext) {
        }
        
        /// <summary>
        /// Cancels every navigation except to htmlResourceOnMainPanel and to the exact string
        /// ms-windows-store:, so links inside the page cannot leave the resource.
        /// </summary>
        public override void onNavigating( WebBrowserNavigatingEventArgs e ) {
            //URLがResourceと違ったらリンクを破棄する
            if( e.Url.OriginalString != htmlResourceOnMainPanel && e.Url.OriginalString != "ms-windows-store:" ) {
                e.Cancel = true;
            }            
        }
        
        /// <summary>
        /// Completion of frames or any other URL is ignored. Only the main resource starts the
        /// readiness wait.
        /// </summary>
        public override void onDocumentCompleted( WebBrowserDocumentCompletedEventArgs e ) {
            if( e.Url.OriginalString == htmlResourceOnMainPanel ) {
                waitAgreementHtmlReady();    //CONTROLBOX の準備
            }
        }

        /// <summary>
        /// Releases the polling timer before the base class closes the wait dialog.
        /// </summary>
        public override void Dispose() {
            if( startTrigerTimer != null ) {
                startTrigerTimer.Dispose();
                startTrigerTimer = null;
            }
            base.Dispose();
        }
        
        /*
             * bool setHtmlResourceOnMainPanel()の戻り値を無視することにしたんだった。
             * 理由：
             *  ・webBrowser..Documentを作るところとGetElementを取る所が不整合になっているためどうしようもない。
             *  ・擬似的に延命処理をしてあるが、やればやるほど本質と違うので属性を持つ。
             *  ・GetHtmlElementがNullでも高確率でHtmlの準備が出来てしまっているため、
             *    SetはNullでも目を瞑って次の処理に進む。GetはNullなら表示して止める。
             * 
             *  2013.04.17 内容の共通化とTimer回数リミットによる後フラグ処理排除
             *             Timerインスタンスの再生成。
             *  2014.02.24 内容の分類化
             *                  
            */
        protected abstract bool setHtmlResourceOnMainPanel();

        /// <summary>
        /// Schedules the first check one HTML_WAIT_LOOP_STEP later instead of checking right away,
        /// and reuses the timer if it exists. A failure to create the timer ends the phase with
        /// Fail.
        /// </summary>
        private void waitAgreementHtmlReady() {
            debugLog.OutWithTag( this, 10, "Waiting for webBrowser to show HTML resource... (" + appContext.FormElements.webBrowser_mainPanel.Url.ToString() + ")" );
            debugLog.OutWithTag( this, "First time, not check and retry." );
            if( startTrigerTimer == null ){
                try {
                    startTrigerTimer = new System.Windows.Forms.Timer();
                    startTrigerTimer.Tick += checkWebBrowserDocumentReady;
                    startTrigerTimer.Interval = (int)AppInitialParams.HTML_WAIT_LOOP_STEP;
                } catch( Exception exp ) {
                    debugLog.OutWithTag( this, 10, "Failed to create startTrigerTimer: " + exp );
                    phaseEnd( PhaseResult.Fail );
                    return;
                }
            }
            startTrigerTimer.Enabled = true;
        }

        /// <summary>
        /// Tick handler that disposes the timer before anything else, so each timer fires once; a
        /// failed attempt builds a new timer for the next try. Success closes the wait dialog and
        /// enables the browser panel. With HTML_WAIT_LOOP_MAX of 3 and the counter starting at 0,
        /// two failures raise it to 1 and 2 with retries. The third failure makes it 3, shows an
        /// error box and ends with Fail.
        /// </summary>
        protected void checkWebBrowserDocumentReady( object sender, EventArgs a ) {
            bool retryNeeded = false;

            debugLog.OutWithTag( this, 10, "Waiting for webBrowser to show HTML resource... (" + appContext.FormElements.webBrowser_mainPanel.Url.ToString() + ")" );
            
            if( startTrigerTimer != null ) {
                if( startTrigerTimer.Enabled ) {
                    debugLog.OutWithTag( this, 10, "Stop startTrigerTimer" );
                    startTrigerTimer.Stop();
                }
            }
            if( startTrigerTimer != null ) {
                debugLog.OutWithTag( this, 10, "Dispose startTrigerTimer" );
                startTrigerTimer.Dispose();
                startTrigerTimer = null;
            }

            // ControlBoxのGet
            debugLog.OutWithTag( this, 10, "getHtmlElementsOnAgreement()" );
            if( getHtmlElementsOnAgreement() ) {
                CloseWaitDialog();
                appContext.FormElements.panel_webBrowser.Enabled = true;
                retryNeeded = false;
                return;
            } else {
                debugLog.OutWithTag( this, 10, "failed:" );
                nTryToGetFormElements++;

                if( nTryToGetFormElements < AppInitialParams.HTML_WAIT_LOOP_MAX ) {
                    retryNeeded = true;
                } else {
                    debugLog.OutWithTag( this, 10, appContext.FormElements.webBrowser_mainPanel.Url.ToString() + " が正しく表示できません。" );
                    MessageBox.Show( Resources.ErrorResourceFileNotFound, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None );
                    phaseEnd( PhaseResult.Fail );
                    return;
                }
            }
            //リトライ処理
            if( retryNeeded ) {
                debugLog.OutWithTag( this, "Retry after " + AppInitialParams.HTML_WAIT_LOOP_STEP + "[ms]." );
                if( startTrigerTimer == null ) {
                    try {
                        startTrigerTimer = new System.Windows.Forms.Timer();
                        startTrigerTimer.Tick += checkWebBrowserDocumentReady;
                        startTrigerTimer.Interval = (int)AppInitialParams.HTML_WAIT_LOOP_STEP;
                    } catch( Exception exp ) {
                        debugLog.OutWithTag( this, 10, "Failed to create startTrigerTimer: " + exp );
                        phaseEnd( PhaseResult.Fail );
                        return;
                    }
                }
                startTrigerTimer.Enabled = true;
            }
        }

        /*
             * bool getHtmlElementsOnAgreement()の戻り値入りのジャンク処理
             *   Returnヶ所が多すぎて読むのが大変だったのでリファクタ
             *   2013.04.17 内容の共通化とTimer回数リミットによる後フラグ処理排除
             *              Timerインスタンスの再生成。
             *  2014.02.24 内容の分類化
             *  各種コントロールに対する、Document要素の取得と操作。
        */
        protected virtual bool getHtmlElementsOnAgreement() {
            // Readiness test: reading Document.All throws while the document is unavailable, for
            // example when Document is null, and that counts as not ready. Subclasses override
            // this to fetch and wire up their own elements.
            try {
                HtmlElementCollection dummy = appContext.FormElements.webBrowser_mainPanel.Document.All;
            } catch {
                return false; ;
            }

            return true;
        }
    }
}
