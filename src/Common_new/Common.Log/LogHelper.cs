/*
 * Buffers log messages in a static queue and drains them on one background loop into each
 * registered writer. The static constructor sets defaults, adds the text writer, reads app
 * settings and prunes old day folders through InitAppConfig, adds the SQLite writer only when a
 * connection string was configured, and then starts the drain loop on the thread pool. WriteLog is
 * the producer side: it filters by AllowLog and enqueues under a lock on the queue. The loop
 * dequeues under the same lock and passes each message to the writers in list order, swallowing
 * writer exceptions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Configuration;
using System.Threading;
namespace Common.Log
{

    public class LogHelper
    {
        /// <summary>
        /// 日志队列
        /// </summary>
        private static readonly Queue<MsgInfo> srMsgInfoQueue;
        /// <summary>
        /// 日志写入器
        /// </summary>
        private static readonly List<ILogWriter> srLogWriters;

        /// <summary>
        /// 日志文件夹
        /// </summary>
        public static string LogRootPath;

        /// <summary>
        /// 记录日志的级别，默认全部记录
        /// </summary>
        public static string AllowLog;
        /// <summary>
        /// 日志保存时间，单位天
        /// </summary>
        public static int LogSaveTime;
        /// <summary>
        /// 数据库日志连接字符串，为空时不写数据库
        /// </summary>
        public static string LogSqlConnection;
        /// <summary>
        /// Runs once before LogHelper is first used, so the queue, writer list and defaults
        /// (current directory, "all", 7 days) exist before any WriteLog call; InitAppConfig may
        /// then override them.
        /// </summary>
        static LogHelper()
        {
            // The queue is created before the try, so the error-path WriteLog calls below always
            // have a queue to enqueue into.
            srMsgInfoQueue = new Queue<MsgInfo>();
            srLogWriters = new List<ILogWriter>();
            LogRootPath = System.IO.Directory.GetCurrentDirectory();
            AllowLog = "all";
            LogSaveTime = 7;
            try
            {
                // The text writer is added before InitAppConfig runs, so file logging stays
                // registered even if reading settings or pruning old folders throws.
                srLogWriters.Add(new TxtLogWriter());
                //InitAppConfig-从配置文件读取 日志记录发布环境地址
                try
                {
                    // This can throw from settings access or from Directory.Delete during pruning;
                    // the catch enqueues an error message and setup carries on.
                    InitAppConfig();
                }
                catch (Exception)
                {
                    //配置读取或旧日志删除出错时仍启动后台写入线程
                    WriteLog(new MsgInfo() { Content = "日志初始化错误。" });
                }
                // This check must follow InitAppConfig because that is the only place
                // LogSqlConnection is set; if config failed first, it stays null and only the text
                // writer is used.
                if (!string.IsNullOrEmpty(LogSqlConnection)) srLogWriters.Add(new SqlLogWriter());
                // The loop has no exit, so it holds one thread-pool thread for the life of the
                // process.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    MsgInfo msg = null;
                    while (true)
                    {
                        // When the queue is empty the loop sleeps 30 ms before checking again, so
                        // an idle logger picks up a new message after a delay of up to roughly
                        // that long.
                        if (srMsgInfoQueue.Count > 0)
                        {
                            lock (srMsgInfoQueue)
                            {
                                msg = srMsgInfoQueue.Dequeue();
                            }
                            if (msg == null) continue;
                            // The list is filled only in this constructor, before the loop is
                            // queued, so the foreach sees a fixed set: text writer first, then
                            // SQLite if configured, both given the same MsgInfo.
                            foreach (var item in srLogWriters)
                            {
                                //一个写入器出错（如文件被占用）只丢这一条，不影响其他写入器和后续日志
                                try
                                {
                                    item.WriteLogInfo(msg);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            msg = null;
                        }
                        else Thread.Sleep(30);
                    }
                });
            }
            catch (Exception)
            {
                WriteLog(new MsgInfo() { Content = "日志初始化错误。" });
            }
        }

        /// <summary>
        /// AllowLog 允许日志记录or不允许日志记录
        /// LogRootPath 日志地址日志
        /// LogSaveTime 日志保存时间
        /// LogSqlConnection 数据库日志连接字符串
        /// </summary>
        static void InitAppConfig()
        {
            // A missing or empty LogAllowLevel keeps "all"; any other value is later compared
            // case-insensitively in WriteLog.
            string allowLog = ConfigurationManager.AppSettings["LogAllowLevel"];
            if (!string.IsNullOrEmpty(allowLog)) AllowLog = allowLog;
            string logRootPath = ConfigurationManager.AppSettings["LogRootPath"];

            if (!string.IsNullOrEmpty(logRootPath))
            {
                int i;
                // Only the value 1 moves logs to a fixed subfolder under the user's
                // ApplicationData folder; other numbers and non-numeric text leave LogRootPath
                // unchanged.
                if (int.TryParse(logRootPath, out i))
                {
                    if (i == 1)
                    {
                        //把日志记录在发布环境地址
                        LogRootPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "NovaStar", "CabinetTool");
                    }
                }
            }

            string logSaveTime = ConfigurationManager.AppSettings["LogSaveTime"];
            if (!string.IsNullOrEmpty(logSaveTime))
            {
                int i;
                // Non-numeric text keeps the 7-day default, while zero or negative numbers are
                // accepted; with 0, every dated folder before today is deleted, and with -1,
                // today's folder too.
                if (int.TryParse(logSaveTime, out i))
                {
                    LogSaveTime = i;
                }
            }

            string logSqlConnection = ConfigurationManager.AppSettings["LogSqlConnection"];
            if (!string.IsNullOrEmpty(logSqlConnection)) LogSqlConnection = logSqlConnection;

            // Pruning walks the Log/year/month/day layout that TxtLogWriter creates. GetFilePath
            // returns null for a missing folder, so on a first run with no Log folder nothing is
            // visited.
            string[] yearNames = GetFilePath(Path.Combine(LogRootPath, "Log"));
            DateTime nowDay = System.DateTime.Now.Date;
            if (yearNames != null)
            {
                for (var i = 0; i < yearNames.Length; i++)
                {
                    string[] monthNames = GetFilePath(Path.Combine(LogRootPath, "Log", yearNames[i]));
                    if (monthNames != null)
                    {
                        for (var j = 0; j < monthNames.Length; j++)
                        {
                            string[] dayNames = GetFilePath(Path.Combine(LogRootPath, "Log", yearNames[i], monthNames[j]));
                            if (dayNames != null)
                            {
                                for (var t = 0; t < dayNames.Length; t++)
                                {
                                    DateTime day;
                                    // Only day folders whose names parse as yyyyMMdd count. With
                                    // LogSaveTime 7, a folder from 8 days ago gives 8 > 7 and is
                                    // deleted, while one from 7 days ago is kept. Emptied year and
                                    // month folders remain.
                                    if (DateTime.TryParseExact(dayNames[t], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out day)
                                        && (nowDay - day).TotalDays > LogSaveTime)
                                    {
                                        // The recursive delete also removes the category
                                        // subfolders and log files inside. An exception here
                                        // leaves InitAppConfig and skips the remaining folders.
                                        Directory.Delete(Path.Combine(LogRootPath, "Log", yearNames[i], monthNames[j], dayNames[t]), true);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="exceptionTxt">记录的异常信息</param>
        public static void WriteLog(MsgInfo exceptionTxt)
        {
            // May be called from any thread. "no" turns logging off entirely; otherwise a message
            // passes when AllowLog is "all" or equals its ErrLevel name, ignoring case. For
            // example, "Warn" keeps Warn messages and drops Error ones.
            if (AllowLog.ToLower() == "no") return;
            if (exceptionTxt != null && (AllowLog.ToLower() == "all" || AllowLog.ToLower() == exceptionTxt.ErrLevel.ToString().ToLower()))
            {
                // Uses the same lock object as the dequeue in the drain loop.
                lock (srMsgInfoQueue)
                {
                    srMsgInfoQueue.Enqueue(exceptionTxt);
                }
            }
        }

        /// <summary>
        /// 获取某目录下的所有文件
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public static string[] GetFileNames(string directoryPath)
        {
            // A missing directory raises FileNotFoundException instead of returning an empty
            // array.
            if (!IsExistDirectory(directoryPath))
            {
                throw new FileNotFoundException();
            }
            return Directory.GetFiles(directoryPath);
        }

        /// <summary>
        /// 是否存在指定目录
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        public static bool IsExistDirectory(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        /// <summary>
        /// 返回文件夹下所有子文件夹名称
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string[] GetFilePath(string path)
        {
            // Returns bare subfolder names rather than full paths, so callers rebuild paths with
            // Path.Combine. A missing folder yields null, not an empty array.
            if (Directory.Exists(path))
            {
                string[] strDir = Directory.GetDirectories(path);
                string[] name = new string[strDir.Length];
                for(int i=0; i< strDir.Length;i++)
                {
                    name[i] = System.IO.Path.GetFileName(strDir[i]);
                }
                return name;
            }
            return null;
        }
    }
}
