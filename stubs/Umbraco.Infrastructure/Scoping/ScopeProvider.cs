// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Scoping.ScopeProvider (Infrastructure is not served on NuGet):
// both the real ICoreScopeProvider and IScopeAccessor, so the scope a service opens is the ambient scope its
// repositories read. Scopes form a stack per async flow (AsyncLocal); nested scopes share the root's database
// and transaction.
using System.Data;
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Persistence.Querying;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Infrastructure.Persistence;

namespace Umbraco.Cms.Infrastructure.Scoping;

public class ScopeProvider : ICoreScopeProvider, IScopeAccessor
{
    private readonly AsyncLocal<Scope?> _ambientScope = new();

    public ScopeProvider(IUmbracoDatabaseFactory databaseFactory, ILogger<ScopeProvider> logger)
    {
        DatabaseFactory = databaseFactory;
        Logger = logger;
    }

    internal IUmbracoDatabaseFactory DatabaseFactory { get; }

    internal ILogger<ScopeProvider> Logger { get; }

    public IScope? AmbientScope => _ambientScope.Value;

    public IScopeContext? Context => throw new NotSupportedException("Scope contexts are not part of the stand-in.");

    /// <summary>
    /// Opens a scope inside the ambient one (or a new root). The root commits on dispose only when it and
    /// every nested scope completed; autoComplete completes a scope when it is disposed.
    /// </summary>
    public ICoreScope CreateCoreScope(
        IsolationLevel isolationLevel = IsolationLevel.Unspecified,
        RepositoryCacheMode repositoryCacheMode = RepositoryCacheMode.Unspecified,
        IEventDispatcher? eventDispatcher = null,
        IScopedNotificationPublisher? scopedNotificationPublisher = null,
        bool? scopeFileSystems = null,
        bool callContext = false,
        bool autoComplete = false)
    {
        if (eventDispatcher != null || scopedNotificationPublisher != null || scopeFileSystems == true)
        {
            throw new NotSupportedException("Event dispatchers, scoped notification publishers and scoped file systems are not part of the stand-in.");
        }

        // callContext only matters to Umbraco's HTTP-context scopes; here every scope follows the async flow.
        var scope = new Scope(this, _ambientScope.Value, isolationLevel, repositoryCacheMode, autoComplete);
        _ambientScope.Value = scope;
        return scope;
    }

    public IQuery<T> CreateQuery<T>() => throw new NotSupportedException("Umbraco queries are not part of the stand-in.");

    internal void PopAmbientScope(Scope scope)
    {
        if (_ambientScope.Value != scope)
        {
            throw new InvalidOperationException("The scope being disposed is not the ambient scope: dispose nested scopes first.");
        }

        _ambientScope.Value = scope.Parent;
    }
}
