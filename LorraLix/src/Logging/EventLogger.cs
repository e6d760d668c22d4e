using System;
using System.Threading.Tasks;
using NLog;

namespace LorraLix.Logging
{
    /// <summary>
    /// Logs at Info level through NLog and prefixes each message with the name, e.g. "LorraLix:
    /// started".
    /// </summary>
    public class EventLogger : ILogger
    {
        private readonly global::NLog.Logger _log;
        private readonly string _name;

        public EventLogger(string name)
        {
            _log = LogManager.GetCurrentClassLogger();
            _name = name;
        }

        public void Log(string message)
        {
            _log.Info(_name + ": " + message);
        }

        public async Task LogAsync(string message)
        {
            await Task.Run(() => { _log.Info(_name + ": " + message); return; });
        }
    }
}
