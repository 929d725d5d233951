/*
 * Loads, saves and clears the project definition held in an AppContext. Loading deserializes the
 * file at AppInitialPath.WUP_LOCAL_PATH into a fresh ProjectDefData and replaces
 * appContext.CurrentProject only after the read succeeds, so a failed read leaves the previous
 * project in place. Saving writes CurrentProject back to the same path, and refuses when the
 * project has no ProjectDefName. Clearing first copies DEF_LOCAL_FOLDER_PATH into a timestamped
 * folder under LOG_FOLDER_PATH, and deletes the definition folder only if that whole copy
 * succeeded.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using WinUpGrd.General;
using WinUpGrd.Properties;
using DranoLor.Common;

namespace WinUpGrd.FormMainFunctions {
    /// <summary>
    /// Holds no state of its own: the project lives in the AppContext argument and in the files on
    /// disk.
    /// </summary>
    public static class  AppContextFunc {
        /// <summary>
        /// Deserialize the project definition file and store it in the application context.
        /// </summary>
        /// <returns>true if the file was read successfully.</returns>
        public static bool LoadProjectDefFile( AppContext appContext ) {

            ProjectDefData PDefData = new ProjectDefData();
            ProjectDefXmlSerializer _defSerializer = new ProjectDefXmlSerializer();
            // The object is passed by ref, so the serializer may hand back a different instance.
            // On failure a message box is shown and CurrentProject is left untouched.
            if( _defSerializer.XmlDeserialize( AppInitialPath.WUP_LOCAL_PATH, ref PDefData ) == false ) {
                MessageBox.Show( Resources.ErrorFileInvalid, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None );
                return false;
            }
            appContext.CurrentProject = PDefData;
            return true;
        }

        /// <summary>
        /// Writes CurrentProject to WUP_LOCAL_PATH and logs the outcome. Returns false without
        /// writing when ProjectDefName is null, empty or whitespace. Returns false after a message
        /// box when serialization fails. UpdateProcessState calls this after each real state
        /// change.
        /// </summary>
        public static bool SaveProjectDefFile( AppContext appContext ) {
 
            //パス未設定なら戻る
            if( string.IsNullOrEmpty( appContext.CurrentProject.ProjectDefName ) || string.IsNullOrWhiteSpace(appContext.CurrentProject.ProjectDefName) ) {
                return false;
            }

            ProjectDefXmlSerializer _defSerializer = new ProjectDefXmlSerializer();

            CDebugLog _debugLog = new CDebugLog();
            if( _defSerializer.XmlSerialize( AppInitialPath.WUP_LOCAL_PATH, appContext.CurrentProject) == false ) {
                _debugLog.OutWithTag( "SaveProjectDefFile", 10, "Failed." );
                MessageBox.Show( Resources.ErrorCannotOverwriteDefFile, Resources.AppName, MessageBoxButtons.OK, MessageBoxIcon.None );
                return false;
            }
            _debugLog.OutWithTag( "SaveProjectDefFile", 10, "Succeeded." );
            return true;
        }

        public static bool ClearCurrentDefFiles() {

            // Start Backup!
            CDebugLog _debugLog = new CDebugLog();
            // The folder name is the UTC time to the second, formatted yyyyMMdd_HHmmss. Two clears
            // within the same second therefore share one folder, and CopyDirectory overwrites the
            // same-named files in it.
            DateTime _currentTime = DateTime.Now;

            //日付時刻フォルダを作りながら移動。
            string _targetPath = Path.Combine( AppInitialPath.LOG_FOLDER_PATH,  _currentTime.ToUniversalTime().ToString("yyyyMMdd_HHmmss") );

            _debugLog.OutWithTag( "", 10, "Clear Current Project. Log is moved to " + _targetPath );

            // CreateDirectory also succeeds when the folder already exists. Exceptions thrown from
            // it are not caught in this method and reach the caller.
            if( Directory.CreateDirectory( _targetPath ) == null ) {
                return false;
            }
            // CopyDirectory returns false when the definition folder does not exist. A missing
            // folder therefore makes the clear fail before anything is deleted.
            if( !CopyDirectory( AppInitialPath.DEF_LOCAL_FOLDER_PATH, _targetPath ) ) {
                return false;
            }
            // End Backup. (copy and delete)

            bool ret;
            // Deletion runs only after a complete backup. The recursive delete removes subfolders
            // too, and any exception is turned into false, possibly after part of the folder is
            // already gone.
            try {
                // Delete!
                if( Directory.Exists( AppInitialPath.DEF_LOCAL_FOLDER_PATH ) ) {
                    Directory.Delete( AppInitialPath.DEF_LOCAL_FOLDER_PATH, true );
                }
                ret = true;
            } catch {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Copies the files of sourcePath and of its subfolders and overwrites same-named files.
        /// Returns true only when sourcePath exists and every copy succeeded. Any exception yields
        /// false, possibly after some files were already copied.
        /// </summary>
        private static bool CopyDirectory( string sourcePath, string targetPath ) {
            try {
                //コピー先のディレクトリがなければ作成する
                if( !Directory.Exists( targetPath ) ) {
                    if( Directory.CreateDirectory( targetPath ) == null ){
                        return false;
                    }
                }

                // When sourcePath is missing, control falls through to the final return false,
                // even though targetPath may already have been created above.
                if( Directory.Exists( sourcePath ) ) {

                    //ファイルのコピー
                    string[] files = Directory.GetFiles( sourcePath );
                    foreach( string file in files ) {

                        //ファイル名の取得
                        string name = Path.GetFileName( file );

                        //コピー先のファイルパスの作成
                        string dest = Path.Combine( targetPath, name );

                        //ファイルをコピーする
                        File.Copy( file, dest, true );
                    }

                    //サブフォルダのコピー
                    foreach( string folder in Directory.GetDirectories( sourcePath ) ) {
                        if( !CopyDirectory( folder, Path.Combine( targetPath, Path.GetFileName( folder ) ) ) ) {
                            return false;
                        }
                    }

                    return true;
                }
            } catch {
                return false;
            }
            return false;
        }
    }
}
