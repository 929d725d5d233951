/*
 * Expands bracketed placeholder tokens in a path or registry string into real values. It first
 * applies the built-in tokens: system drive, Program Files, System32, SysWOW64, the Windows folder
 * and two fixed registry key paths. It then applies the caller-supplied pairs in ListConvertString
 * in list order. Matching is case-sensitive, so each accepted spelling of a token is handled
 * separately. Null, empty or whitespace input gives null.
 */
using System;
using System.IO;
using System.Collections.Generic;
// シリアライズ属性使用のため
using System.Xml.Serialization;
using System.Windows.Forms;
using DranoLor.Common;

namespace WinUpGrd.General
{
    public static class ConvertSpetialPath
    {
        /// <summary>
        /// 変換セットリスト。基本文字列変換List。
        /// </summary>
        public class ConvertSet
        {
            /// <summary>
            /// Both values stay null until XML deserialization fills them from the ConvertFrom and
            /// ConvertInto attributes.
            /// </summary>
            public ConvertSet()
            {
                this.ConvertFrom = null;
                this.ConvertInto = null;
            }
            [XmlAttribute("ConvertFrom")]
            public string ConvertFrom { get; set; }
            [XmlAttribute("ConvertInto")]
            public string ConvertInto { get; set; }
        }

        /// <summary>
        /// Returns the one shared static list itself, so entries added by any caller take part in
        /// every later Convert.
        /// </summary>
        public static List<ConvertSet> ListConvertString
        {
            get { return listConvertString; }
        }
        private static List<ConvertSet> listConvertString = new List<ConvertSet>();

        /// <summary>
        /// 特殊文字変換
        /// システムドライブ、プログラムファイル、システムフォルダ、レジストリキーなどの
        /// キーワードを実際のパスに置換える。
        /// </summary>
        /// <param name="stSrc"></param>
        /// <returns></returns>
        public static string Convert(string stSrc)
        {
            string _convString = stSrc;
            WinVersion winVer = new WinVersion();

            // 空文字列の場合はnullを返す
            if (String.IsNullOrWhiteSpace(_convString) || String.IsNullOrEmpty(_convString))
                return null;

            // システムドライブ
            if (_convString.Contains("[SystemDrive]"))
            {
                // The SystemDrive variable holds only the drive, e.g. "C:", so a separator is
                // appended to give "C:\".
                var tmpStr = Environment.GetEnvironmentVariable("SystemDrive") + Path.DirectorySeparatorChar;
                    _convString = _convString.Replace("[SystemDrive]", tmpStr);
            }
            if (_convString.Contains("[SYSTEMDRIVE]"))
            {
                var tmpStr = Environment.GetEnvironmentVariable("SystemDrive") + Path.DirectorySeparatorChar;
                _convString = _convString.Replace("[SYSTEMDRIVE]", tmpStr);
            }

            // Program File等系
            if (_convString.Contains("[PROGRAMFILES(X86)]"))
            {
                // Every folder token expands with a trailing backslash, e.g.
                // "[ProgramFilesX86]App\x.exe" becomes "C:\Program Files (x86)\App\x.exe".
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\";
                _convString = _convString.Replace("[PROGRAMFILES(X86)]", tmpStr);
            }
            if (_convString.Contains("[PROGRAMFILESX86]"))
            {
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\";
                _convString = _convString.Replace("[PROGRAMFILESX86]", tmpStr);
            }
            if (_convString.Contains("[ProgramFilesX86]"))
            {
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\";
                _convString = _convString.Replace("[ProgramFilesX86]", tmpStr);
            }
            if (_convString.Contains("[ProgramFiles(X86)]"))
            {
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\";
                _convString = _convString.Replace("[ProgramFiles(X86)]", tmpStr);
            }
            if (_convString.Contains("[PROGRAMFILES]"))
            {
                // "[PROGRAMFILES]" does not occur inside "[PROGRAMFILES(X86)]", so this check does
                // not interfere with the x86 tokens handled above.
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\";
                _convString = _convString.Replace("[PROGRAMFILES]", tmpStr);
            }
            if (_convString.Contains("[ProgramFiles]"))
            {
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\";
                _convString = _convString.Replace("[ProgramFiles]", tmpStr);
            }

            // System32系
            if (_convString.Contains("[SYSTEM32]"))
            {
                // Both spellings expand to the System special folder.
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\";
                _convString = _convString.Replace("[SYSTEM32]", tmpStr);
            }
            if (_convString.Contains("[System32]"))
            {
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\";
                _convString = _convString.Replace("[System32]", tmpStr);
            }

            // SysWOW64系
            if (_convString.Contains("[SystemX86Folder]"))
            {
                // "[SystemX86Folder]", "[SystemX86]" and "[SysWOW64]" all expand to the same
                // SystemX86 special folder.
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + "\\";
                _convString = _convString.Replace("[SystemX86Folder]", tmpStr);
            }
            if (_convString.Contains("[SystemX86]"))
            {
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + "\\";
                _convString = _convString.Replace("[SystemX86]", tmpStr);
            }
            if (_convString.Contains("[SysWOW64]"))
            {
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) + "\\";
                _convString = _convString.Replace("[SysWOW64]", tmpStr);
            }

            // Windowsディレクトリ系
            if (_convString.Contains("[WINDIR]"))
            {
                // Both spellings expand to the Windows special folder.
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\";
                _convString = _convString.Replace("[WINDIR]", tmpStr);
            }
            if (_convString.Contains("[WinDir]"))
            {
                var tmpStr = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\";
                _convString = _convString.Replace("[WinDir]", tmpStr);
            }

            // アンインストール情報レジストリキー
            if (_convString.Contains("[RegKeyUninstall]"))
            {
                // The key path has no hive and ends in a backslash, so a product key name can
                // follow the token directly.
                var tmpStr = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
                _convString = _convString.Replace("[RegKeyUninstall]", tmpStr);
            }

            // メーカー基本レジストリキー
            if (_convString.Contains("[RegKeyLorvolin]"))
            {
                // The same pattern applies: a fixed relative key path that ends in a backslash.
                var tmpStr = "Software\\Lorvolin\\";
                _convString = _convString.Replace("[RegKeyLorvolin]", tmpStr);
            }

            // Custom pairs run after all built-in tokens and in list order, so a later pair sees,
            // and can match, the output of earlier ones.
            foreach (ConvertSet cSet in ConvertSpetialPath.ListConvertString)
            {
                // A pair whose ConvertFrom is null makes Contains throw ArgumentNullException; an
                // empty one passes Contains but makes Replace throw ArgumentException.
                if (_convString.Contains(cSet.ConvertFrom) &&
                    _convString.Contains(cSet.ConvertFrom)
                    )
                {
                    _convString = _convString.Replace(cSet.ConvertFrom, cSet.ConvertInto);
                }
            }

            return _convString;
        }
    }
}
