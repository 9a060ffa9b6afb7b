/*
 * Gives each subclass instance its own SeqLogger, configured but not enabled.
 */
namespace Dalrotix.Common.Logging
{
    public abstract class LoggerBase
    {
        public ILogger Logger { get; set; }

        public LoggerBase()
        {
            Logger = new SeqLogger();
            Logger.Configure();
        }
    }
}
