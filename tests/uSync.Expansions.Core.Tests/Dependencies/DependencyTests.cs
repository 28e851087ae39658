using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Services;

using uSync.BackOffice.SyncHandlers;
using uSync.Core.Dependency;
using uSync.Core.Sync;
using uSync.Expansions.Core.Cache;
using uSync.Expansions.Core.Physical;
using uSync.Expansions.Core.Services;

namespace uSync.Expansions.Core.Tests.Dependencies;

public sealed class SmallSiteFixture : IAsyncLifetime
{
    public TestSite Site { get; private set; } = null!;
    public SmallSite Items { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Site = await TestSite.StartAsync();
        Items = SmallSite.Seed(Site);
    }

    public async Task DisposeAsync() => await Site.DisposeAsync();
}

/// <summary>
///  dependencies as callers ask for them: through SyncDependencyService, and through each
///  entity type's handler and the add-on's checkers.
/// </summary>
public class DependencyTests(SmallSiteFixture fixture) : IClassFixture<SmallSiteFixture>
{
    private readonly TestSite _site = fixture.Site;
    private readonly SmallSite _items = fixture.Items;

    private string[] Names(IEnumerable<uSyncDependency> dependencies)
        => dependencies.Select(d => _items.Udis.Single(x => x.Value == d.Udi).Key).ToArray();

    [Fact]
    public void ServiceGivesContentNodesFullListInOrderSavedToPackAndCachedPerSet()
    {
        var folder = Path.Combine(_site.Root, "pack-" + Guid.NewGuid().ToString("N"));
        var response = _site.Get<SyncDependencyService>().GetDependencies(new SyncPackRequest
        {
            Folder = folder,
            HandlerSet = "Default",
            Items = [new SyncItem(DependencyFlags.IncludeAll) { Name = "Home", Udi = _items.Udis["Home"] }],
        });

        Assert.True(response.Success);
        var saved = _site.Get<SyncPackFileService>().LoadDependencies(folder).ToList();
        Assert.Equal(
            ["Text", "Blocks", "English", "Danish", "Master", "PageTemplate", "Page", "Element", "Home", "Child", "Domain"],
            Names(saved));

        // the home page (it has a domain) is not cached; its type and data types are, under the set.
        Assert.True(_site.Get<SyncCacheService>().GetStatus("default").Count >= 4);
    }

    [Theory]
    [InlineData("Greeting", DependencyFlags.IncludeAll, "Greeting")]
    [InlineData("Domain", DependencyFlags.None, "Domain,English")]
    [InlineData("English", DependencyFlags.IncludeAll, "English")]
    [InlineData("Macro", DependencyFlags.IncludeAll, "Macro")]
    [InlineData("Relation", DependencyFlags.IncludeAll, "Relation")]
    [InlineData("Image", DependencyFlags.None, "Image")]
    [InlineData("Image", DependencyFlags.IncludeDependencies | DependencyFlags.IncludeAncestors, "Image,ImageType,Folder")]
    [InlineData("Folder", DependencyFlags.IncludeChildren, "Folder,Image")]
    [InlineData("ImageType", DependencyFlags.None, "ImageType")]
    [InlineData("ImageType", DependencyFlags.IncludeDependencies, "ImageType,Text")]
    [InlineData("MemberType", DependencyFlags.IncludeDependencies, "MemberType,Text")]
    [InlineData("PageTemplate", DependencyFlags.None, "")]
    [InlineData("PageTemplate", DependencyFlags.IncludeViews, "PageTemplate,Master")]
    [InlineData("Page", DependencyFlags.IncludeDependencies, "Page,Text,Blocks")]
    [InlineData("Page", DependencyFlags.IncludeDependencies | DependencyFlags.IncludeViews, "Page,Text,Blocks,PageTemplate")]
    [InlineData("Blocks", DependencyFlags.None, "Blocks")]
    [InlineData("Blocks", DependencyFlags.IncludeDependencies, "Element,Blocks")]
    [InlineData("NoBlocks", DependencyFlags.IncludeDependencies, "NoBlocks")]
    [InlineData("Home", DependencyFlags.None, "Home")]
    [InlineData("Home", DependencyFlags.IncludeChildren, "Home,Child")]
    [InlineData("Home", DependencyFlags.IncludeDependencies, "Home,Page,English,Danish")]
    [InlineData("Home", DependencyFlags.IncludeDependencies | DependencyFlags.IncludeViews | DependencyFlags.IncludeConfig, "Home,Page,PageTemplate,Domain,English,Danish")]
    [InlineData("Child", DependencyFlags.IncludeAncestors | DependencyFlags.IncludeConfig, "Child,Home")]
    public void HandlerGivesWhatTheCheckersForItsTypeGiveByFlags(string item, DependencyFlags flags, string expected)
    {
        var udi = _items.Udis[item];
        var handler = _site.Get<SyncHandlerService>().GetHandler(udi, "Default", HandlerActions.Report);
        var key = udi is GuidUdi guidUdi ? guidUdi.Guid : _items.English.Key;

        var dependencies = handler.GetDependencies(key, flags);

        Assert.Equal(expected.Split(',', StringSplitOptions.RemoveEmptyEntries), Names(dependencies));
    }

    [Theory]
    [InlineData("dictionary-item", "Greeting,GreetingChild")]
    [InlineData("media", "Folder,Image")]
    [InlineData("macro", "Macro")]
    public void RootGivesTheWholeTree(string entityType, string expected)
    {
        var handler = _site.Get<SyncHandlerService>().GetHandler(entityType, "Default", HandlerActions.Report);

        Assert.Equal(expected.Split(','), Names(handler.GetDependencies(Constants.System.Root, DependencyFlags.None)));
    }

    [Fact]
    public void CacheHitNeedsTheFlagsItWasStoredWith()
    {
        var strings = _site.Get<Umbraco.Cms.Core.Strings.IShortStringHelper>();
        var types = _site.Get<IContentTypeService>();
        Umbraco.Cms.Core.Models.IContentType type = new Umbraco.Cms.Core.Models.ContentType(strings, -1) { Alias = "hit", Name = "Hit" };
        type.AddPropertyType(new Umbraco.Cms.Core.Models.PropertyType(strings, _items.Text, "one"));
        types.Save(type);

        var cache = _site.Get<SyncCacheService>();
        var handler = _site.Get<SyncHandlerService>().GetHandler("document-type", "Default", HandlerActions.Report);
        var options = new SyncCacheOptions { SetName = "Hits" };
        var udi = Udi.Create(Constants.UdiEntityType.DocumentType, type.Key);
        string[] Get(DependencyFlags flags)
            => cache.GetDependencies(handler, udi, flags, options).Select(x => x.Udi == udi ? "Hit" : Names([x])[0]).ToArray();

        Assert.Equal(["Hit", "Text"], Get(DependencyFlags.IncludeDependencies));

        type = types.Get(type.Key)!;
        type.AddPropertyType(new Umbraco.Cms.Core.Models.PropertyType(strings, _items.Blocks, "two"));
        types.Save(type);

        // same flags: the stored entry; flags it was not stored with: worked out again.
        Assert.Equal(["Hit", "Text"], Get(DependencyFlags.IncludeDependencies));
        Assert.Equal(["Hit", "Text", "Blocks"], Get(DependencyFlags.IncludeDependencies | DependencyFlags.IncludeViews));
    }

    [Theory]
    [InlineData("content", "Home")]
    [InlineData("dictionary", "Greeting")]
    [InlineData("languages", "English")]
    [InlineData("macros", "Macro")]
    [InlineData("relationTypes", "Relation")]
    [InlineData("templates", "PageTemplate")]
    [InlineData("media", "Image")]
    [InlineData("dataTypes", "Blocks")]
    [InlineData("documentTypes", "Page")]
    [InlineData("mediaTypes", "ImageType")]
    [InlineData("memberTypes", "MemberType")]
    public async Task ItemManagerApiGivesTheLocalItemOfEachTree(string tree, string item)
    {
        var udi = _items.Udis[item];
        var id = _site.Get<IEntityService>().GetId(udi) is { Success: true } attempt ? attempt.Result
            : item == "English" ? _items.English.Id : item == "Greeting" ? _items.Greeting.Id
            : item == "Macro" ? _items.Macro.Id : _items.Relation.Id;

        var local = await PostEntity(tree, id.ToString());

        Assert.Equal(udi.ToString(), (string?)local!.GetValue("udi", StringComparison.OrdinalIgnoreCase));
        Assert.Equal(id.ToString(), (string?)local.GetValue("id", StringComparison.OrdinalIgnoreCase));
    }

    [Theory]
    [InlineData("dictionary", "umb://dictionary-item/00000000000000000000000000000000")]
    [InlineData("documentTypes", "umb://document-type/00000000000000000000000000000000")]
    [InlineData("memberGroups", null)]
    [InlineData("dataTypes", null, "99999")]
    public async Task ItemManagerApiGivesRootsAndNothingForUnknownTrees(string tree, string? udi, string id = "-1")
    {
        var local = await PostEntity(tree, id);

        Assert.Equal(udi, (string?)local?.GetValue("udi", StringComparison.OrdinalIgnoreCase));
    }

    private async Task<Newtonsoft.Json.Linq.JObject?> PostEntity(string tree, string id)
    {
        var response = await _site.Client.PostAsync("/umbraco/backoffice/uSync/uSyncItemManagerApi/GetEntity",
            new StringContent($"{{\"treeAlias\":\"{tree}\",\"id\":\"{id}\"}}", System.Text.Encoding.UTF8, "application/json"));
        response.EnsureSuccessStatusCode();
        var body = await response.Content.ReadAsStringAsync();
        return string.IsNullOrEmpty(body) || body == "null" ? null : Newtonsoft.Json.Linq.JObject.Parse(body);
    }

    [Fact]
    public void ItemServiceExpandsASelection()
    {
        var items = _site.Get<SyncItemService>().GetAllItems(
        [
            new SyncItem(DependencyFlags.IncludeChildren) { Udi = _items.Udis["Greeting"] },
            new SyncItem(DependencyFlags.IncludeChildren) { Udi = _items.Udis["Folder"] },
            new SyncItem(DependencyFlags.IncludeChildren) { Udi = _items.Udis["PageTemplate"] },
            new SyncItem() { Udi = _items.Udis["Home"] },
            new SyncItem() { Udi = Udi.Create(Constants.UdiEntityType.Language) },
        ]);

        Assert.Equal(["Greeting", "GreetingChild", "Folder", "Image", "PageTemplate", "Home", "English", "Danish"],
            items.Select(x => x.Udi!.ToString() == "umb://language/en-US" ? "English" : Names([new uSyncDependency { Udi = x.Udi }])[0]));
    }
}
