/*
 * Exercises the static LogHelper, its SqlLogWriter and its directory helpers. Each test points the
 * shared root folder or database connection at a fresh temporary location, writes messages and
 * then polls the resulting files or rows with WaitFor, because writes finish on another thread.
 * Configuration tests first redirect the application data folder through XDG_CONFIG_HOME and then
 * rerun the private InitAppConfig by reflection. That makes LogRootPath, LogSaveTime and AllowLog
 * come from the config file again, and it runs the cleanup of old day folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;
namespace Common.Log.Tests
{
    /// <summary>
    /// LogHelper 的状态是静态的，写入在线程池线程中进行：所有测试放在一个类中，依次运行
    /// </summary>
    public class LogHelperTests
    {
        /// <summary>
        /// 每个测试自己的临时文件夹，在测试输出目录下
        /// </summary>
        private static string NewFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call yields a distinct
            // folder. CreateDirectory also creates the missing temp parent.
            string folder = Path.Combine(AppContext.BaseDirectory, "temp", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// day 那天的日志文件夹：&lt;root&gt;/Log/&lt;yyyy&gt;/&lt;M&gt;/&lt;yyyyMMdd&gt;
        /// </summary>
        private static string DayFolder(string root, DateTime day)
        {
            // Month is not zero-padded here, so March gives folder 3, while the last part is
            // padded by the yyyyMMdd format.
            return Path.Combine(root, "Log", day.Year.ToString(), day.Month.ToString(), day.ToString("yyyyMMdd"));
        }

        private static string[] ReadLines(string file)
        {
            // A missing file reads as no lines, so pollers can run before the logger has created
            // the file.
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        /// <summary>
        /// 等待后台线程写入，最多 10 秒（数据库表尚未建立时继续等待）
        /// </summary>
        private static bool WaitFor(Func<bool> written)
        {
            // The predicate is tried before each 20 ms sleep, so an immediate success returns
            // without waiting. After 500 failed tries it returns false, and the caller's
            // Assert.True fails.
            for (int i = 0; i < 500; i++)
            {
                try
                {
                    if (written()) return true;
                }
                catch (SqliteException)
                {
                }
                Thread.Sleep(20);
            }
            return false;
        }

        /// <summary>
        /// 再次运行 InitAppConfig，读取 testhost.dll.config（LogRootPath=1 时日志在应用数据文件夹下）
        /// </summary>
        private static void InitAppConfig()
        {
            // The target is a parameterless non-public static method, so both the instance and the
            // argument list are null. An exception thrown inside it arrives wrapped in
            // TargetInvocationException.
            typeof(LogHelper).GetMethod("InitAppConfig", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>
        /// 应用数据文件夹指向新的临时文件夹（Linux 上由 XDG_CONFIG_HOME 决定）
        /// </summary>
        private static void UseNewAppDataFolder()
        {
            // The variable is set for the whole test process, so every later lookup of the
            // application data folder sees the new folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
        }

        /// <summary>
        /// 读取 LogHelper.LogSqlConnection 数据库中内容为 content 的行，字段以 | 分隔
        /// </summary>
        private static List<string> ReadRows(string content)
        {
            using (SqliteConnection connection = new SqliteConnection(LogHelper.LogSqlConnection))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                // ifnull stops a null Caption from turning the whole concatenation into NULL.
                // Content is matched through a parameter.
                command.CommandText = "SELECT ifnull(Caption, '') || '|' || Content || '|' || ErrLevel || '|' || AddTime || '|' || FileNamePath FROM Log WHERE Content = @Content";
                command.Parameters.AddWithValue("@Content", content);
                List<string> rows = new List<string>();
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) rows.Add(reader.GetString(0));
                }
                return rows;
            }
        }

        [Fact]
        public void WriteLogAppendsOneLineToTheFileOfItsLevelAndCategory()
        {
            // Every test sets its own root first, because LogRootPath is static and is shared with
            // the other tests.
            LogHelper.LogRootPath = NewFolder();
            LogHelper.AllowLog = "all";
            // The Unknown category is written straight into the day folder as Info_Info.log. A
            // named category gets its own subfolder holding _Warn.log, as the paths checked below
            // show.
            MsgInfo info = new MsgInfo() { ErrLevel = ErrLevel.Info, FileNamePath = PathEnum.Unknown, Caption = "Gamma", Content = "step 1 done" };
            MsgInfo warn = new MsgInfo() { ErrLevel = ErrLevel.Warn, FileNamePath = PathEnum.GammaCalibration, Caption = "Gamma", Content = "step 2 late" };
            LogHelper.WriteLog(info);
            LogHelper.WriteLog(warn);

            string day = DayFolder(LogHelper.LogRootPath, DateTime.Now);
            string warnFile = Path.Combine(day, "GammaCalibration", "_Warn.log");
            // Only the warn file is awaited. The info file is then read without waiting, because
            // it was queued before the warn message.
            Assert.True(WaitFor(() => ReadLines(warnFile).Length > 0));
            // Only the prefix is checked: level in brackets, AddTime, "=>", Caption, a space and
            // Content. Whatever follows the last "[" is not compared.
            Assert.StartsWith("[WARN] " + warn.AddTime + " => Gamma step 2 late [", Assert.Single(ReadLines(warnFile)));
            Assert.StartsWith("[INFO] " + info.AddTime + " => Gamma step 1 done [", Assert.Single(ReadLines(Path.Combine(day, "Info_Info.log"))));

            //文件被占用时这条日志写不进去，后台线程继续写后面的日志
            string hotFile = Path.Combine(day, "HotTemp", "_Warn.log");
            // FileShare.None keeps the logger from opening the file. The HotTemp file showing up
            // proves that the message queued after the blocked one was still processed.
            using (new FileStream(warnFile, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                LogHelper.WriteLog(warn);
                LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Warn, FileNamePath = PathEnum.HotTemp, Caption = "Hot", Content = "after lock" });
                Assert.True(WaitFor(() => ReadLines(hotFile).Length > 0));
            }
            // The file is checked right after the lock is released. A single line means the write
            // tried during the lock was not added later.
            Assert.Single(ReadLines(warnFile));
        }

        [Fact]
        public void AllowLogWritesOnlyTheAllowedLevel()
        {
            LogHelper.LogRootPath = NewFolder();
            // A level name lets only that level through, so the Error message is dropped. "no"
            // then drops everything, and "all" lets the last message through, for two Warn lines
            // in total.
            LogHelper.AllowLog = "warn";
            LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Error, FileNamePath = PathEnum.Unknown, Caption = "error" });
            LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Warn, FileNamePath = PathEnum.Unknown, Caption = "warn" });
            LogHelper.AllowLog = "no";
            LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Warn, FileNamePath = PathEnum.Unknown, Caption = "no" });
            LogHelper.AllowLog = "all";
            LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Warn, FileNamePath = PathEnum.Unknown, Caption = "last" });

            string day = DayFolder(LogHelper.LogRootPath, DateTime.Now);
            string warnFile = Path.Combine(day, "Warn_Warn.log");
            // "last" was queued after all the others, so once it appears every earlier message has
            // been handled.
            Assert.True(WaitFor(() => ReadLines(warnFile).Any(line => line.Contains("=> last"))));
            string[] lines = ReadLines(warnFile);
            Assert.Equal(2, lines.Length);
            // Content is null here, so the line holds the caption followed only by a space.
            Assert.Contains("=> warn ", lines[0]);
            // A filtered level never creates its file.
            Assert.False(File.Exists(Path.Combine(day, "Error_Error.log")));
        }

        [Fact]
        public void StartDeletesDayFoldersOlderThanLogSaveTime()
        {
            UseNewAppDataFolder();
            // The first call loads LogRootPath and LogSaveTime for the new application data folder
            // so the paths below can be built.
            InitAppConfig();
            string today = DayFolder(LogHelper.LogRootPath, DateTime.Now);
            // The folder exactly LogSaveTime days back is on the boundary and must survive; the
            // one a day older must be deleted.
            string kept = DayFolder(LogHelper.LogRootPath, DateTime.Now.AddDays(-LogHelper.LogSaveTime));
            string old = DayFolder(LogHelper.LogRootPath, DateTime.Now.AddDays(-LogHelper.LogSaveTime - 1));
            // Placed beside the old day folder but not named as a date, so the cleanup has to skip
            // it.
            string notADay = Path.Combine(Path.GetDirectoryName(old), "notes");
            foreach (string folder in new[] { today, kept, old, notADay })
            {
                Directory.CreateDirectory(folder);
            }
            // The second call runs the cleanup against the folders just created.
            InitAppConfig();

            Assert.False(Directory.Exists(old));
            Assert.True(Directory.Exists(kept));
            Assert.True(Directory.Exists(today));
            Assert.True(Directory.Exists(notADay));
        }

        [Fact]
        public void InitAppConfigReadsTheAppSettings()
        {
            UseNewAppDataFolder();
            InitAppConfig();
            Assert.Equal("Warn", LogHelper.AllowLog);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NovaStar", "CabinetTool"), LogHelper.LogRootPath);
            Assert.Equal(30, LogHelper.LogSaveTime);

            string content = Guid.NewGuid().ToString();
            LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Warn, Caption = "config", Content = content });
            // With this configuration the message is found as a database row, and WaitFor absorbs
            // the errors raised while the Log table does not exist yet.
            Assert.True(WaitFor(() => ReadRows(content).Count == 1));
        }

        [Fact]
        public void SqlLogWriterAddsOneRowPerMessage()
        {
            // The database file is new for each run. SqlLogWriter writes synchronously, so the
            // asserts below do not wait.
            LogHelper.LogSqlConnection = "Data Source=" + Path.Combine(NewFolder(), "Log.db");
            string content = Guid.NewGuid().ToString();
            MsgInfo first = new MsgInfo() { ErrLevel = ErrLevel.Info, FileNamePath = PathEnum.ImageQuality, Caption = "first", Content = content };
            SqlLogWriter writer = new SqlLogWriter();
            writer.WriteLogInfo(first);
            // Fields come back as Caption, Content, level name, AddTime and category name, in the
            // order ReadRows concatenates them.
            Assert.Equal(new[] { "first|" + content + "|Info|" + first.AddTime + "|ImageQuality" }, ReadRows(content));

            // A second message with the same Content adds another row rather than replacing the
            // first.
            writer.WriteLogInfo(new MsgInfo() { Content = content });
            Assert.Equal(2, ReadRows(content).Count);
        }

        [Fact]
        public void DirectoryHelpersListSubfoldersAndFiles()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.log"), "");
            string missing = Path.Combine(folder, "missing");

            // GetFilePath returns bare subfolder names and null for a missing folder. GetFileNames
            // returns full file paths and throws FileNotFoundException for a missing folder.
            Assert.Equal(new[] { "sub" }, LogHelper.GetFilePath(folder));
            Assert.Null(LogHelper.GetFilePath(missing));
            Assert.Equal(new[] { Path.Combine(folder, "a.log") }, LogHelper.GetFileNames(folder));
            Assert.Throws<FileNotFoundException>(() => LogHelper.GetFileNames(missing));
            Assert.True(LogHelper.IsExistDirectory(folder));
            Assert.False(LogHelper.IsExistDirectory(missing));
        }
    }
}
