/*
 * Looks up uSync handlers for a handler set by Udi, entity type or default folder, on top of the
 * handler factory. The Udi and item overloads reduce their input to a base entity type. They then
 * funnel into one config-pair lookup that excludes disabled handlers and logs which handler was
 * chosen. The single-handler lookups return null when nothing matches.
 */
using Microsoft.Extensions.Logging;

using Umbraco.Extensions;

using uSync.BackOffice.SyncHandlers;
using uSync.Core.Sync;
using uSync.Expansions.Core.Extensions;

namespace uSync.Expansions.Core.Services;

public sealed class SyncHandlerService
{
    private readonly SyncHandlerFactory _handlerFactory;
    private readonly ILogger<SyncHandlerService> _logger;

    public SyncHandlerService(
        ILogger<SyncHandlerService> logger,
        SyncHandlerFactory handlerFactory)
    {
        _handlerFactory = handlerFactory;   
        _logger = logger;
    }

    public string DefaultSet() => _handlerFactory.DefaultSet;

    /// <summary>
    /// Forwards with handler group "all".
    /// </summary>
    [Obsolete("Pass in handler group for more control")]
    public IEnumerable<HandlerConfigPair> GetHandlers(string handlerSet, HandlerActions actions)
        => GetHandlers(handlerSet, "all", actions);

    public IEnumerable<HandlerConfigPair> GetHandlers(string handlerSet, string handlerGroup, HandlerActions actions)
        => _handlerFactory.GetValidHandlers(new SyncHandlerOptions(handlerSet, actions) { Group = handlerGroup, IncludeDisabled = false });

    public ISyncHandler GetHandler(SyncItem? item, string handlerSet, HandlerActions actions)
        => GetHandler(item?.Udi, handlerSet, actions);


    public ISyncHandler GetHandler(Umbraco.Cms.Core.Udi udi, string handlerSet, HandlerActions actions)
    {
        // A null Udi, including one from a null SyncItem, returns null instead of reaching the
        // entity type lookup.
        if (udi is null) return null;

        var entityType = udi.GetBaseEntityType();
        return GetHandler(entityType, handlerSet, actions);
    }

    public ISyncHandler GetHandler(string entityType, string handlerSet, HandlerActions actions)
    {
        // An entity type of "unknown" is never looked up and gives null.
        if (entityType != "unknown")
        {
            var pair = GetHandlerConfigPair(entityType, handlerSet, actions);
            if (pair is not null) return pair.Handler;
        }
        return null;
    }

    public ISyncHandler GetHandlerByFolder(string folder, string handlerSet, HandlerActions actions)
    {
        // These options set only the set and actions, leaving group and disabled handling at their
        // defaults.
        var handlers = _handlerFactory.GetValidHandlers(new SyncHandlerOptions(handlerSet, actions));
        // Returns the first valid handler whose default folder matches case-insensitively, or null
        // if none does.
        return handlers.FirstOrDefault(x => x.Handler.DefaultFolder.InvariantEquals(folder))?.Handler;
    }

    /// <summary>
    /// Static helper for callers that need set-only options with disabled handlers excluded.
    /// </summary>
    public static SyncHandlerOptions MakeHandlerOptions(string handlerSet)
        => new (handlerSet)
        {
            IncludeDisabled = false
        };

    public HandlerConfigPair GetHandlerConfigPair(Umbraco.Cms.Core.Udi udi, string handlerSet, HandlerActions action)
        => GetHandlerConfigPair(udi.GetBaseEntityType(), handlerSet, action);

    /// <summary>
    /// Shared by the public lookups; a null result from the factory is logged as No Handler and
    /// returned as is.
    /// </summary>
    private HandlerConfigPair GetHandlerConfigPair(string entityType, string handlerSet, HandlerActions action)
    {
        var options = new SyncHandlerOptions(handlerSet, action)
        {
            IncludeDisabled = false
        };

        var handler = _handlerFactory.GetValidHandlerByEntityType(entityType, options);

        _logger.LogDebug("{Handler} for {entityType} from {set}", handler?.Handler?.Alias ?? "No Handler", entityType, handlerSet);
        return handler;
    }
}
