// Stand-in for Umbraco 13's FileService, templates part (its template repository lives in
// Umbraco.Cms.Infrastructure, not served on NuGet): templates held as real Umbraco.Cms.Core
// Template objects, content included, in the shared in-memory store.
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Strings;

namespace Stubs.Services;

public partial class InMemoryFileService : InMemoryServiceBase
{
    private readonly IShortStringHelper _shortStringHelper;

    public InMemoryFileService(InMemoryUmbracoStore store, IEventAggregator eventAggregator, IShortStringHelper shortStringHelper)
        : base(store, eventAggregator)
        => _shortStringHelper = shortStringHelper;

    public IEnumerable<ITemplate> GetTemplates(params string[] aliases)
        => Store.All<ITemplate>(x => aliases.Length == 0 || aliases.Contains(x.Alias));

    /// <summary>The templates whose master is the given one.</summary>
    public IEnumerable<ITemplate> GetTemplates(int masterTemplateId)
        => Store.Children<ITemplate>(masterTemplateId);

    public ITemplate? GetTemplate(string? alias) => Store.Find<ITemplate>(x => x.Alias == alias);

    public ITemplate? GetTemplate(int id) => Store.Get<ITemplate>(id);

    public ITemplate? GetTemplate(Guid id) => Store.Get<ITemplate>(id);

    public IEnumerable<ITemplate> GetTemplateDescendants(int masterTemplateId)
        => Store.Descendants<ITemplate>(masterTemplateId);

    public ITemplate CreateTemplateWithIdentity(string? name, string? alias, string? content, ITemplate? masterTemplate = null, int userId = Constants.Security.SuperUserId)
    {
        var template = new Template(_shortStringHelper, name, alias) { Content = content };
        template.SetMasterTemplate(masterTemplate);
        SaveTemplate(template, userId);
        return template;
    }

    /// <summary>Saves: TemplateSavedNotification; IsMasterTemplate follows the stored templates.</summary>
    public void SaveTemplate(ITemplate template, int userId = Constants.Security.SuperUserId)
        => SaveTemplate(new[] { template }, userId);

    public void SaveTemplate(IEnumerable<ITemplate> templates, int userId = Constants.Security.SuperUserId)
    {
        var items = templates.ToList();
        foreach (var template in items)
        {
            template.IsMasterTemplate = Store.Children<ITemplate>(template.Id).Count > 0;
            Store.Save(template);
        }
        UpdateMasterFlags();
        Publish(new TemplateSavedNotification(items, new EventMessages()));
    }

    /// <summary>Deletes: TemplateDeletedNotification; templates based on it lose their master.</summary>
    public void DeleteTemplate(string alias, int userId = Constants.Security.SuperUserId)
    {
        if (GetTemplate(alias) is not { } template)
        {
            return;
        }

        Store.Remove(template.Id);
        foreach (var child in Store.Children<ITemplate>(template.Id))
        {
            child.SetMasterTemplate(null);
            Store.Save(child);
        }
        UpdateMasterFlags();
        Publish(new TemplateDeletedNotification(template, new EventMessages()));
    }

    private void UpdateMasterFlags()
    {
        foreach (var template in Store.All<ITemplate>())
        {
            var isMaster = Store.Children<ITemplate>(template.Id).Count > 0;
            if (template.IsMasterTemplate != isMaster)
            {
                template.IsMasterTemplate = isMaster;
                Store.Save(template);
            }
        }
    }
}
