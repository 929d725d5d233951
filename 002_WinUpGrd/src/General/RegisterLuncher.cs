/*
 * Adds and removes a registry value under HKLM, in the 32-bit registry view, that points at
 * osupstrq.exe in the application folder. The key and value name come from AppInitialRegistry.
 * Registration shows a message box to the user when it fails. Removal treats an absent value as
 * already done, so it can be called repeatedly.
 */
using System.Windows.Forms;
using DranoLor.Common;

namespace WinUpGrd.General
{
    /// <summary>
    /// 次の実行フェーズでの起動先情報である
    /// 管理用ツールをレジストリに登録する処理を担当するクラス。
    /// </summary>
    class RegisterLuncher
    {
        CDebugLog debugLog = new CDebugLog();

        #region コンストラクタ
        /// <summary>
        /// 本クラスのコンストラクタです。
        /// </summary>
        public RegisterLuncher()
        {
        }
        #endregion

        #region メソッド

        /// <summary>
        /// 次のシステム起動時の更新プログラム起動先よう、起動プログラムを指定する情報を登録する
        /// ＨＫＬＭ　アプリケーション起動登録キー
        /// </summary>
        public bool RegisterLuncherInRun()
        {
            CReg CReg = new CReg();

            debugLog.OutWithTag(this, 10, "RegisterLuncherInRun.");

            // 次に起動する際の自分のオリジナルフェーズ起動プログラムのパス
            string strLuncherPath = System.IO.Path.Combine(AppInitialPath.MY_APP_FOLDER_PATH, "osupstrq.exe"); 

            // Registry32 selects the 32-bit view, which on 64-bit Windows maps redirected keys to
            // the 32-bit branch. UnregisterLuncherInRun uses the same view so that it finds this
            // value.
            bool bolRes = CReg.SetString(
                CReg.RegistryKeyRoot.LocalMachine,
                Microsoft.Win32.RegistryView.Registry32,
                AppInitialRegistry.REG_KEY_RUN,
                AppInitialRegistry.REG_KEY_RUN_VALUE_NAME,
                strLuncherPath
                );
            if (false == bolRes)
            {
                // The message box blocks the calling thread until the user dismisses it; only then
                // is the failure logged and returned.
                System.Windows.Forms.MessageBox.Show(
                    WinUpGrd.Properties.Resources.RegisterStartupFailed,
                    WinUpGrd.Properties.Resources.AppName,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.None);

                debugLog.OutWithTag(this, 10, "registerLuncherInRun Failed.");

                return false;
            }

            return true;
        }

        /// <summary>
        /// 保存している更新プログラム起動先用情報を破棄する。
        /// 実行済みの後始末用のメソッド
        /// </summary>
        public bool UnregisterLuncherInRun()
        {
            CReg CReg = new CReg();

            debugLog.OutWithTag(this, 10, "UnregisterLuncherInRun.");

            // Having no value to remove counts as success, so cleanup after an earlier removal or
            // after a failed registration still returns true.
            if (false == CReg.ValueExists(
                CReg.RegistryKeyRoot.LocalMachine,
                Microsoft.Win32.RegistryView.Registry32,
                AppInitialRegistry.REG_KEY_RUN,
                AppInitialRegistry.REG_KEY_RUN_VALUE_NAME)
               )
            {
                return true;
            }

            bool bolRes = CReg.DeleteValue(
                CReg.RegistryKeyRoot.LocalMachine,
                Microsoft.Win32.RegistryView.Registry32,
                AppInitialRegistry.REG_KEY_RUN,
                AppInitialRegistry.REG_KEY_RUN_VALUE_NAME
                );
            // Only a failed delete returns false here, and unlike registration, no message is
            // shown.
            if (false == bolRes)
            {
                debugLog.OutWithTag(this, 10, "unregisterLuncherInRun Failed.");

                return false;
            }

            return true;
        }
        #endregion
    }

}
