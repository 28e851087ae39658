// Stand-in for Umbraco 13's Umbraco.Cms.Infrastructure.Scoping.IScopeAccessor (Infrastructure is not served on NuGet):
// the innermost scope open in the current async flow.
namespace Umbraco.Cms.Infrastructure.Scoping;

public interface IScopeAccessor
{
    IScope? AmbientScope { get; }
}
