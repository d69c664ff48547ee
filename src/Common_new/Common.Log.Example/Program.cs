/*
 * Builds one log message from four command-line arguments, hands it to LogHelper, then sleeps so
 * the background write can finish before the process exits.
 */
using System;
using System.Threading;
namespace Common.Log.Example
{
    /// <summary>
    /// 示例：Common.Log.Example &lt;ErrLevel&gt; &lt;PathEnum&gt; &lt;caption&gt; &lt;content&gt;
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Needs at least four arguments, or indexing throws before anything is logged. The
            // first two are parsed as enum names ignoring case, so "warn" gives ErrLevel.Warn; an
            // unknown name throws ArgumentException.
            LogHelper.WriteLog(new MsgInfo()
            {
                ErrLevel = (ErrLevel)Enum.Parse(typeof(ErrLevel), args[0], true),
                FileNamePath = (PathEnum)Enum.Parse(typeof(PathEnum), args[1], true),
                Caption = args[2],
                Content = args[3]
            });
            //日志由线程池线程写入，进程结束前等待写入完成
            Thread.Sleep(1000);
        }
    }
}
