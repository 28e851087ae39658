using System.Net.Http.Json;

using Microsoft.Extensions.Options;

using Newtonsoft.Json.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Scoping;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Infrastructure.Scoping;

using uSync.BackOffice.Configuration;
using uSync.BackOffice.Models;
using uSync.Expansions.Core.Configuration;
using uSync.Expansions.Core.Licencing;
using uSync.Expansions.Core.Options;
using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Persistence;
using uSync.Expansions.Core.Restore.Models;
using uSync.Expansions.Core.Restore.Persistence;

namespace uSync.Expansions.Core.Tests.Start;

/// <summary>
///  the start: migrations, the trial, the licence api, options, server variables, add-on pages,
///  config writes and the repositories on the real tables.
/// </summary>
public class StartTests
{
    private const string TrialKey = "usx_usynccomplete_9.0";

    private static T InScope<T>(TestSite site, Func<IScope, T> work, bool complete = true)
    {
        using var scope = site.Get<ICoreScopeProvider>().CreateCoreScope(autoComplete: complete);
        return work(site.Get<IScopeAccessor>().AmbientScope!);
    }

    [Fact]
    public async Task FirstStartMigratesAndStartsTheTrial_SecondStartKeepsIt()
    {
        string? trial;
        var root = TestSite.NewRoot();
        await using (var site = await TestSite.StartAsync(root))
        {
            var tables = InScope(site, s => s.Database.Fetch<string>(
                "SELECT name FROM sqlite_master WHERE type = 'table' AND name LIKE 'uSync%'"));
            Assert.Equal(new[] { "uSyncAuditLog", "uSyncOptions", "uSyncQueue", "uSyncRestore" }, tables.OrderBy(x => x));

            var keyValues = site.Get<IKeyValueService>();
            foreach (var plan in new[] { "uSyncOptions", "uSyncComplete", "uSyncComplete-Queue", "uSyncComplete-Restore" })
                Assert.NotNull(keyValues.GetValue("Umbraco.Core.Upgrader.State+" + plan));

            trial = keyValues.GetValue(TrialKey);
            Assert.True(await site.Get<LicenceManager>().IsValidAsync("uSyncComplete", new Version(13, 0)));
            Assert.True(site.Get<CompleteManager>().IsValid("uSyncComplete", "13.0"));
            Assert.IsType<GuidUdi>(UdiParser.Parse($"umb://{uSyncExpansions.EntityTypes.Domains}/{Guid.NewGuid():N}"));

            var defaults = site.Get<IOptionsMonitor<uSyncHandlerSetSettings>>().Get("Default");
            Assert.Contains("PublishedContentHandler", defaults.DisabledHandlers);
            Assert.Contains("MediaFileHandler", defaults.DisabledHandlers);
            Assert.Contains("MemberHandler", defaults.DisabledHandlers);
        }

        await using (var again = await TestSite.StartAsync(root))
        {
            Assert.Equal(trial, again.Get<IKeyValueService>().GetValue(TrialKey));
            Assert.True(await again.Get<LicenceManager>().IsValidAsync("uSyncComplete", new Version(13, 0)));
        }
    }

    [Fact]
    public async Task PeopleHandlersStayOnWhenThePeopleEditionIsEnabled()
    {
        await using var site = await TestSite.StartAsync(settings: new Dictionary<string, string?> { ["uSync:People:EnabledDefault"] = "true" });

        var defaults = site.Get<IOptionsMonitor<uSyncHandlerSetSettings>>().Get("Default");
        Assert.DoesNotContain("MemberHandler", defaults.DisabledHandlers);
        Assert.Contains("PublishedContentHandler", defaults.DisabledHandlers);
    }

    [Fact]
    public async Task LicenceApiAnswersUnderTheTrial()
    {
        await using var site = await TestSite.StartAsync();
        const string api = "/umbraco/backoffice/uSync/uSyncExpansionApi/";
        const string query = "?product=uSyncComplete&version=13.0.0";

        Assert.Equal("true", await site.Client.GetStringAsync(api + "GetApi"));

        var status = JObject.Parse(await site.Client.GetStringAsync(api + "GetLicenceStatus" + query));
        Assert.Equal("Trial", (string?)status["status"]);
        Assert.Equal("warning", (string?)status["type"]);
        Assert.Contains("expire in 60 days", (string?)status["message"]);
        Assert.EndsWith("/purchase", (string?)status["link"]);

        Assert.Equal("true", await site.Client.GetStringAsync(api + "IsLicenced" + query));
        Assert.Equal("13", await site.Client.GetStringAsync(api + "CheckLegacy" + query));
        Assert.Equal(3, (int?)JObject.Parse(await site.Client.GetStringAsync(api + "GetLicence" + query))["licenceType"]);

        Assert.Equal("false", await site.Client.GetStringAsync(api + "HasRootFiles"));
        Directory.CreateDirectory(Path.Combine(site.Root, "uSync", "v13"));
        File.WriteAllText(Path.Combine(site.Root, "uSync", "v13", "stray.config"), "<x/>");
        Assert.Equal("true", await site.Client.GetStringAsync(api + "HasRootFiles"));
    }

    [Fact]
    public async Task SavedMalformedKeyIsStoredAndNotValid()
    {
        await using var site = await TestSite.StartAsync();
        const string api = "/umbraco/backoffice/uSync/uSyncExpansionApi/";

        var response = await site.Client.PostAsJsonAsync(api + "SaveLicence", new { key = "not-a-key", domains = "example.com" });
        response.EnsureSuccessStatusCode();

        Assert.True(File.Exists(Path.Combine(site.Root, "umbraco", "Licenses", "uSync.license")));
        var status = JObject.Parse(await site.Client.GetStringAsync(api + "GetLicenceStatus?product=uSyncComplete&version=13.0.0"));
        // the key loads as BadFormat, then fails its type's validation.
        Assert.Equal("Invalid", (string?)status["status"]);
        Assert.Equal("false", await site.Client.GetStringAsync(api + "IsLicenced?product=uSyncComplete&version=13.0.0"));
    }

    [Fact]
    public async Task MissingTrialReadsMissing()
    {
        await using var site = await TestSite.StartAsync();
        site.Get<IKeyValueService>().SetValue(TrialKey, "");
        LicenceManager.ClearCachedLicence();

        var licence = await site.Get<LicenceManager>().GetLicenceAsync();
        Assert.Equal(LicenceStatus.Missing, licence!.GetStatus());
        Assert.False(await site.Get<LicenceManager>().IsValidAsync("uSyncComplete", new Version(13, 0)));
    }

    [Fact]
    public async Task OptionsRoundTrip()
    {
        await using var site = await TestSite.StartAsync();
        var options = site.Get<IuSyncOptionsService>();

        await options.SetValueAsync("a", "one");
        await options.SetValueAsync("a", "two");
        await options.SaveAsync(new uSyncOptionValue { Key = "b", Value = "three" });

        Assert.Equal("two", await options.GetValueAsync("a"));
        Assert.Equal("three", (await options.GetAsync("b")).Value);

        await options.Delete("a");
        Assert.Null(await options.GetAsync("a"));
    }

    [Fact]
    public async Task ServerVariablesCarryTheServiceUrls()
    {
        await using var site = await TestSite.StartAsync();
        var variables = new Dictionary<string, object>();

        site.Get<IEventAggregator>().Publish(new ServerVariablesParsingNotification(variables));

        var complete = Assert.IsType<Dictionary<string, object>>(variables["uSyncComplete"]);
        Assert.Equal("/umbraco/backoffice/uSync/uSyncExpansionApi/", complete["expansionService"]);
        Assert.Equal("/umbraco/backoffice/uSync/uSyncQueueApi/", complete["queueService"]);
        Assert.Equal("/umbraco/backoffice/uSync/uSyncRestorePointApi/", complete["restoreService"]);
        Assert.Equal("/umbraco/backoffice/SyncQueueHub", complete["queueHubUrl"]);
        Assert.NotNull(complete["siteId"]);
    }

    [Fact]
    public async Task LicencePageIsFoundAmongTheAddOns()
    {
        await using var site = await TestSite.StartAsync();
        Assert.Contains(site.Get<SyncAddOnCollection>(), x => x is uSyncLicencePage);
    }

    [Fact]
    public async Task ConfigValueIsWrittenToTheSettingsFile()
    {
        var root = TestSite.NewRoot();
        File.WriteAllText(Path.Combine(root, "appsettings.json"), "{ \"uSync\": { \"Other\": 1 } }");
        await using var site = await TestSite.StartAsync(root);

        site.Get<uSyncConfigurationManipulator>().SaveConfigValue("uSync:Complete:Mode", "on");

        var json = JObject.Parse(File.ReadAllText(Path.Combine(root, "appsettings.json")));
        Assert.Equal("on", (string?)json.SelectToken("uSync.Complete.Mode"));
        Assert.Equal(1, (int?)json.SelectToken("uSync.Other"));
    }

    [Fact]
    public async Task RepositoryStoresAndPagesRows()
    {
        await using var site = await TestSite.StartAsync();
        var repository = site.Get<IRestorePointRepository>();

        var saved = InScope(site, _ => Enumerable.Range(1, 3)
            .Select(i => repository.Save(new RestorePoint { Key = Guid.NewGuid(), Name = $"p{i}", Action = "a", User = "u", MachineId = "m", MachineName = "m", Created = DateTime.Now }))
            .ToList());
        Assert.All(saved, x => Assert.True(x.Id > 0));

        saved[0].Name = "renamed";
        InScope(site, _ => repository.Save(saved[0]));

        InScope(site, _ =>
        {
            Assert.Equal("renamed", repository.Get(saved[0].Id).Name);
            Assert.Null(repository.Get(9999));
            Assert.Equal(3, repository.Count());
            Assert.Equal(3, repository.GetAll().Count());
            Assert.Equal(new[] { saved[2].Id }, repository.GetAll(saved[2].Id).Select(x => x.Id));

            var page = repository.GetAllPaged(2, 2);
            Assert.Equal(3, page.TotalItems);
            Assert.Equal(new[] { saved[2].Id }, page.Items.Select(x => x.Id));

            repository.Delete(saved[1].Id);
            Assert.Equal(2, repository.Count());
            return 0;
        });
    }

    [Fact]
    public async Task UncompletedScopeRollsBack()
    {
        await using var site = await TestSite.StartAsync();
        var repository = site.Get<IRestorePointRepository>();

        InScope(site, _ => repository.Save(new RestorePoint { Key = Guid.NewGuid(), Name = "n", Action = "a", User = "u", MachineId = "m", MachineName = "m" }), complete: false);

        Assert.Equal(0, InScope(site, _ => repository.Count()));
    }

    [Fact]
    public async Task QueueIsTakenByPriorityThenSubmittedTime()
    {
        await using var site = await TestSite.StartAsync();
        var queue = site.Get<ISyncQueueRepository>();
        var now = DateTime.Now;
        QueuedItem Item(string name, int priority, int submittedMinutesAgo, bool interactive = false) => new()
        {
            ReferenceKey = Guid.NewGuid(), Name = name, Action = "a", User = "u", Data = "",
            Priority = priority, Submitted = now.AddMinutes(-submittedMinutesAgo), Scheduled = now.AddMinutes(-1), Interactive = interactive
        };

        InScope(site, _ =>
        {
            queue.Enqueue(Item("low", 1, 10));
            queue.Enqueue(Item("high-new", 5, 1));
            queue.Enqueue(Item("high-old", 5, 5));
            queue.Enqueue(Item("interactive", 9, 20, interactive: true));
            return 0;
        });

        var order = InScope(site, _ =>
        {
            var peeked = queue.Peek().Name;
            var taken = new[] { queue.Dequeue(), queue.Dequeue(), queue.Dequeue(), queue.Dequeue() };
            return taken.Select(x => x?.Name).Prepend(peeked).ToList();
        });

        Assert.Equal(new[] { "high-old", "high-old", "high-new", "low", null }, order);
    }
}
