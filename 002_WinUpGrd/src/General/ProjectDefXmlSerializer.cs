/*
 * Saves and loads ProjectDefData as XML in the same way as the process-definition table. Failures
 * are logged and reported as false instead of thrown. Saving creates the target folder first when
 * one is named. Loading leaves the caller's object as it was unless the parse completes.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using DranoLor.Common;


namespace WinUpGrd.General
{
    public class ProjectDefXmlSerializer
    {

        public bool XmlSerialize(string filePath, ProjectDefData data)
        {
            bool isSucceded = false;

            CDebugLog log = new CDebugLog();
            log.OutWithTag(this, 10, "XML serializing ProjectDefData to " + filePath);

            // Skipped when the path has no folder part. A failed create returns false before any
            // file is opened.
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


            XmlSerializer serializer = new XmlSerializer(typeof(ProjectDefData));
            FileStream fileStream;

            try
            {
                // An existing file is truncated here. A later Serialize exception leaves it
                // truncated and yields false.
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
        /// The caller's data is replaced only when it is non-null and the file was read; after a
        /// parse failure it is left as it was.
        /// </summary>
        public bool XmlDeserialize(string filePath, ref ProjectDefData data)
        {
            bool isSucceded = false;

            ProjectDefData readData = new ProjectDefData();

            CDebugLog log = new CDebugLog();
            log.OutWithTag(this, 10, "XML deserializing ProjectDefData from " + filePath);
            // A missing file is logged and returns false without an exception.
            if (CFileExists.FileExists(filePath))
            {

                try
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // Set before parsing so that a Deserialize exception is the only thing
                        // that clears it within this block.
                        isSucceded = true;

                        XmlSerializer serializer = new XmlSerializer(typeof(ProjectDefData));
                        try
                        {
                            readData = (ProjectDefData)serializer.Deserialize(fileStream);
                        }
                        catch (Exception ex)
                        {
                            log.OutWithTag(this, 10, "Failed to deserialize. " + ex.ToString());
                            isSucceded = false;
                        }

                        if (isSucceded && data != null)
                        {
                            data = readData;
                        }
                    }
                }
                catch
                {
                    // Only open-time failures arrive here. Parse errors are caught and logged by
                    // the inner handler.
                    log.OutWithTag(this, 10, "Failed. Could not open file.");
                    isSucceded = false;
                }

            }
            else
            {
                log.OutWithTag(this, 10, "Failed. Could not find file.");
            }

            return (isSucceded);
        }
    }
}
