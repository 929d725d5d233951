/*
 * Supplies the download source and target for the process definition file. The caller sets
 * ProjectDefPath and ProcessDefPath, and the project definition is loaded from the first path. Its
 * converted download path then becomes the URL, and the file is saved to the second path.
 */
using System;

namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// プロセス定義ファイルのダウンロード処理の共通部分。
    /// 各バージョン固有の処理はsetDownloadDefFileInfoで実行するようにしている。
    /// </summary>
    class FormPhaseOnDownloadProcessDefCommon : FormPhaseOnDownloadDefCommon
    {
        /// <summary>
        /// Both paths must be set to non-blank values before the download item is requested. An
        /// empty or whitespace-only value makes setDownloadDefFileInfo return false.
        /// </summary>
        public String ProjectDefPath = "";
        public String ProcessDefPath = "";

        /// <summary>
        /// プロセス定義ファイルのダウンロードリストを設定する。
        /// 成功すればdlItemにダウンロードリストクラスを入れて、
        /// 成功ならtrueを返す。
        /// 失敗ならfalseを返す。
        /// </summary>
        /// <param name="dlItem"></param>
        /// <returns>成功ならtrue</returns>
        protected override Boolean setDownloadDefFileInfo(ref DownloadFileInfo dlItem)
        {
            // 引数のエラーチェック
            if (String.IsNullOrWhiteSpace(ProjectDefPath) || String.IsNullOrEmpty(ProjectDefPath) ||
                String.IsNullOrWhiteSpace(ProcessDefPath) || String.IsNullOrEmpty(ProcessDefPath))
            {
                return false;
            }

            if (loadProjectDefFile(ProjectDefPath) == false)
            {
                return false;
            }

            DownloadFileInfo dlItemTmp = new DownloadFileInfo();

            try
            {
                // new Uri throws on a malformed or relative address. That exception is caught,
                // logged, shown in a message box and reported as false, and dlItem keeps its
                // previous value.
                dlItemTmp.url = new Uri(project.DlPathProcessDefFileConverted);
                dlItemTmp.savePath = ProcessDefPath;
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
