using System;
using System.IO;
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
