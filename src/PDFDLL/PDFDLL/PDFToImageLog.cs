using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace PDFtoImage
{
    /// <summary>
    /// Appends timestamped messages to one text file per day under a "Log(s)" folder beside the
    /// assembly. Every failure is swallowed, so logging never throws to the caller.
    /// </summary>
    public class Log
    {
        private static string LOGPATH = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Log(s)\\";
        [ThreadStatic]
        private static bool bIsLoggingError; //set while an error of the log itself is logged, so that it is not logged again

        /// <summary> 
        /// Write the log into text file 
        /// </summary> 
        /// <param name="strMessage">Message to be entered</param> 
        public static void WriteLog(string strMessage, string strLogFor)
        {
            //create log file for each month
            try
            {
                DateTime dt = DateTime.Now;
                string strLogFilePath = LOGPATH + string.Format("{0:MMM-yyyy}", dt) + "\\";
                CreateDirectory(strLogFilePath, strLogFor); //Create the directory to load
                // A null strLogFor throws here and the outer catch silently drops the message.
                // Callers pass string.Empty to get the default file.
                switch (strLogFor.ToUpper())
                {
                    case "HTMLTOPDF":
                        strLogFilePath = strLogFilePath + "HTMLTOPDF_" + string.Format("{0:MM-dd-yyyy}", dt) + ".txt";
                        break;
                    default:
                        strLogFilePath = strLogFilePath + string.Format("{0:MM-dd-yyyy}", dt) + ".txt";
                        break;
                }
                // Empty content still writes the leading line break, which leaves a blank line
                // before each entry.
                WriteFile(strLogFilePath, string.Empty, true, true, strLogFor);
                WriteFile(strLogFilePath, Convert.ToString(dt) + " -- " + strMessage, true, true, strLogFor);
            }
            catch { }
        }

        public static void CreateDirectory(string strDirectoryPath, string strLogFor)
        {
            try
            {
                if (!Directory.Exists(strDirectoryPath))
                {
                    Directory.CreateDirectory(strDirectoryPath);
                }
            }
            catch (Exception e)
            {
                // One nested attempt is allowed. Without the flag, a persistent failure would loop
                // WriteLog → CreateDirectory → WriteLog forever.
                if (!bIsLoggingError)
                {
                    bIsLoggingError = true;
                    WriteLog("Error from Create Directory:" + e.Message, strLogFor);
                    bIsLoggingError = false;
                }
            }
        }

        /// <summary>
        /// To append the message in log text file 
        /// </summary>
        /// <param name="strFilePath">Path of the log file which we need to create</param>
        /// <param name="strContent">Content which need to write in the log file</param>
        public static void WriteFile(string strFilePath, string strContent, bool bIsSingleLine, bool bIsAppend, string strLogFor)
        {
            try
            {
                // Append creates the file when it is missing. ReadWrite sharing lets other handles
                // keep the file open while this one writes.
                using (FileStream fileStream = new FileStream(strFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {

                    // GetBytes never emits the byte-order mark.
                    byte[] bytes = new UTF8Encoding(true).GetBytes("\r\n" + strContent);
                    fileStream.Write(bytes, 0, bytes.Length);
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
            catch (Exception e)
            {
                // The same guard as in CreateDirectory stops WriteLog → WriteFile → WriteLog
                // recursing when the disk keeps failing.
                if (!bIsLoggingError)
                {
                    bIsLoggingError = true;
                    WriteLog("Error from Write File:" + e.Message, strLogFor);
                    bIsLoggingError = false;
                }
            }

        }
    }
}
