// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Scoping.IScope (Infrastructure is not served on NuGet):
// a core scope that also carries the database work done in it.
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Infrastructure.Persistence;

namespace Umbraco.Cms.Infrastructure.Scoping;

public interface IScope : ICoreScope
{
    /// <summary>The root scope's database, in its transaction (begun at first use).</summary>
    IUmbracoDatabase Database { get; }

    ISqlContext SqlContext { get; }
}
