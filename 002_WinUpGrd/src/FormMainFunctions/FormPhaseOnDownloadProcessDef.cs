/*
 * Supplies the download URL and local save path for the process definition file, taking the URL
 * from the target project found in the project table. It overrides setDownloadDefFileInfo of
 * FormPhaseOnDownloadDefCommon and assigns dlItem only when it returns true.
 */
using System;
using System.IO;
using DranoLor.Common;
using WinUpGrd.Properties;
using System.Windows.Forms;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnDownloadProcessDef : FormPhaseOnDownloadDefCommon
    {
        public FormPhaseOnDownloadProcessDef(AppContext _appContext)
            : base(_appContext)
        {
        }

        protected override bool setDownloadDefFileInfo(ref DownloadFileInfo dlItem)
        {
            // ProjectTableの情報については、先行してダウンロードしておくこと。
            ProjectTableData.TargetProjectInfo target = findTargetProject();
            // Without a matching project there is nothing to download, so false is returned and
            // dlItem stays as passed in.
            if (target == null)
            {
                debugLog.OutWithTag(this, 10, "Not find target project.");
                return false;
            }

            DownloadFileInfo item = new DownloadFileInfo();
            // ダウンロードファイルパスを得る。
            try {
                debugLog.OutWithTag(this, 10, "WUM DL Path = " + target.DlPathProcessDefFile);
                item.url = new Uri(target.DlPathProcessDefFile);
                // 保存先を得る。
                item.savePath = AppInitialPath.WUM_LOCAL_PATH;
            }
            catch (Exception e) {
                // The Uri constructor throws on a null, relative or malformed path; details go to
                // the log, the user sees a generic message, and false is returned.
                debugLog.OutWithTag(this, 10, Resources.ErrorDownloadInfoWrong + " " + e.ToString());
                MessageBox.Show(Resources.ErrorDownloadInfoWrong, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);
                return false;
            }
            dlItem = item;
            return true;
        }
    }
}
