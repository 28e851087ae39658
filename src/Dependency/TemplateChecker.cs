/*
 * Collects the dependencies of a template. Nothing is returned unless views are included. When
 * they are, the result holds the template itself, its chain of master templates, and, when
 * children are asked for, the templates below it. Every entry carries IncludeContent only when the
 * caller asked for content. Shallow stops the walk after the first level up or down.
 */
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;

using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Dependency;

public class TemplateChecker : ISyncDependencyChecker<ITemplate>
{
    private readonly IFileService _fileService;

    public TemplateChecker(IFileService fileService)
    {
        _fileService = fileService;
    }

    public UmbracoObjectTypes ObjectType => UmbracoObjectTypes.Template;

    public IEnumerable<uSyncDependency> GetDependencies(ITemplate item, DependencyFlags flags)
    {
        if (item is null)
            return Enumerable.Empty<uSyncDependency>();

        // no dependencies for templates. 
        if (!flags.HasFlag(DependencyFlags.IncludeViews))
            return Enumerable.Empty<uSyncDependency>();


        var dependencies = new List<uSyncDependency>();
        dependencies.Add(item.CreateDependency(GetContentFlag(flags)));

        // parents are handled in the next 'depth' so we don't really need to do this, 
        // as dependencies will check the next level
        dependencies.AddRange(GetParents(item, DependencyOrders.Templates - 1, flags));

        if (flags.HasFlag(DependencyFlags.IncludeChildren))
        {
            dependencies.AddRange(GetChildren(item, DependencyOrders.Templates + 1, flags));
        }

        return dependencies;
    }

    

    /// <summary>
    /// Reduces the caller's flags to just IncludeContent, or None, so content inclusion is the only
    /// flag passed on to each template entry.
    /// </summary>
    private static DependencyFlags GetContentFlag(DependencyFlags flags)
        => flags.HasFlag(DependencyFlags.IncludeContent)
            ? DependencyFlags.IncludeContent
            : DependencyFlags.None;

    /// <summary>
    /// Follows MasterTemplateAlias upward. For example, for C whose master is B whose master is A,
    /// the result is B then A, unless Shallow stops it after B.
    /// </summary>
    private IEnumerable<uSyncDependency> GetParents(ITemplate item, int order, DependencyFlags flags)
    {
        var dependencies = new List<uSyncDependency>();

        // non, special templates, normal templates have a master ofr null..
        if (!string.IsNullOrWhiteSpace(item.MasterTemplateAlias))
        {
            // A master alias that names no existing template ends the walk without adding
            // anything.
            var parent = _fileService.GetTemplate(item.MasterTemplateAlias);
            if (parent is not null)
            {
                // Parent entries carry IncludeAncestors so the rest of their chain is also picked
                // up when they are processed.
                dependencies.Add(parent.CreateDependency(DependencyFlags.IncludeAncestors | GetContentFlag(flags)));

                if (!flags.HasFlag(DependencyFlags.Shallow))
                {
                    dependencies.AddRange(GetParents(parent, order - 1, flags));
                }
            }
        }

        return dependencies;
    }

    private IEnumerable<uSyncDependency> GetChildren(ITemplate item, int order, DependencyFlags flags)
    {
        var dependencies = new List<uSyncDependency>();
        // Gets the descendants of this template by its id. A null or empty result gives an empty
        // list.
        var children = _fileService.GetTemplateDescendants(item.Id);

        if (children is not null && children.Any())
        {
            foreach (var child in children)
            {
                // Child entries carry IncludeChildren along with the content flag.
                dependencies.Add(child.CreateDependency(DependencyFlags.IncludeChildren | GetContentFlag(flags)));
                if (!flags.HasFlag(DependencyFlags.Shallow))
                {
                    GetChildren(child, order + 1, flags);
                }
            }
        }

        return dependencies;
    }
}
