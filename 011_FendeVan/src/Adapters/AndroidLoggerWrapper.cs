/*
 * Connects Microsoft.Extensions.Logging to the Android log in a minimal way: only Error entries
 * produce output, always the same fixed text with an empty tag, and the message, state and
 * exception are not written.
 */
using Android.Util;
using Microsoft.Extensions.Logging;
using System;

namespace FendeVan.Adapters
{
    public class AndroidLoggerWrapper<T> : ILogger<T>
    {
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if(logLevel== Microsoft.Extensions.Logging.LogLevel.Error)
            {
                Android.Util.Log.Error("", "Got Here");
            }
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }
    }
}
