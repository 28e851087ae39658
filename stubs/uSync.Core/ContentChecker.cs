// Stand-in for the sync library's own content dependency checker (not available here): a
// document's own entry, its document type and template, its ancestors and its children, and the
// documents and media its stored values link to (udis found by plain text scanning, no per-editor
// mappers), each gated by its flag. The add-on's content checkers (host names, languages) add to it.
using System.Text.RegularExpressions;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Extensions;

using uSync.Core.Cache;
using uSync.Core.Mapping;

namespace uSync.Core.Dependency;

public class ContentChecker : ContentBaseChecker, ISyncDependencyChecker<IContent>
{
    private static readonly Regex LinkedUdi = new(@"umb://(document|media)/([0-9a-fA-F]{32})");

    private readonly IEntityService _entityService;
    private readonly IContentService _contentService;
    private readonly IFileService _fileService;

    public ContentChecker(IEntityService entityService, IContentService contentService, IFileService fileService,
        SyncEntityCache entityCache, Lazy<SyncValueMapperCollection> mappers)
        : base(entityService, UmbracoObjectTypes.DocumentType, entityCache, mappers)
    {
        _entityService = entityService;
        _contentService = contentService;
        _fileService = fileService;
        ObjectType = UmbracoObjectTypes.Document;
    }

    public IEnumerable<uSyncDependency> GetDependencies(IContent item, DependencyFlags flags)
    {
        if (item is null) return [];

        var dependencies = new List<uSyncDependency>
        {
            new()
            {
                Name = item.Name ?? item.Key.ToString(),
                Udi = item.GetUdi(),
                Order = DependencyOrders.Content,
                Flags = flags & ~DependencyFlags.IncludeAnyChild,
                Level = item.Level,
            },
        };

        if (flags.HasFlag(DependencyFlags.IncludeDependencies))
        {
            if (CalcDocTypeDependency(item) is { } docType)
                dependencies.Add(docType);

            if (flags.HasFlag(DependencyFlags.IncludeViews)
                && item.TemplateId is int templateId && _fileService.GetTemplate(templateId) is { } template)
            {
                dependencies.Add(new uSyncDependency
                {
                    Name = template.Name ?? template.Alias,
                    Udi = template.GetUdi(),
                    Order = DependencyOrders.Templates,
                    Flags = DependencyFlags.IncludeViews,
                    Level = template.Path.ToDelimitedList().Count(),
                });
            }
        }

        if (flags.HasFlag(DependencyFlags.IncludeAncestors))
            dependencies.AddRange(GetParentDependencies(item.Path, DependencyOrders.Content - 1, flags));

        if (flags.HasFlagAny(DependencyFlags.IncludeAnyChild))
            dependencies.AddRange(GetChildDepencies(item.Id, DependencyOrders.Content + 1, flags));

        if (flags.HasFlag(DependencyFlags.IncludeLinked))
            dependencies.AddRange(GetLinkedDependencies(item));

        return dependencies;
    }

    /// <summary>
    ///  The existing documents and media whose udis the item's values hold, in any culture.
    /// </summary>
    private IEnumerable<uSyncDependency> GetLinkedDependencies(IContent item)
        => item.Properties.SelectMany(x => x.Values)
            .SelectMany(x => new[] { x.EditedValue, x.PublishedValue })
            .SelectMany(x => LinkedUdi.Matches(x?.ToString() ?? string.Empty))
            .Select(x => new GuidUdi(x.Groups[1].Value, Guid.Parse(x.Groups[2].Value)))
            .Distinct()
            .Select(udi => (udi, entity: _entityService.Get(udi.Guid, UdiEntityTypeHelper.ToUmbracoObjectType(udi.EntityType))))
            .Where(x => x.entity is not null)
            .Select(x => new uSyncDependency
            {
                Name = x.entity!.Name ?? x.udi.Guid.ToString(),
                Udi = x.udi,
                Order = DependencyOrders.OrderFromEntityType(x.udi.EntityType),
                Flags = DependencyFlags.IncludeLinked,
                Level = x.entity.Level,
            })
            .ToList();

    protected override IContentBase? GetItemById(int id) => _contentService.GetById(id);
}
