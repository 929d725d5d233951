using System;
using System.Collections.Generic;

using WinUpGrd.General;


namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// プロジェクト定義ファイルのダウンロード処理の共通部分。
    /// 各バージョン固有の処理はsetDownloadDefFileInfoで実行するようにしている。
    /// </summary>
    class FormPhaseOnDownloadProjectDefCommon : FormPhaseOnDownloadDefCommon
    {
        public FormPhaseOnDownloadProjectDefCommon(AppContext _appContext)
            : base(_appContext)
        {
        }

        /// <summary>
        /// プロジェクト定義ファイルのダウンロードリストを設定する。
        /// 成功すればdlItemにダウンロードリストクラスを入れて、
        /// 成功ならtrueを返す。
        /// 失敗ならfalseを返す。
        /// </summary>
        /// <param name="dlItem"></param>
        /// <returns>成功ならtrue</returns>
        protected override Boolean setDownloadDefFileInfo(ref DownloadFileInfo dlItem)
        {
            // ProjectTableの情報については、先行してダウンロードしておくこと。
            // The table entry for this PC's model, OS and bitness; with none, the user has been
            // told the PC is unsupported and no download is set up.
            ProjectTableData.TargetProjectInfo currentProjInfo = findTargetProject();
            if (currentProjInfo == null)
            {
                debugLog.OutWithTag(this, 10, "Not find target project.");
                return false;
            }

            DownloadFileInfo dlItemTmp = new DownloadFileInfo();

            try
            {
                // A malformed project definition URL from the table ends in the catch below
                // instead of raising an exception.
                dlItemTmp.url = new Uri(currentProjInfo.DLPathProjectDefFile);
                dlItemTmp.savePath = AppInitialPath.WUP_LOCAL_PATH;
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
