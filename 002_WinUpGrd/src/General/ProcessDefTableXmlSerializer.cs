/*
 * Saves and loads ProcessDefTableData as XML files. Both methods report failure by logging and
 * returning false instead of throwing. Saving creates the target folder first when the path names
 * one. Loading replaces the caller's object only after a complete parse succeeds.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using DranoLor.Common;

namespace WinUpGrd.General
{
    public class ProcessDefTableXmlSerializer
    {
        public bool XmlSerialize(string filePath, ProcessDefTableData data)
        {
            bool isSucceded = false;

            CDebugLog log = new CDebugLog();
            log.OutWithTag(this, 10, "XML serializing ProcessDefTableData to " + filePath);

            // A bare file name yields an empty directory part, and the method then skips folder
            // creation. If creation fails, the method returns false before touching any file.
            if (Path.GetDirectoryName(filePath) != "" && Directory.Exists(Path.GetDirectoryName(filePath)) == false)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                }
                catch
                {
                    log.OutWithTag(this, 10, "Failed. Could not create directory.");
                    return (false);
                }

            }



            XmlSerializer serializer = new XmlSerializer(typeof(ProcessDefTableData));
            FileStream fileStream;

            try
            {
                // FileMode.Create truncates an existing file. A failure during Serialize therefore
                // leaves the truncated file behind, and the method returns false.
                fileStream = new FileStream(filePath, FileMode.Create);
                try
                {
                    serializer.Serialize(fileStream, data);
                    isSucceded = true;
                }
                finally
                {
                    fileStream.Dispose();
                }

            }
            catch (Exception ex)
            {
                log.OutWithTag(this, 10, "Failed to serialize." + ex.ToString());
                isSucceded = false;
            }


            return (isSucceded);
        }

        /// <summary>
        /// Returns false for a missing file, an open failure or a parse failure. When data is
        /// passed as null, a successful read returns true but assigns nothing.
        /// </summary>
        public bool XmlDeserialize(string filePath, ref ProcessDefTableData data)
        {
            bool isSucceded = false;

            ProcessDefTableData readData = new ProcessDefTableData();

            CDebugLog log = new CDebugLog();
            log.OutWithTag(this, 10, "XML deserializing ProcessDefTableData from " + filePath);
            if (CFileExists.FileExists(filePath))
            {

                try
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // The flag is set before parsing so that only a parse exception clears it
                        // inside this block.
                        isSucceded = true;

                        XmlSerializer serializer = new XmlSerializer(typeof(ProcessDefTableData));
                        try
                        {
                            readData = (ProcessDefTableData)serializer.Deserialize(fileStream);
                        }
                        catch (Exception ex)
                        {
                            log.OutWithTag(this, 10, "Failed to deserialize. " + ex.ToString());
                            isSucceded = false;
                        }

                        // After a failed parse the caller's data is left as it was.
                        if (isSucceded && data != null)
                        {
                            data = readData;
                        }
                    }
                }
                catch
                {
                    // Reached when the file cannot be opened, for example because of a sharing or
                    // access error. Parse errors are handled by the inner catch and do not get
                    // here.
                    log.OutWithTag(this, 10, "Failed. Could not open file.");
                    isSucceded = false;
                }

            }
            else
            {
                // A missing file is only logged. The result stays false, and data is untouched.
                log.OutWithTag(this, 10, "Failed. Could not find file.");
            }

            return (isSucceded);
        }

    }
}
