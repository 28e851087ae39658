using Newtonsoft.Json.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.Models;
using Umbraco.Extensions;
using Umbraco.Cms.Core.Services;

using uSync.Expansions.Core.Cache;

namespace uSync.Expansions.Core.Tests.Dependencies;

/// <summary>
///  the dependency cache: its back-office API, and how saves, deletes, start and stop keep it.
/// </summary>
public class CacheTests
{
    private const string Api = "/umbraco/backoffice/uSync/uSyncCache/";

    private static string CacheFile(TestSite site, string name)
        => Path.Combine(site.Get<IHostingEnvironment>().LocalTempPath, "uSync", "cache", name + ".json");

    private static bool FileHas(string file, Udi udi)
    {
        try { return System.IO.File.Exists(file) && System.IO.File.ReadAllText(file).Contains($"\"{udi}\""); }
        catch (IOException) { return false; }
    }

    private static async Task<JToken> Send(TestSite site, HttpMethod method, string action, object? body = null)
    {
        var request = new HttpRequestMessage(method, Api + action);
        if (body != null)
            request.Content = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(body), System.Text.Encoding.UTF8, "application/json");
        var response = await site.Client.SendAsync(request);
        response.EnsureSuccessStatusCode();
        return JToken.Parse(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task CacheApiCachesCountsFlushesClearsAndToggles()
    {
        await using var site = await TestSite.StartAsync();
        var items = SmallSite.Seed(site);
        var child = items.Udis["Child"];

        Assert.True((bool)await Send(site, HttpMethod.Get, "GetApi"));
        var udis = (await Send(site, HttpMethod.Get, "GetAllUdis?type=document")).Select(x => (string?)x).ToList();
        Assert.Equal([items.Udis["Home"].ToString(), child.ToString()], udis);

        // start from an empty cache once the saves of the seeding are cached (the last is the member type).
        var file = CacheFile(site, "publisher");
        await TestSite.Until(() => FileHas(file, items.Udis["MemberType"]));
        Assert.True((bool)await Send(site, HttpMethod.Post, "ClearCaches?set=publisher"));
        Assert.Equal(0, (int)(await Send(site, HttpMethod.Get, "GetCacheStatus?set=publisher"))["count"]!);

        Assert.True((bool)await Send(site, HttpMethod.Post, "CacheItems?type=document&set=publisher", new[] { child.ToString() }));
        Assert.True((bool)await Send(site, HttpMethod.Post, "CacheItemsRequest",
            new { type = "document-type", set = "publisher", items = new[] { items.Udis["Page"].ToString() } }));
        var status = await Send(site, HttpMethod.Get, "GetCacheStatus?set=publisher");
        Assert.Equal((true, 2), ((bool)status["enabled"]!, (int)status["count"]!));

        Assert.True((bool)await Send(site, HttpMethod.Post, "Flush?set=publisher"));
        await TestSite.Until(() => FileHas(file, child) && !FileHas(file, items.Udis["MemberType"]));

        status = await Send(site, HttpMethod.Post, "ToggleCaches?enabled=false&set=publisher");
        Assert.Equal((false, 0), ((bool)status["enabled"]!, (int)status["count"]!));
        Assert.True((bool)await Send(site, HttpMethod.Post, "CacheItems?type=document&set=publisher", new[] { child.ToString() }));
        Assert.Equal(0, (int)(await Send(site, HttpMethod.Get, "GetCacheStatus?set=publisher"))["count"]!);
    }

    [Fact]
    public async Task SavesAndDeletesKeepTheCacheWhichIsSavedAtStopAndLoadedAtStart()
    {
        var root = TestSite.NewRoot();
        int count;
        Udi relation;
        await using (var site = await TestSite.StartAsync(root))
        {
            var items = SmallSite.Seed(site);
            var file = CacheFile(site, "publisher");

            // content, media, member type and data type saves are cached and saved.
            await TestSite.Until(() => new[] { "Child", "Image", "MemberType", "Text" }.All(x => FileHas(file, items.Udis[x])));

            var spare = SmallSite.NewDataType(Constants.PropertyEditors.Aliases.TextBox, "Spare");
            site.Get<IDataTypeService>().Save(spare);
            await TestSite.Until(() => FileHas(file, spare.GetUdi()));

            site.Get<IDataTypeService>().Delete(spare);
            site.Get<IContentService>().Delete(items.Child);
            await TestSite.Until(() => !FileHas(file, spare.GetUdi()) && !FileHas(file, items.Udis["Child"]));

            // cached through the API, not saved until the site stops.
            relation = items.Udis["Relation"];
            await Send(site, HttpMethod.Post, "CacheItems?type=relation-type&set=Publisher", new[] { relation.ToString() });
            Assert.False(FileHas(file, relation));
            count = site.Get<SyncCacheService>().GetStatus("Publisher").Count;
        }

        await using (var site = await TestSite.StartAsync(root))
        {
            Assert.True(FileHas(CacheFile(site, "publisher"), relation));
            Assert.Equal(count, site.Get<SyncCacheService>().GetStatus("publisher").Count);
        }
    }

    [Fact]
    public async Task XmlCacheKeepsExportsWhenEnabledAndSkipsTypesWithoutAHandler()
    {
        await using var site = await TestSite.StartAsync(settings: new Dictionary<string, string?> { ["uSync:Complete:Caching:Enabled"] = "true" });
        var page = (GuidUdi)SmallSite.Seed(site).Udis["Page"];
        await site.DrainBackgroundAsync(); // the saves' own cache upkeep runs first
        var file = Path.Combine(site.Get<IHostingEnvironment>().LocalTempPath, "uSync", "cache", "xml", "publisher", page.Guid + ".config");

        Assert.True((bool)await Send(site, HttpMethod.Post, "CacheItems?type=document-type&set=Publisher", new[] { page.ToString() }));
        Assert.True(System.IO.File.Exists(file));
        Assert.Equal(page.Guid.ToString(), (string?)site.Get<SyncCacheService>().GetExport("publisher", page)!.Attribute("Key"));

        Assert.True((bool)await Send(site, HttpMethod.Post, "CacheItems?type=member&set=publisher", new[] { Udi.Create("member", Guid.NewGuid()).ToString() }));

        Assert.True((bool)await Send(site, HttpMethod.Post, "ClearCaches?set=publisher"));
        Assert.False(System.IO.File.Exists(file));
    }

    [Fact]
    public void ClearOfTypeRemovesTheEntriesOfThatType()
    {
        var cache = new SyncDependencyAppCache(TestSite.NewRoot());
        cache.Get("a", () => new SyncCachedDependency());
        cache.Get("b", () => "text");

        cache.ClearOfType(typeof(SyncCachedDependency));

        Assert.Equal((null, "text"), (cache.Get("a"), cache.Get("b")));
    }
}
