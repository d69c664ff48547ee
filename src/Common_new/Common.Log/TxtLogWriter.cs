/*
 * Appends each message as one UTF-8 line under LogRootPath/Log/year/month/yyyyMMdd, inside a
 * subfolder named after the message's PathEnum unless it is Unknown. WriteLogInfo builds the file
 * prefix into the mLogFile field and AppendLine reads it, so the two must run in that order
 * without another call in between.
 */
using System;
using System.IO;
using System.Text;
namespace Common.Log
{
    public class TxtLogWriter : ILogWriter
    {
        private string mLogFile; //日志文件夹和前缀
        public TxtLogWriter()
        {
        }
        /// <summary>
        /// Append mode creates the file when it is absent, and FileShare.ReadWrite lets other
        /// handles keep it open; the name is the prefix plus "_" plus the level plus ".log".
        /// </summary>
        private void AppendLine(string text, ErrLevel err)
        {
            using (FileStream fstream = new FileStream(mLogFile +"_"+err.ToString()+".log" , FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
            {
                using (StreamWriter streamWriter = new StreamWriter(fstream, Encoding.UTF8))
                {
                    streamWriter.Write(text + " " + DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss.fff] ") + "\r\n");
                    streamWriter.Close();
                }
                fstream.Close();
            }
        }
        public void WriteLogInfo(MsgInfo model)
        {
            // The month folder has no leading zero, so March gives "3", not "03".
            string path = Path.Combine(LogHelper.LogRootPath, "Log", System.DateTime.Now.Year.ToString(), System.DateTime.Now.Month.ToString(), System.DateTime.Now.ToString("yyyyMMdd"));
            // For example, an Error message with HotTemp goes to the day folder's
            // HotTemp/_Error.log, while one with Unknown goes to the day folder's Error_Error.log.
            if(model.FileNamePath != PathEnum.Unknown)
            {
                path +=  (Path.DirectorySeparatorChar + model.FileNamePath.ToString());
                mLogFile = "";
            }
            else
                mLogFile = model.ErrLevel.ToString();
            // CreateDirectory builds every missing level, including year and month, in one call.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            mLogFile = path + (Path.DirectorySeparatorChar + mLogFile); 
            // Each level gets its own tag, and the line reads "[TAG] AddTime => Caption Content"
            // followed by the write time in brackets.
            switch (model.ErrLevel)
            {
                case ErrLevel.Info:
                    AppendLine("[INFO] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel);
                    break;
                case ErrLevel.Debug:
                    AppendLine("[DEBUG] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel);
                    break;
                case ErrLevel.Warn:
                    AppendLine("[WARN] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel);
                    break;
                case ErrLevel.Error:
                    AppendLine("[ERROR] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel);
                    break;
                case ErrLevel.Status:
                    AppendLine("[STATUS] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel);
                    break;
                case ErrLevel.Test:
                    AppendLine("[Test] " + model.AddTime + " => " + model.Caption + " " + model.Content, model.ErrLevel);
                    break;
                default:
                    // Reached only for an ErrLevel value outside the declared names; the drain
                    // loop's catch discards it.
                    throw new ArgumentOutOfRangeException();
            }
            // Cleared after use; the next call recomputes the prefix from scratch.
            mLogFile = "";
        }
    }
}
