/*
 * Wraps a BepInEx ManualLogSource and adds LogInfoOnce, which writes a given text only the first
 * time it is seen. The other methods pass straight through to the source.
 */
using System.Collections.Generic;
using BepInEx.Logging;

namespace SolleVel.Utils;

internal class Logger
{
    private readonly ManualLogSource logger;
    /// <summary>
    /// Holds each distinct text logged through LogInfoOnce; it is never cleared.
    /// </summary>
    private readonly HashSet<string> loggedMessages = new();

    public Logger(ManualLogSource logger)
    {
        this.logger = logger;
    }

    public void LogInfoOnce(object data)
    {
        // The check uses ToString text, so two calls that render the same text count as one even
        // when they come from different callers.
        if (loggedMessages.Add(data.ToString()))
        {
            logger.LogInfo(data);
        }
    }
    
    public void LogInfo(object data) => logger.LogInfo(data);
    public void LogWarning(object data) => logger.LogWarning(data);
    public void LogError(object data) => logger.LogError(data);
    public void LogDebug(object data) => logger.LogDebug(data);
}
