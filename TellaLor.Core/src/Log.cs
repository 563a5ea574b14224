using System;
using System.Threading;
using System.Threading.Tasks;
using global::Akavache;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using System.Reactive.Linq;
using Splat;

namespace TellaLor.Core
{
    /// <summary>
    /// Central logging class
    /// </summary>
    public class Log : ILogger
    {
        /// <summary>
        /// Gets or sets the level.
        /// </summary>
        /// <value>The level.</value>
        public LogLevel Level
        {
            // Messages below this level skip reporting but are still appended to the local verbose
            // log.
            get
            {
                return level;
            }
            set
            {
                if (value != level)
                {
                    level = value;
                }
            }
        }

        LogLevel level = LogLevel.Warn;

        /// <summary>
        /// Initializes a new instance of the <see cref="TellaLor.Core.Log"/> class.
        /// </summary>
        /// <param name="logger">Logger manager that reports log information</param>
        public Log(ILoggerManager logger)
        {
            LoggerManager = logger;
            // Clears the cached verbose log when each logger is created, so the log only covers
            // the current instance.
            BlobCache.LocalMachine.Invalidate(VerboseCrashLogCacheKey);
        }

        public void Write(string message, LogLevel logLevel)
        {
			if (logLevel >= Level)
			{
				// Anything below Error is reported as Warning.
				Landedor.ApiClient.Analytics.LogEnums.Severity loggingSeverity = Landedor.ApiClient.Analytics.LogEnums.Severity.Warning;

				switch (logLevel)
				{
					case LogLevel.Error:
						loggingSeverity = LogEnums.Severity.Error;
						break;
					case LogLevel.Fatal:
						loggingSeverity = LogEnums.Severity.Critical;
						break;
				}

				//Track the error message
				LoggerManager.Report(new Exception(TruncateToAllowedPayloadSize(message)), null, loggingSeverity);
			}

			// Fire-and-forget; concurrent writes take turns on the read and insert, so no appended
			// entry is lost.
			Task.Run(async () =>
			{
				await VerboseLogLock.WaitAsync();
				try
				{
					// append log message to rolling verbose log
					var cachedLog = await BlobCache.LocalMachine.GetOrCreateObject(VerboseCrashLogCacheKey, () => string.Empty);
					cachedLog += $"{logLevel} {message}\n";

					// Keeps the last 1024 characters, so the oldest entries make room for new ones.
					if (cachedLog.Length > MaxInsightsPayloadLength)
					{
						cachedLog = cachedLog.Substring(cachedLog.Length - MaxInsightsPayloadLength);
					}
					await BlobCache.LocalMachine.InsertObject(VerboseCrashLogCacheKey, cachedLog);
				}
				finally
				{
					VerboseLogLock.Release();
				}
			});
            
        }

		public void Write(Exception exception, string message, LogLevel logLevel)
		{
			Write($"{message} {exception}", logLevel);
		}

		public void Write(string message, Type type, LogLevel logLevel)
		{
			Write($"{type?.Name}: {message}", logLevel);
		}

		public void Write(Exception exception, string message, Type type, LogLevel logLevel)
		{
			Write(exception, $"{type?.Name}: {message}", logLevel);
		}

		// Truncate AppCenter insights payload to 1024 chars
	    private string TruncateToAllowedPayloadSize(string data)
	    {
		    if (string.IsNullOrWhiteSpace(data) || data.Length <= MaxInsightsPayloadLength)
		    {
				return data;
		    }

		    return data.Substring(0, MaxInsightsPayloadLength);
	    }

		private ILoggerManager LoggerManager;
		private static readonly SemaphoreSlim VerboseLogLock = new SemaphoreSlim(1, 1);
		private const string LoggingKey = "Log";
        private const string VerboseCrashLogCacheKey = "VerboseCrashLogCacheKey";
	    private const int MaxInsightsPayloadLength = 1024;
	}
}
