using System;
using System.Collections.Generic;

using WinUpGrd.General;
using WinUpGrd.Common.DebugLog;


namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// プロジェクト定義ファイルのダウンロード処理の共通部分。
    /// 各バージョン固有の処理はsetDownloadDefFileInfoで実行するようにしている。
    /// </summary>
    class FormPhaseOnDownloadProjectDefCommon : FormPhaseOnDownloadDefCommon
    {
        public String ProjectTablePath = "";
        public String ProjectDefPath = "";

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
            // 引数のエラーチェック
            if (String.IsNullOrWhiteSpace(ProjectDefPath) || String.IsNullOrEmpty(ProjectDefPath) ||
                String.IsNullOrWhiteSpace(ProjectTablePath) || String.IsNullOrEmpty(ProjectTablePath))
            {
                // Both the project table path (read) and the project definition path (download
                // target) are required.
                return false;
            }

            ProjectTable projectTable = new ProjectTable();

            // プロジェクトテーブルファイル読み込み
            if (projectTable.LoadProjectTable(ProjectTablePath) == false)
            {
                debugLog.OutWithTag(this, 10, "プロジェクトテーブルファイルが読み込めません。");
                System.Windows.Forms.MessageBox.Show(WinUpGrd.Properties.Resources.ErrorDefFileNotFound, WinUpGrd.Properties.Resources.AppName);
                return false;
            }

            // プロジェクトテーブルファイルよりプロジェクト番号取得
            WinUpGrd.Common.ModelNumberWmi.CModelNumber modelN = new WinUpGrd.Common.ModelNumberWmi.CModelNumber();
            // The model name is read through WMI and matched by prefix against the table entries
            // below.
            String modelName = modelN.ModelNumber;
            debugLog.OutWithTag(this, 10, "modelName={0}", modelName);

            WinUpGrd.Common.WinVersion.CWinVersion winVer = new WinUpGrd.Common.WinVersion.CWinVersion();
            WinUpGrd.Common.WinVersion.CWinVersion.WINDOWS_VERSION type = winVer.OSType;
            debugLog.OutWithTag(this, 10, "OSversion={0}:{1}", (int)type, type);


            // The first entry that matches both the current OS type and a model prefix wins, so
            // table order decides which project is picked when several could match.
            ProjectTable.ProjectInfoForTable currentProjInfo = null;
            Boolean hit = false;
            for (int i = 0; i < projectTable.ListProjectTable.Count; i++)
            {
                // The hit flag stops every enclosing loop once a match is found, since the inner
                // break only leaves the innermost loop.
                if (hit)
                {
                    break;
                }
                ProjectTable.ProjectTableForEachOS currentTable = (ProjectTable.ProjectTableForEachOS)projectTable.ListProjectTable[i];

                // プロジェクト番号リストを走査
                for (int j = 0; j < currentTable.ListProjectInfo.Count; j++)
                {
                    if (hit)
                    {
                        break;
                    }
                    ProjectTable.ProjectInfoForTable info = (ProjectTable.ProjectInfoForTable)currentTable.ListProjectInfo[j];

                    // 対象OSバージョンの情報を対象にする
                    if (info.TargetOsBeforeUpdate != type)
                    {
                        continue;
                    }

                    for (int k = 0; k < info.ListModelName.Count; k++)
                    {
                        if (hit)
                        {
                            break;
                        }
                        String tmpStr = (String)info.ListModelName[k];
                        // 機種名の先頭部分がリストの機種名と一致するかで同一判断を行う。
                        String testedString = modelName.Length >= tmpStr.Length ? modelName.Remove(tmpStr.Length) : modelName;
                        if (tmpStr == testedString)
                        {
                            debugLog.OutWithTag(this, "match models " + tmpStr);
                            currentProjInfo = info;
                            hit = true;
                            break;
                        }
                    }
                }
            }

            // Neither the OS type nor the model matched any entry, so the user is told the PC is
            // unsupported and no download is set up.
            if (hit == false || currentProjInfo == null)
            {
                // プロジェクト番号に該当するファイルが見つからない場合は終了
                debugLog.OutWithTag(this, 10, "対象の機種およびOSリストに該当しませんでした。");
                System.Windows.Forms.MessageBox.Show(WinUpGrd.Properties.Resources.ErrorInvalidModelOrOS, WinUpGrd.Properties.Resources.AppName);
                return false;
            }

            DownloadFileInfo dlItemTmp = new DownloadFileInfo();

            try
            {
                // A malformed project definition URL from the table ends in the catch below
                // instead of raising an exception.
                dlItemTmp.url = new Uri(currentProjInfo.DLPathProjectDefFileConverted);
                dlItemTmp.savePath = ProjectDefPath;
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
