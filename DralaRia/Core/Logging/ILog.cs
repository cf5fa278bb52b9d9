/*
 * Contract for writing a message at info, warning or error level.
 */
namespace DralaRia.Core.Logging
{
    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }
}
