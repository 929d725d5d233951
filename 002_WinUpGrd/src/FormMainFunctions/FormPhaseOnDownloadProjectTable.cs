/*
 * Supplies the download URL and local save path for the project table file, joining a server
 * address read from a local definition file with the table's file name. It overrides
 * setDownloadDefFileInfo of FormPhaseOnDownloadDefCommon and assigns dlItem only when it returns
 * true.
 */
using System;
using System.Text;
using System.IO;
using DranoLor.Common;
using WinUpGrd.Properties;
using System.Windows.Forms;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    class FormPhaseOnDownloadProjectTable : FormPhaseOnDownloadDefCommon
    {
        public FormPhaseOnDownloadProjectTable(AppContext _appContext)
            : base(_appContext)
        {
        }

        protected override bool setDownloadDefFileInfo(ref DownloadFileInfo dlItem)
        {
            // The whole content of the definition file becomes the server address. If that file
            // cannot be opened, the StreamReader constructor throws outside the try below, so the
            // exception reaches the caller.
            string serverPath = "";

            // サーバーアドレスを読み込む。
            using (StreamReader sr = new StreamReader(AppInitialPath.WUT_SERVER_DEFINITION_FILE, Encoding.GetEncoding("utf-8")))
            {
                serverPath = sr.ReadToEnd();
            }
            // Whenever NullCheck.CheckString returns true for the address, the method returns
            // false without touching dlItem.
            if (NullCheck.CheckString(serverPath)) return false;
            debugLog.OutWithTag(this, 10, "WUT server = " + serverPath);
            {
                // ダウンロードファイルパスを得る。
                string currentDownloadPath = "";
                // If the address ends with '/', Path.Combine appends the file name directly;
                // otherwise it inserts the platform directory separator first.
                currentDownloadPath = Path.Combine(serverPath, AppInitialPath.WUT_FILE_NAME);
                if (NullCheck.CheckString(currentDownloadPath)) return false;
                debugLog.OutWithTag(this, 10, "WUT DL Path = " + currentDownloadPath);
                {
                    DownloadFileInfo item = new DownloadFileInfo();
                    try
                    {
                        // A malformed combined path makes the Uri constructor throw; details go to
                        // the log, the user sees a generic message, and false is returned.
                        item.url = new Uri(currentDownloadPath);
                        // 保存先を得る。
                        item.savePath = AppInitialPath.WUT_LOCAL_PATH;
                    }
                    catch (Exception e)
                    {
                        debugLog.OutWithTag(this, 10, Resources.ErrorDownloadInfoWrong + " " + e.ToString());
                        MessageBox.Show(Resources.ErrorDownloadInfoWrong, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None);
                        return false;
                    }

                    dlItem = item;
                    return true;
                }
            }
        }
    }
}
