/*
 * Helper functions over ProjectDefData. One scans a phase's process list for an entry in a given
 * state. The other picks the resource set matching the current UI culture, falling back first to
 * English (LCID 1033) and then to the first entry.
 */
using System.Collections.Generic;
using DranoLor.Common;

namespace WinUpGrd.General
{
	/// <summary>
	/// ProjectDefData.cs に定義した処理情報構造体 ProcessInfo に対する便利系のファンクション定義。
	/// 直接ビジネスロジックで参照される構造体だからこそ、必要になるファンクション。
	/// </summary>
	public class ProjectDefDataFunc
	{
		/// <summary>
		/// プロジェクトの個別処理状態ProcessStatusのステータスが pTargetState かどうか判定する
		/// </summary>
		/// <param name="targetPhaseProcessList">処理情報のリスト</param>
		/// <param name="pTargetState">判定したいプロセスファイルの処理状態ステータス</param>
		/// <returns>引数ターゲット状態になっているプロセスファイルがあるかどうか</returns>
		public static bool ExistProcessOnTargetStatus(List<ProjectDefData.ProcessInfo> targetPhaseProcessList, ProjectDefData.ProcessStatus pTargetState)
		{
			// Returns on the first match. An empty list gives false, and a null list throws before
			// any check.
			for (int ic = 0; ic < targetPhaseProcessList.Count; ic++)
			{
				var processData = targetPhaseProcessList[ic];
                if (processData.state == pTargetState)
				{
					return true;
				}
			}

			return false;
		}

        /// <summary>
        /// 実行環境のロケール情報からプロジェクトのロケールリソース設定が存在しているならそれが指定されたリソース設定を返す。
        /// もしくはプロジェクトのデフォルトリソース設定を返す。
        /// </summary>
        /// <param name="data">プロジェクトのロケールリソース設定を含んでいるデータ</param>
        /// <returns></returns>
        public static ProjectDefData.ProjectResourcesSet GetCurrentLocaleResourceSet(ProjectDefData data)
        {
            ProjectDefData.ProjectResourcesSet setResource = null;
            ProjectDefData.ProjectResourcesSet setDefaultEnglights = null;
            CDebugLog dbgLog = new CDebugLog();

            // A single pass records both the English set and the UI-culture set. With duplicate
            // LocaleIds, the later entry wins in each case, because the loop keeps overwriting.
            foreach (var localeResource in data.ListProjectResourcesSet)
            {
                // 1033 is the Windows LCID for English (United States), and it is kept as the
                // fallback.
                if (1033 == localeResource.LocaleId)
                {
                    setDefaultEnglights = localeResource;
                }

                // 実行環境の LocaleID を参照するため System.Threading.Thread.CurrentThread.CurrentUICulture.LCID と比較する
                if (System.Threading.Thread.CurrentThread.CurrentUICulture.LCID == localeResource.LocaleId)
                {
                    setResource = localeResource;
                }
            }


            // The fallback order is UI culture, then 1033, then index 0. For example, with sets
            // for 1041 and 1036 and a UI culture of 1031, neither test matches, so the 1041 set is
            // returned as the first entry.
            if (null == setResource)
            {
                dbgLog.OutWithTag("GetCurrentLocaleResourceSet",
                    "Resource set for current locale is not found, user default locale set.");
               
                if (setDefaultEnglights != null)
                {
                    // 実行環境のロケールが見つからなかったので英語が設定されていれば英語にする
                    setResource = setDefaultEnglights;
                }
                else
                {
                    // 実行環境のロケールが見つからず英語もなかったので先頭のリソースをセットする
                    dbgLog.OutWithTag("GetCurrentLocaleResourceSet",
                        "Resource set for default locale is not found.");
                    // With an empty list this indexing throws ArgumentOutOfRangeException, so the
                    // method never returns null.
                    setResource = data.ListProjectResourcesSet[0];
                }
            }

            return setResource;
        }
	}
}
