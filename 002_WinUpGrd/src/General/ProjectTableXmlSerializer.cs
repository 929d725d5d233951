/*
 * Saves a ProjectTableData to an XML file and loads one back, reporting success as a bool and
 * logging each failure instead of throwing. Saving creates the target folder when needed and
 * overwrites any existing file. Loading parses with DTD processing prohibited and no resolver. It
 * hands the result back only through a non-null ref argument. On success it replaces the static
 * conversion list in ConvertSpetialPath with the table's pairs, which affects every later user of
 * that list, not just the returned table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;
using DranoLor.Common;

namespace WinUpGrd.General
{
    /// <summary>
    /// ProjectTableData クラスを XML化／XMLデータから復元するクラス
    /// </summary>
    public class ProjectTableXmlSerializer
    {
        /// <summary>
        /// 引数のクラスデータを指定したファイルパスに xmlシリアライズ
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="data">書き込まれるデータ</param>
        /// <returns>変換が成功したかどうか</returns>
        public bool XmlSerialize(string filePath, ProjectTableData data)
        {
            bool isSucceeded = false;
            CDebugLog dbglog = new CDebugLog();
            dbglog.OutWithTag(this, 10, "XML serializing ProjectTableData to " + filePath);

            // フォルダが存在しなければ作る
            if (Path.GetDirectoryName(filePath) != "" && false == Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }
                catch
                {
                    dbglog.OutWithTag(this, 10, "Failed. Could not create directory.");
                    // Returns before any serializer work when the folder cannot be created.
                    return false;
                }
            }

            // プロジェクトテーブル
            XmlSerializer xmlSer = new XmlSerializer(typeof(ProjectTableData));
            try
            {
                // FileMode.Create truncates an existing file before writing.
                using (FileStream fileSt = new FileStream(filePath, FileMode.Create))
                {
                    xmlSer.Serialize(fileSt, data);
                    isSucceeded = true;
                }
            }
            catch(Exception exp)
            {
                dbglog.OutWithTag(this, 10, "Failed to serialize." + exp.ToString());
                isSucceeded = false;
            }

            return isSucceeded;
        }

        /// <summary>
        /// XMLファイルから ProjectTableData クラスを生成
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="data">読み込まれたデータが返る</param>
        /// <returns>変換が成功したかどうか</returns>
        public bool XmlDeserialize(string filePath, ref ProjectTableData data)
        {
            bool isSucceeded = false;
            // This placeholder is replaced by the deserializer's result. It is passed on only if
            // isSucceeded is still true afterwards.
            ProjectTableData deserializedData = new ProjectTableData();
            CDebugLog dbglog = new CDebugLog();

            dbglog.OutWithTag(this, 10, "XML deserializing ProjectTableData from " + filePath);

            // プロジェクトテーブル
            if (true == CFileExists.FileExists(filePath))
            {
                try
                {
                    using (FileStream fileStProject = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // XML からデシリアライズして返す
                        isSucceeded = true;
                        // isSucceeded is already true once the file is open. The inner catch sets
                        // it back to false on a parse failure, and the outer catch does the same
                        // on an open failure.
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(ProjectTableData));

                        try
                        {
                            XmlReaderSettings readerSettings = new XmlReaderSettings();
                            // A document carrying a DTD raises an XmlException during reading,
                            // which the inner catch logs and reports as a failure. With no
                            // resolver, external references are not fetched.
                            readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                            readerSettings.XmlResolver = null;
                            using (XmlReader xmlReader = XmlReader.Create(fileStProject, readerSettings))
                            {
                                deserializedData = (ProjectTableData)xmlSerializer.Deserialize(xmlReader);
                            }
                        }
                        catch(Exception exp)
                        {
                            dbglog.OutWithTag(this, 10, "Failed to deserialize. " + exp.ToString());
                            isSucceeded = false;
                        }

                        // The result is only handed back when the caller passes a non-null object;
                        // with null, the caller gets nothing back even on success. After a failure
                        // the caller's data and the conversion table are left as they were.
                        if (isSucceeded && null != data)
                        {
                            // The ref parameter is rebound to the new object, so the instance the
                            // caller passed in is not filled in.
                            data = deserializedData;
                        }

						if (isSucceeded)
						{
							// The pairs are installed even when data was null, so a load done only
							// for its conversion pairs still takes effect.
							SetConvertStrings(deserializedData.ListConvertStringSet);
						}
                    }
                }
                catch
                {
                    dbglog.OutWithTag(this, 10, "Failed. Could not open file.");
                    isSucceeded = false;
                }
            }
            else
            {
                // A missing file leaves isSucceeded false and touches neither data nor the
                // conversion list.
                dbglog.OutWithTag(this, 10, "Failed. Could not find file.");
            }

            return isSucceeded;
        }

		/// <summary>
		/// 引数の値をコンバート定義値として set する
		/// </summary>
		/// <param name="listConvertString"></param>
		public void SetConvertStrings(List<General.ConvertSpetialPath.ConvertSet> listConvertString)
		{
			// Clear followed by AddRange replaces the shared list wholesale. With a null argument,
			// AddRange throws after the clear, leaving the list empty.
			ConvertSpetialPath.ListConvertString.Clear();
			ConvertSpetialPath.ListConvertString.AddRange(listConvertString);
		}
    }
}
