// Stand-in for the maker's static logger: messages and their templates go to Microsoft.Extensions.Logging.
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging;

public static class Logger
{
    private static ILogger logger = NullLogger.Instance;

    /// <summary>
    /// Points the logger at a logging factory, such as the host's.
    /// </summary>
    public static void Use(ILoggerFactory factory) => logger = factory.CreateLogger("PATrafficServiceAdapter");

    public static void Debug(string message, params object[] args) => logger.LogDebug(message, args);

    public static void Info(string message, params object[] args) => logger.LogInformation(message, args);

    public static void Warn(string message, params object[] args) => logger.LogWarning(message, args);

    public static void Error(string message, params object[] args) => logger.LogError(message, args);

    public static void Error(Exception exception, string message, params object[] args) => logger.LogError(exception, message, args);
}
