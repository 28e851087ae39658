using System.IO.Compression;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;

using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.IO;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;

using uSync.BackOffice.Expansions;
using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Services;
using uSync.Expansions.Core.Restore;
using uSync.Expansions.Core.Restore.Models;
using uSync.Expansions.Core.Restore.Services;
using uSync.Expansions.Core.Services;
using uSync.Expansions.Core.Tests.Packs;

using File = System.IO.File;

namespace uSync.Expansions.Core.Tests.Restore;

/// <summary>
///  an add-on that keeps restore points elsewhere: swaps the archive store when the site's
///  settings name a folder.
/// </summary>
[ComposeAfter(typeof(uSyncExpansionsCoreComposer))]
public class RestoreStoreComposer : IComposer
{
    public void Compose(IUmbracoBuilder builder)
    {
        if (builder.Config["Tests:RestoreStore"] is not { } folder) return;
        builder.AddRestoreFileSystem(p => new PhysicalFileSystem(p.GetRequiredService<IIOHelper>(),
            p.GetRequiredService<Umbraco.Cms.Core.Hosting.IHostingEnvironment>(), p.GetRequiredService<ILogger<PhysicalFileSystem>>(), folder, "/store"));
    }
}

/// <summary>
///  restore points as the back office runs them: queued through the API, carried out step by step
///  by the queue runner and the processing engine.
/// </summary>
public class RestoreTests
{
    private const string Api = "/umbraco/backoffice/uSync/uSyncRestorePointApi/";

    private static async Task<Guid> Post(TestSite site, string action, object body)
    {
        var response = await site.Client.PostAsJsonAsync(Api + action, body);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, text);
        return Newtonsoft.Json.JsonConvert.DeserializeObject<Guid>(text);
    }

    private static async Task<JArray> GetAll(TestSite site) => JArray.Parse(await site.Client.GetStringAsync(Api + "GetAll"));

    private static string Zip(TestSite site, Guid id) => Path.Combine(site.Root, "uSync", "Restore", id + ".zip");

    private static string Temp(TestSite site, params string[] parts) => Path.Combine([site.Root, "umbraco", "Data", "TEMP", "uSync", .. parts]);

    /// <summary>creates a restore point over HTTP and waits for its row.</summary>
    private static async Task<Guid> Create(TestSite site, string name, bool includeMedia = false)
    {
        var id = await Post(site, "Create", new { name, source = "test", includeMedia });
        var points = site.Get<ISyncRestorePointService>();
        await TestSite.Until(() => points.GetAll().Any(x => x.Key == id), "restore point " + name);
        return id;
    }

    private static async Task<JArray> Report(TestSite site, Guid id)
    {
        Assert.Equal(id, await Post(site, "Report", new { id }));
        await TestSite.Until(() => File.Exists(Temp(site, "storage", id.ToString(), "final.json")), "the report");
        return JArray.Parse(await site.Client.GetStringAsync(Api + $"GetReport?id={id}"));
    }

    [Fact]
    public async Task CreateReportChangeRestoreRemove()
    {
        await using var site = await TestSite.StartAsync();
        var tree = PackSites.Seed(site);
        var photo = Path.Combine(site.Root, "wwwroot", "media", "ab12", "photo.jpg");
        Directory.CreateDirectory(Path.GetDirectoryName(photo)!);
        File.WriteAllText(photo, "photo bytes");
        AddMedia(site, "/media/ab12/photo.jpg");

        var progress = new List<JsonElement>();
        await using var hub = new HubConnectionBuilder().WithUrl(new Uri(site.Client.BaseAddress!, "umbraco/backoffice/SyncQueueHub")).Build();
        hub.On<JsonElement>("p", x => { lock (progress) progress.Add(x); });
        await hub.StartAsync();

        var id = await Create(site, "before", includeMedia: true);
        Assert.True(File.Exists(Zip(site, id)));
        Assert.False(Directory.Exists(Temp(site, "restore", id.ToString())));
        Assert.False(Directory.Exists(Temp(site, "storage", id.ToString())));
        var point = (await GetAll(site)).Single();
        Assert.Equal(("before", "test", "admin@localhost"), ((string?)point["name"], (string?)point["action"], (string?)point["user"]));

        var content = site.Get<IContentService>();
        var home = content.GetById(tree.Home)!;
        home.SetValue("title", "Changed");
        content.Save(home);
        File.WriteAllText(photo, "other bytes");

        var report = await Report(site, id);
        // the restore set's groups: settings and content (templates are in "files").
        Assert.Equal(["About", "Greeting", "Home", "Photo", "Text", "en-US", "page", "testImage"], report.Select(x => (string)x["name"]!).Order(StringComparer.Ordinal));
        Assert.Equal("Home", (string?)report.Single(x => (int)x["change"]! != 0)["name"]);

        Assert.Equal(id, await Post(site, "Restore", new { id, createPreRestore = true }));
        var log = site.Get<ISyncLogEntryService>();
        await TestSite.Until(() => log.GetByReference(id)?.Status == LogEntrtyStatus.Completed, "the restore");
        Assert.Equal("Welcome", content.GetById(tree.Home)!.GetValue<string>("title"));
        Assert.Equal("photo bytes", File.ReadAllText(photo));

        // the pre-restore point of the changed site, listed first.
        var all = await GetAll(site);
        Assert.Equal(2, all.Count);
        Assert.StartsWith("Pre restore", (string?)all[0]["name"]);
        Assert.Equal(id, (Guid)all[1]["key"]!);

        lock (progress)
        {
            Assert.Contains(progress, x => x.GetProperty("requestId").GetGuid() == id && x.GetProperty("event").GetString() == "Completed");
            Assert.Contains(progress, x => x.GetProperty("messages")[0].GetString() == "Create - Compress");
        }

        (await site.Client.GetAsync(Api + $"Remove?id={id}")).EnsureSuccessStatusCode();
        Assert.False(File.Exists(Zip(site, id)));
        Assert.DoesNotContain(await GetAll(site), x => (Guid)x["key"]! == id);
    }

    private static void AddMedia(TestSite site, string file)
    {
        var strings = site.Get<IShortStringHelper>();
        var type = new MediaType(strings, -1) { Alias = "testImage", Name = "Test image" };
        type.AddPropertyType(new PropertyType(strings, Constants.PropertyEditors.Aliases.UploadField, ValueStorageType.Ntext, Constants.Conventions.Media.File));
        site.Get<IMediaTypeService>().Save(type);
        var media = new Umbraco.Cms.Core.Models.Media("Photo", -1, type);
        media.SetValue(Constants.Conventions.Media.File, file);
        site.Get<IMediaService>().Save(media);
    }

    [Fact]
    public async Task ScanAddsZipsWithoutRowsAndDropsRowsWithoutZips()
    {
        // a handler default set in config as well as by the restore set's own defaults.
        await using var site = await TestSite.StartAsync(settings: new Dictionary<string, string?>
        {
            ["uSync:Restore:Handlers:HandlerDefaults:Settings:IncludeFileHash"] = "false",
        });
        var lost = await Create(site, "lost zip");
        var kept = await Create(site, "lost row");
        File.Delete(Zip(site, lost));
        var points = site.Get<ISyncRestorePointService>();
        points.Delete(points.GetAll().Single(x => x.Key == kept).Id);
        // an archive with its restore file in a folder is not a restore point.
        using (var nested = ZipFile.Open(Zip(site, Guid.NewGuid()), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(nested.CreateEntry("inner/restore.json").Open())) writer.Write("{}");

        var scan = JObject.Parse(await site.Client.GetStringAsync(Api + "Scan"));

        Assert.Equal((1, 1), ((int)scan["added"]!, (int)scan["removed"]!));
        var all = await GetAll(site);
        Assert.Equal((kept, "lost row"), ((Guid)all.Single()["key"]!, (string?)all.Single()["name"]));
    }

    [Fact]
    public async Task ReportOfAMissingPointIsRefused()
    {
        await using var site = await TestSite.StartAsync();

        var response = await site.Client.PostAsJsonAsync(Api + "Report", new { id = Guid.NewGuid() });

        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal(0, site.Get<ISyncQueueService>().GetAll().Count());
    }

    /// <summary>
    ///  an archive holding a config that is not XML: the import fails and the audit entry the
    ///  restore opened is marked Error.
    /// </summary>
    [Fact]
    public async Task FailingRestoreStepMarksTheAuditEntryError()
    {
        await using var site = await TestSite.StartAsync();
        PackSites.Seed(site);
        var id = await Create(site, "point");
        using (var zip = ZipFile.Open(Zip(site, id), ZipArchiveMode.Update))
        {
            var config = zip.Entries.First(x => x.FullName.Contains("Content") && x.Name.EndsWith(".config"));
            config.Delete();
            using var writer = new StreamWriter(zip.CreateEntry(config.FullName).Open());
            writer.Write("not xml");
        }

        await Post(site, "Restore", new { id, createPreRestore = false });

        var log = site.Get<ISyncLogEntryService>();
        await TestSite.Until(() => log.GetByReference(id)?.Status == LogEntrtyStatus.Error, "the failed restore");
        Assert.Contains("Import", log.GetByReference(id)!.Data);
    }

    /// <summary>
    ///  every restore of a point ends with the point's audit entry Completed, the second as the first.
    /// </summary>
    [Fact]
    public async Task RestoringAPointAgainCompletesItsEntry()
    {
        await using var site = await TestSite.StartAsync();
        var tree = PackSites.Seed(site);
        var id = await Create(site, "point");
        var content = site.Get<IContentService>();
        var log = site.Get<ISyncLogEntryService>();
        IEnumerable<SyncLogEntry> Entries() => log.GetAll().Where(x => x.ReferenceKey == id);

        for (var run = 1; run <= 2; run++)
        {
            (await site.Client.GetAsync(Api + $"Clean?id={id}")).EnsureSuccessStatusCode();
            var home = content.GetById(tree.Home)!;
            home.SetValue("title", "Changed");
            content.Save(home);
            // the second restore runs straight after Clean: it extracts the archive itself.
            if (run == 1) await Report(site, id);
            await Post(site, "Restore", new { id, createPreRestore = false });
            await TestSite.Until(() => content.GetById(tree.Home)!.GetValue<string>("title") == "Welcome"
                && Entries().All(x => x.Status == LogEntrtyStatus.Completed), $"restore {run} completed");
        }

        Assert.Equal("Restored", Entries().Single().Message);
    }

    [Fact]
    public async Task CancelledValidationStopsTheRestore()
    {
        await using var site = await TestSite.StartAsync();
        var tree = PackSites.Seed(site);
        var id = await Create(site, "point");
        var content = site.Get<IContentService>();
        var home = content.GetById(tree.Home)!;
        home.SetValue("title", "Changed");
        content.Save(home);
        await Report(site, id);
        var errors = new List<JsonElement>();
        await using var hub = new HubConnectionBuilder().WithUrl(new Uri(site.Client.BaseAddress!, "umbraco/backoffice/SyncQueueHub")).Build();
        hub.On<JsonElement>("p", x => { if (x.GetProperty("event").GetString() == "Error") lock (errors) errors.Add(x); });
        await hub.StartAsync();

        uSyncPackEvent cancel = e => { e.Cancel = true; e.CancellationMessage = "not now"; };
        SyncPackService.ValidatingPack += cancel;
        try
        {
            await Post(site, "Restore", new { id, createPreRestore = false });
            await TestSite.Until(() => { lock (errors) return errors.Count > 0; }, "the failed validation");
        }
        finally { SyncPackService.ValidatingPack -= cancel; }

        Assert.Equal("Changed", content.GetById(tree.Home)!.GetValue<string>("title"));
        Assert.Null(site.Get<ISyncLogEntryService>().GetByReference(id));
    }

    [Theory]
    [InlineData(true, 0, new[] { "today" })]
    [InlineData(true, 5, new[] { "today", "yesterday" })]
    [InlineData(false, 0, new[] { "today", "yesterday", "last month" })]
    public async Task CleanUpKeepsTheNewestPoints(bool cleanUp, int keepForDays, string[] left)
    {
        await using var site = await TestSite.StartAsync(settings: new Dictionary<string, string?>
        {
            ["uSync:Restore:Settings:CleanUp"] = cleanUp.ToString(),
            ["uSync:Restore:Settings:KeepLast"] = "1",
            ["uSync:Restore:Settings:KeepForDays"] = keepForDays.ToString(),
        });
        var points = site.Get<ISyncRestorePointService>();
        foreach (var (name, age) in new[] { ("yesterday", 1), ("last month", 30), ("today", 0) })
            points.Save(new RestorePoint { Key = Guid.NewGuid(), Name = name, Action = "test", User = "u", Created = DateTime.Now.AddDays(-age) });

        var cleanup = site.App.Services.GetServices<IHostedService>().OfType<RestoreCleanupHostedService>().Single();
        await cleanup.PerformExecuteAsync(null);

        Assert.Equal(left, (await GetAll(site)).Select(x => (string?)x["name"]));
    }

    /// <summary>
    ///  what other add-ons use: the create strategy one step per call, a swapped archive store,
    ///  and the tree nodes the sync tree finds.
    /// </summary>
    [Fact]
    public async Task CallersCreateInlineIntoTheirOwnStore()
    {
        var root = TestSite.NewRoot();
        var store = Path.Combine(root, "store");
        await using var site = await TestSite.StartAsync(root, new Dictionary<string, string?> { ["Tests:RestoreStore"] = store });
        PackSites.Seed(site);

        var request = new SyncPackRequest { RequestId = Guid.NewGuid(), PageSize = 25 };
        var calls = 0;
        for (var done = false; !done && calls < 50; calls++)
        {
            var response = await site.Get<SyncPackService>().CreateRestorePoint("inline", "caller", request);
            request.AdditionalData = response.AdditionalData;
            done = response.AllPagesProcessed;
        }

        Assert.InRange(calls, 7, 49);
        Assert.True(File.Exists(Path.Combine(store, request.RequestId + ".zip")));
        Assert.False(File.Exists(Zip(site, request.RequestId)));
        Assert.Equal("inline", (string?)(await GetAll(site)).Single()["name"]);

        var nodes = site.Get<SyncTreeNodeCollection>();
        Assert.All(new[] { "uSyncRestore", "uSyncQueue" }, id => Assert.False(nodes.Single(x => x.Id == id).Disabled));
    }
}
