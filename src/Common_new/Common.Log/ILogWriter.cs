/*
 * Defines the contract each log destination implements to receive queued messages.
 */
namespace Common.Log
{
    public interface ILogWriter
    {
        void WriteLogInfo(MsgInfo msg);
    }
}
