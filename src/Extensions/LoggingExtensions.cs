/*
 * Wraps DebugDuration so a request method logs a start message immediately and a complete message
 * when the returned timer is disposed.
 */
using Umbraco.Cms.Core.Logging;

using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Extensions
{
    internal static class LoggingExtensions
    {
        public static DisposableTimer LogRequestMethod(this IProfilingLogger logger, string method, SyncPackRequest request)
        {
            // Doubled braces leave literal {name}, {id}, {folder} and {page} template
            // placeholders, filled in order from the argument arrays.
            return logger.DebugDuration<SyncPackService>($"[{{name}}] Starting ({{id}} {{folder}}/{{page}})", $"[{{name}}] Complete ({{id}} {{folder}}/{{page}})",
                    startMessageArgs: new object[] { method, request.RequestId, request.HandlerFolder, request.PageNumber },
                    endMessageArgs: new object[] { method, request.RequestId, request.HandlerFolder, request.PageNumber });
        }
    }
}
