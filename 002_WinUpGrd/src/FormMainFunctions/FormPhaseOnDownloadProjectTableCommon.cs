/*
 * Supplies the download source and target for the project table file, whose save location the
 * caller sets in ProjectTablePath. Before the URL is built, the server definition file is read
 * whole as UTF-8. Its text is stored in PROJECT_TABLE_DL_SERVER of a new SetConstantParams. The
 * URL itself comes from pConst.PROJECT_TABLE_DL_PATH.
 */
using System;
using System.Text;

using WinUpGrd.General;
using WinUpGrd.Common.DebugLog;
using WinUpGrd.Common.IniFile;


namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// プロジェクトテーブルファイルのダウンロード処理の共通部分。
    /// 各バージョン固有の処理はsetDownloadDefFileInfoで実行するようにしている。
    /// </summary>
    class FormPhaseOnDownloadProjectTableCommon : FormPhaseOnDownloadDefCommon
    {
        /// <summary>
        /// Must be non-blank; an empty or whitespace-only value makes setDownloadDefFileInfo return
        /// false without building a download item.
        /// </summary>
        public String ProjectTablePath = "";

        /// <summary>
        /// プロジェクトテーブルファイルのダウンロードリストを設定する。
        /// 成功すればdlItemにダウンロードリストクラスを入れて、
        /// 成功ならtrueを返す。
        /// 失敗ならfalseを返す。
        /// </summary>
        /// <param name="dlItem"></param>
        /// <returns>成功ならtrue</returns>
        protected override Boolean setDownloadDefFileInfo(ref DownloadFileInfo dlItem)
        {
            // 引数のエラーチェック
            if (String.IsNullOrWhiteSpace(ProjectTablePath) || String.IsNullOrEmpty(ProjectTablePath))
            {
                return false;
            }

            SetConstantParams sParams = new SetConstantParams();
            // This read sits outside the try block. An error opening or reading the server
            // definition file therefore leaves the method as an exception rather than as a message
            // box and false.
            System.IO.StreamReader sWriter = new System.IO.StreamReader(sParams.PROJECT_TABLE_SERVER_DEFINITION_FILE, Encoding.GetEncoding("utf-8"));
            string serverName = sWriter.ReadToEnd();
            sParams.PROJECT_TABLE_DL_SERVER = serverName;
            sWriter.Close();

            DownloadFileInfo dlItemTmp = new DownloadFileInfo();

            try
            {
                // A malformed or relative URL is logged, shown to the user and reported as false,
                // and dlItem keeps its previous value.
                dlItemTmp.url = new Uri(pConst.PROJECT_TABLE_DL_PATH);
                dlItemTmp.savePath = ProjectTablePath;
            }
            catch (Exception ex)
            {
                debugLog.OutWithTag(this, 10, Properties.Resources.ErrorDownloadInfoWrong + " " + ex.ToString());
                System.Windows.Forms.MessageBox.Show(Properties.Resources.ErrorDownloadInfoWrong, Properties.Resources.AppName);
                return false;
            }

            dlItem = dlItemTmp;
            return true;
        }
    }
}
