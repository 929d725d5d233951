using System;
using WinUpGrd.General;

namespace WinUpGrd.FormMainFunctions
{
    /// <summary>
    /// フェーズの完了時に発生するイベントの引数のクラスです。
    /// </summary>
    public class PhaseEventArgs : EventArgs
    {
        /// <summary>
        /// フェーズの実行結果を取得または設定します。
        /// </summary>
        public PhaseResult Result;
        
        /// <summary>
        /// 再起動が必要な場合は true、再起動が不要の場合は false を返します。
        /// </summary>
        /// <value>再起動が必要な場合は、true。再起動が不要の場合は false。</value>
        public bool RequiredRestart;

    }//public class PhaseEventArgs : EventArgs
}//namespace WinUpGrd.FormMainFunctions
