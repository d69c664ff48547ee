using System;
namespace Common.Log
{

    /// <summary>
    /// 日志记录类型
    /// </summary>
    public enum ErrLevel
    {
        /// <summary>
        /// Names become log file suffixes and are matched against LogAllowLevel, so renaming a
        /// member changes both.
        /// </summary>
        Error,
        Warn,
        Debug,
        Info,
        Status,
        Test//中间状态输出，大视屏存日志，需要时可打印中间状态。
    }

    /// <summary>
    /// 日志生成类别
    /// </summary>
    public enum PathEnum
    {
        /// <summary>
        /// Unknown writes into the day folder itself. Every other value gets a subfolder with its
        /// own name.
        /// </summary>
        Unknown,
        ImageQuality,//画质调节
        GammaCalibration,
        HotTemp //工序流程日志
    }

    /// <summary>
    /// 日志记录信息
    /// </summary>
    public class MsgInfo
    {
        /// <summary>
        /// 日志前缀简要信息
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// 日志记录内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 日志记录级别
        /// </summary>
        public ErrLevel ErrLevel { get; set; }

        /// <summary>
        /// 添加日志时间（自动添加）
        /// </summary>
        public string AddTime { get; set; }

        /// <summary>
        /// 日志文件名
        /// </summary>
        public PathEnum FileNamePath { get; set; }

        public MsgInfo()
        {
            ErrLevel = ErrLevel.Error;
            // The time is taken when the message is created, not when it is written.
            AddTime = "  ->  AddTime : " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            FileNamePath = PathEnum.HotTemp;
        }
    }
}
