using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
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
            string folder = Path.Combine(AppContext.BaseDirectory, "temp", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// 今天的日志文件夹：&lt;root&gt;/Log/&lt;yyyy&gt;/&lt;M&gt;/&lt;yyyyMMdd&gt;
        /// </summary>
        private static string DayFolder(string root, DateTime day)
        {
            return Path.Combine(root, "Log", day.Year.ToString(), day.Month.ToString(), day.ToString("yyyyMMdd"));
        }

        private static string[] ReadLines(string file)
        {
            return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
        }

        /// <summary>
        /// 等待后台线程写入，最多 10 秒
        /// </summary>
        private static bool WaitFor(Func<bool> written)
        {
            for (int i = 0; i < 500; i++)
            {
                if (written()) return true;
                Thread.Sleep(20);
            }
            return false;
        }

        [Fact]
        public void WriteLogAppendsOneLineToTheFileOfItsLevelAndCategory()
        {
            LogHelper.LogRootPath = NewFolder();
            LogHelper.AllowLog = "all";
            MsgInfo info = new MsgInfo() { ErrLevel = ErrLevel.Info, FileNamePath = PathEnum.Unknown, Caption = "Gamma", Content = "step 1 done" };
            MsgInfo warn = new MsgInfo() { ErrLevel = ErrLevel.Warn, FileNamePath = PathEnum.GammaCalibration, Caption = "Gamma", Content = "step 2 late" };
            LogHelper.WriteLog(info);
            LogHelper.WriteLog(warn);

            string day = DayFolder(LogHelper.LogRootPath, DateTime.Now);
            string warnFile = Path.Combine(day, "GammaCalibration", "_Warn.log");
            Assert.True(WaitFor(() => ReadLines(warnFile).Length > 0));
            Assert.StartsWith("[WARN] " + warn.AddTime + " => Gamma step 2 late [", Assert.Single(ReadLines(warnFile)));
            Assert.StartsWith("[INFO] " + info.AddTime + " => Gamma step 1 done [", Assert.Single(ReadLines(Path.Combine(day, "Info_Info.log"))));
        }

        [Fact]
        public void AllowLogWritesOnlyTheAllowedLevel()
        {
            LogHelper.LogRootPath = NewFolder();
            LogHelper.AllowLog = "warn";
            LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Error, FileNamePath = PathEnum.Unknown, Caption = "error" });
            LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Warn, FileNamePath = PathEnum.Unknown, Caption = "warn" });
            LogHelper.AllowLog = "no";
            LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Warn, FileNamePath = PathEnum.Unknown, Caption = "no" });
            LogHelper.AllowLog = "all";
            LogHelper.WriteLog(new MsgInfo() { ErrLevel = ErrLevel.Warn, FileNamePath = PathEnum.Unknown, Caption = "last" });

            string day = DayFolder(LogHelper.LogRootPath, DateTime.Now);
            string warnFile = Path.Combine(day, "Warn_Warn.log");
            Assert.True(WaitFor(() => ReadLines(warnFile).Any(line => line.Contains("=> last"))));
            string[] lines = ReadLines(warnFile);
            Assert.Equal(2, lines.Length);
            Assert.Contains("=> warn ", lines[0]);
            Assert.False(File.Exists(Path.Combine(day, "Error_Error.log")));
        }

        [Fact]
        public void StartDeletesDayFoldersOlderThanLogSaveTime()
        {
            string root = NewFolder();
            string today = DayFolder(root, DateTime.Now);
            string kept = DayFolder(root, DateTime.Now.AddDays(-7));
            string old = DayFolder(root, DateTime.Now.AddDays(-8));
            string notADay = Path.Combine(Path.GetDirectoryName(old), "notes");
            foreach (string folder in new[] { today, kept, old, notADay })
            {
                Directory.CreateDirectory(folder);
            }
            LogHelper.LogRootPath = root;
            LogHelper.LogSaveTime = 7;
            typeof(LogHelper).GetMethod("InitAppConfig", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            Assert.False(Directory.Exists(old));
            Assert.True(Directory.Exists(kept));
            Assert.True(Directory.Exists(today));
            Assert.True(Directory.Exists(notADay));
        }

        [Fact]
        public void DirectoryHelpersListSubfoldersAndFiles()
        {
            string folder = NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.log"), "");
            string missing = Path.Combine(folder, "missing");

            Assert.Equal(new[] { "sub" }, LogHelper.GetFilePath(folder));
            Assert.Null(LogHelper.GetFilePath(missing));
            Assert.Equal(new[] { Path.Combine(folder, "a.log") }, LogHelper.GetFileNames(folder));
            Assert.Throws<FileNotFoundException>(() => LogHelper.GetFileNames(missing));
            Assert.True(LogHelper.IsExistDirectory(folder));
            Assert.False(LogHelper.IsExistDirectory(missing));
        }
    }
}
