// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Scoping.Scope (Infrastructure is not served on NuGet):
// one level of the scope stack. The root opens a database and a transaction when the database is first used,
// and commits or rolls back when disposed.
using System.Data;
using Microsoft.Extensions.Logging;
using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Infrastructure.Persistence;

namespace Umbraco.Cms.Infrastructure.Scoping;

public class Scope : IScope
{
    private readonly ScopeProvider _provider;
    private readonly IsolationLevel _isolationLevel;
    private readonly bool _autoComplete;
    private IUmbracoDatabase? _database;
    private bool? _completed;
    private bool _disposed;

    internal Scope(ScopeProvider provider, Scope? parent, IsolationLevel isolationLevel, RepositoryCacheMode repositoryCacheMode, bool autoComplete)
    {
        _provider = provider;
        Parent = parent;
        _isolationLevel = isolationLevel;
        _autoComplete = autoComplete;
        RepositoryCacheMode = repositoryCacheMode == RepositoryCacheMode.Unspecified
            ? parent?.RepositoryCacheMode ?? RepositoryCacheMode.Default
            : repositoryCacheMode;
    }

    internal Scope? Parent { get; }

    public Guid InstanceId { get; } = Guid.NewGuid();

    public int CreatedThreadId { get; } = Environment.CurrentManagedThreadId;

    /// <summary>0 for a root scope, 1 for a scope inside it, and so on.</summary>
    public int Depth => Parent == null ? 0 : Parent.Depth + 1;

    public RepositoryCacheMode RepositoryCacheMode { get; }

    public IUmbracoDatabase Database
    {
        get
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (Parent != null)
            {
                return Parent.Database;
            }

            if (_database == null)
            {
                var database = _provider.DatabaseFactory.CreateDatabase();
                if (_isolationLevel == IsolationLevel.Unspecified)
                {
                    database.BeginTransaction();
                }
                else
                {
                    database.BeginTransaction(_isolationLevel);
                }

                _database = database;
            }

            return _database;
        }
    }

    public ISqlContext SqlContext => _provider.DatabaseFactory.SqlContext;

    public ILockingMechanism Locks => throw new NotSupportedException("Scope locks are not part of the stand-in.");

    public IScopedNotificationPublisher Notifications => throw new NotSupportedException("Scoped notifications are not part of the stand-in.");

    public IsolatedCaches IsolatedCaches => throw new NotSupportedException("Isolated caches are not part of the stand-in.");

    /// <summary>Marks the scope completed, unless a nested scope already failed; returns whether it is.</summary>
    public bool Complete()
    {
        _completed ??= true;
        return _completed.Value;
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _provider.PopAmbientScope(this);
        _disposed = true;

        if (_autoComplete)
        {
            _completed ??= true;
        }

        if (Parent != null)
        {
            if (_completed != true)
            {
                Parent.ChildNotCompleted();
            }

            return;
        }

        if (_database == null)
        {
            return;
        }

        try
        {
            if (_completed == true)
            {
                _database.CompleteTransaction();
            }
            else
            {
                _provider.Logger.LogDebug("Scope {InstanceId} was not completed: rolling back.", InstanceId);
                _database.AbortTransaction();
            }
        }
        finally
        {
            _database.Dispose();
            _database = null;
        }
    }

    private void ChildNotCompleted() => _completed = false;

    public void ReadLock(params int[] lockIds) => throw new NotSupportedException("Scope locks are not part of the stand-in.");

    public void WriteLock(params int[] lockIds) => throw new NotSupportedException("Scope locks are not part of the stand-in.");

    public void WriteLock(TimeSpan timeout, int lockId) => throw new NotSupportedException("Scope locks are not part of the stand-in.");

    public void ReadLock(TimeSpan timeout, int lockId) => throw new NotSupportedException("Scope locks are not part of the stand-in.");

    public void EagerWriteLock(params int[] lockIds) => throw new NotSupportedException("Scope locks are not part of the stand-in.");

    public void EagerWriteLock(TimeSpan timeout, int lockId) => throw new NotSupportedException("Scope locks are not part of the stand-in.");

    public void EagerReadLock(TimeSpan timeout, int lockId) => throw new NotSupportedException("Scope locks are not part of the stand-in.");

    public void EagerReadLock(params int[] lockIds) => throw new NotSupportedException("Scope locks are not part of the stand-in.");
}
