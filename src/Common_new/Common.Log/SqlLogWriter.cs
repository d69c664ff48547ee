namespace Common.Log
{
    public class SqlLogWriter : ILogWriter
    {
        public void WriteLogInfo(MsgInfo msg)
        {
        }
    }
}
