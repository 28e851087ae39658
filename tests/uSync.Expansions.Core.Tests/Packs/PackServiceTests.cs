using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.PropertyEditors;
using Umbraco.Cms.Core.Serialization;
using Umbraco.Cms.Core.Services;

using uSync.Core;
using uSync.Core.Dependency;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Tests.Packs;

/// <summary>
///  packs through SyncPackService as the started site composes it: one site exports, another
///  reports and imports.
/// </summary>
public class PackServiceTests
{
    /// <summary>
    ///  page size 1 puts the child (about.config sorts before home.config) on its own page, so
    ///  the import only works when parents come first; 0 turns paging off.
    /// </summary>
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public async Task ExportedPackGivesTheOtherSiteTheSameItems(int pageSize)
    {
        await using var source = await TestSite.StartAsync();
        await using var target = await TestSite.StartAsync();
        var tree = PackSites.Seed(source);

        var exportFolder = PackSites.Transfer(source, target, pageSize);

        var content = target.Get<IContentService>();
        var home = content.GetById(tree.Home);
        Assert.NotNull(home);
        Assert.Equal(home.Id, content.GetById(tree.About)?.ParentId);
        Assert.Equal("Welcome", home.GetValue<string>("title"));
        Assert.Equal(tree.Template, target.Get<IFileService>().GetTemplate(home.TemplateId ?? 0)?.Key);
        Assert.Equal(tree.DocType, home.ContentType.Key);
        Assert.Equal(tree.DataType, target.Get<IContentTypeService>().Get(tree.DocType)?.PropertyTypes.Single().DataTypeKey);
        Assert.Equal("Hello", target.Get<ILocalizationService>().GetDictionaryItemById(tree.Dictionary)?.Translations.Single().Value);
        Assert.Equal(tree.Language, target.Get<ILocalizationService>().GetLanguageByIsoCode("en-US")?.Key);
        var packs = target.Get<SyncPackService>();
        Assert.All(packs.GetImportResults(PackSites.Request(Path.Combine(target.Root, "pack"))).Actions, x => Assert.True(x.Success, x.Message));

        // the same pack again: every item reports no change.
        var again = Path.Combine(target.Root, "again");
        PackSites.CopyFolder(exportFolder, again);
        PackSites.RunPaged(PackSites.Request(again, pageSize), packs.ReportChanges);
        var report = packs.GetReportActions(PackSites.Request(again)).Actions.ToList();
        Assert.Equal(7, report.Count);
        Assert.All(report, x => Assert.Equal(ChangeType.NoChange, x.Change));
    }

    [Fact]
    public async Task ExportPagesByHandlerAndCompletesOnTheLast()
    {
        await using var site = await TestSite.StartAsync();
        var folder = Path.Combine(site.Root, "pack");
        var packs = site.Get<SyncPackService>();

        var first = packs.Export(PackSites.Request(folder));
        Assert.False(first.AllPagesProcessed);

        var last = PackSites.Request(folder);
        last.PageNumber = first.Total - 1;
        Assert.True(packs.Export(last).AllPagesProcessed);
        last.PageNumber = first.Total;
        Assert.True(packs.Export(last).AllPagesProcessed);

        // the add-on's own handler joins by discovery, and is off in the default set.
        var published = site.Get<uSync.BackOffice.SyncHandlers.SyncHandlerFactory>()
            .GetValidHandlers(new("Default") { IncludeDisabled = true })
            .Single(x => x.Handler is uSync.Expansions.PublishedContent.PublishedContentHandler);
        Assert.False(published.Settings.Enabled);
    }

    /// <summary>
    ///  the source sends Home and About with orphan removal on: a page the target has below Home
    ///  is reported as a delete and removed by the import; About stays.
    /// </summary>
    [Fact]
    public async Task CleanMarkerRemovesChildrenThePackLeavesOut()
    {
        await using var source = await TestSite.StartAsync();
        await using var target = await TestSite.StartAsync();
        var tree = PackSites.Seed(source);
        PackSites.Transfer(source, target);

        var content = target.Get<IContentService>();
        var extra = content.Create("Extra", content.GetById(tree.Home)!.Id, "page");
        content.Save(extra);

        var folder = Path.Combine(source.Root, "items");
        source.Get<SyncPackFileService>().SaveDependencies(folder,
            [Dependency("Home", tree.Home), Dependency("About", tree.About)]);
        var request = PackSites.Request(folder);
        request.Options = new SyncPackOptions { RemoveOrphans = true, OrphanTypes = [Constants.UdiEntityType.Document] };
        var exported = PackSites.RunPaged(request, source.Get<SyncPackService>().ExportItems);
        Assert.Equal(2, exported.SelectMany(x => x.Actions).Count(x => x.Change == ChangeType.Export));
        Assert.True(System.IO.File.Exists(Path.Combine(folder, "uSync", "Content", $"{tree.Home}_clean.config")));

        var received = Path.Combine(target.Root, "items");
        PackSites.CopyFolder(folder, received);
        var reported = PackSites.ReportAndImport(target.Get<SyncPackService>(), received);

        Assert.Contains(reported, x => x.key == extra.Key && x.Change == ChangeType.Delete);
        Assert.Null(content.GetById(extra.Key));
        Assert.NotNull(content.GetById(tree.About));
    }

    [Fact]
    public async Task SiteListsUnmappedEditorsAndGivesItsIdentity()
    {
        await using var site = await TestSite.StartAsync();
        foreach (var alias in new[] { "Umbraco.TextBox", "My.Custom.Editor", "My.Custom.Editor" })
        {
            var editor = new DataEditor(site.Get<IDataValueEditorFactory>(), EditorType.PropertyValue) { Alias = alias };
            site.Get<IDataTypeService>().Save(new DataType(editor, site.Get<IConfigurationEditorJsonSerializer>(), -1) { Name = alias });
        }

        Assert.Equal(["My.Custom.Editor"], site.Get<SyncExpansionsService>().CheckMappers());

        await site.Client.GetAsync("/");
        var instance = site.Get<ISyncInstanceService>();
        Assert.Equal(site.Client.BaseAddress!.ToString(), instance.GetSiteUrl());
        Assert.EndsWith("/" + site.Get<Umbraco.Cms.Core.Hosting.IHostingEnvironment>().SiteName, instance.GetInstanceDisplayName());
        Assert.Equal(instance.GetInstanceStamp(), instance.GetInstanceStamp());
    }

    private static uSyncDependency Dependency(string name, Guid key)
        => new() { Name = name, Udi = Udi.Create(Constants.UdiEntityType.Document, key), Order = DependencyOrders.Content };
}
