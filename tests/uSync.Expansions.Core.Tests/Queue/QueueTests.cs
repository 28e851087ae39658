using System.Text.Json;

using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.HealthChecks;
using Umbraco.Cms.Core.Scoping;

using uSync.BackOffice;
using uSync.Core;
using uSync.Expansions.Core.Queue;
using uSync.Expansions.Core.Queue.Models;
using uSync.Expansions.Core.Queue.Persistence;
using uSync.Expansions.Core.Queue.Processors;
using uSync.Expansions.Core.Queue.Services;

namespace uSync.Expansions.Core.Tests.Queue;

/// <summary>
///  a processor another add-on would supply: found by the queue's processor discovery.
/// </summary>
public class TestQueueProcessor : ISyncQueueProcessor
{
    public const string TestAction = "test-action";

    public string Name => "Test processor";

    public string Action => TestAction;

    public Task<Attempt<QueueProcessingResult>> Process(QueuedItem item)
        => Task.FromResult(item.Data == "fail"
            ? Attempt.Fail(new QueueProcessingResult("failed") { Error = new SyncErrorView { Message = "it broke" } })
            : Attempt.Succeed(new QueueProcessingResult($"done {item.Name}") { Complete = true }));
}

public class QueueTests
{
    private const string Api = "/umbraco/backoffice/uSync/uSyncQueueApi/";

    private static QueuedItem Item(string data = "", int scheduledInMinutes = 0, bool interactive = true) => new()
    {
        ReferenceKey = Guid.NewGuid(), Name = "job", Action = TestQueueProcessor.TestAction, User = "admin", Data = data,
        Interactive = interactive, Submitted = DateTime.Now, Scheduled = DateTime.Now.AddMinutes(scheduledInMinutes),
    };

    private static SyncLogEntry Entry(QueuedItem item, LogEntrtyStatus status = LogEntrtyStatus.New) => new()
    {
        ReferenceKey = item.ReferenceKey, Name = item.Name, User = item.User, MessageType = item.Action, Message = "", Status = status,
    };

    private static async Task<SyncLogEntry> WaitForStatus(TestSite site, Guid key, LogEntrtyStatus status)
    {
        var log = site.Get<ISyncLogEntryService>();
        await TestSite.Until(() => log.GetByReference(key)?.Status == status, $"status {status}");
        return log.GetByReference(key)!;
    }

    private static SyncLogEntry Enqueue(TestSite site, QueuedItem item)
    {
        site.Get<ISyncLogEntryService>().AddEntry(Entry(item));
        site.Get<ISyncQueueService>().Enqueue(item);
        return site.Get<ISyncLogEntryService>().GetByReference(item.ReferenceKey)!;
    }

    [Fact]
    public async Task EnqueuedItemIsProcessedInTheBackground()
    {
        await using var site = await TestSite.StartAsync();
        var item = Item();

        Enqueue(site, item);

        var entry = await WaitForStatus(site, item.ReferenceKey, LogEntrtyStatus.Completed);
        Assert.Equal("done job", entry.Message);
        Assert.NotNull(entry.Completed);
        Assert.Null(site.Get<ISyncQueueService>().Peek(item.ReferenceKey));
    }

    [Fact]
    public async Task FailingProcessorMarksTheEntryError()
    {
        await using var site = await TestSite.StartAsync();
        var item = Item("fail");

        Enqueue(site, item);

        var entry = await WaitForStatus(site, item.ReferenceKey, LogEntrtyStatus.Error);
        Assert.Equal("it broke", entry.Message);
        Assert.Contains("it broke", entry.Data);
    }

    [Fact]
    public async Task ItemNotYetDueIsLeftQueuedAndReportedScheduled()
    {
        await using var site = await TestSite.StartAsync();
        var item = Item(scheduledInMinutes: 30, interactive: false);
        Enqueue(site, item);

        var result = await site.Get<ISyncQueueBackgroundService>().ProcessQueueItem(item.ReferenceKey);

        Assert.False(result.Success);
        Assert.True(result.Result!.ScheduledDate > DateTime.Now.AddMinutes(29));
        Assert.NotNull(site.Get<ISyncQueueService>().Peek(item.ReferenceKey));
        Assert.Equal(LogEntrtyStatus.New, site.Get<ISyncLogEntryService>().GetByReference(item.ReferenceKey)!.Status);
    }

    [Theory]
    [InlineData(null, LogEntrtyStatus.Completed)]
    [InlineData("false", LogEntrtyStatus.New)]
    public async Task RecurringCheckRunsDueItemsUnlessSwitchedOff(string? backgroundCheck, LogEntrtyStatus expected)
    {
        await using var site = await TestSite.StartAsync(settings: new Dictionary<string, string?> { ["uSync:Complete:Queue:BackgroundCheck"] = backgroundCheck });
        var due = Item(scheduledInMinutes: -1, interactive: false);
        site.Get<ISyncLogEntryService>().AddEntry(Entry(due));
        using (site.Get<ICoreScopeProvider>().CreateCoreScope(autoComplete: true))
            site.Get<ISyncQueueRepository>().Enqueue(due); // stored only: left for the recurring check

        var recurring = site.App.Services.GetServices<IHostedService>().OfType<QueueBackgroundHostedService>().Single();
        await recurring.PerformExecuteAsync(null);

        Assert.Equal(expected, site.Get<ISyncLogEntryService>().GetByReference(due.ReferenceKey)!.Status);
    }

    [Fact]
    public async Task QueueApiListsProcessesAndDeletes()
    {
        await using var site = await TestSite.StartAsync();
        Assert.Equal("2.0", await site.Client.GetStringAsync(Api + "GetApi"));

        var item = Item(scheduledInMinutes: 30);
        var entry = Enqueue(site, item);
        site.Get<ISyncLogHistoryService>().SaveQueuedActions(item.ReferenceKey, [uSyncAction.SetAction(true, "page", "content", ChangeType.Update)]);

        var items = JObject.Parse(await site.Client.GetStringAsync(Api + "GetItems?page=1"));
        Assert.Equal(item.ReferenceKey, (Guid)items["items"]![0]!["referenceKey"]!);
        var entries = JObject.Parse(await site.Client.GetStringAsync(Api + "GetEntriesByStatus?page=1&status=New"));
        Assert.Equal("New", (string?)entries["items"]![0]!["status"]);
        Assert.Single(JArray.Parse(await site.Client.GetStringAsync(Api + $"GetActions?id={item.ReferenceKey}")));
        Assert.Single(JArray.Parse(await site.Client.GetStringAsync(Api + $"GetEntryHistory?id={item.ReferenceKey}")));

        (await site.Client.PostAsync(Api + $"ProcessEntry?id={entry.Id}", null)).EnsureSuccessStatusCode();
        await WaitForStatus(site, item.ReferenceKey, LogEntrtyStatus.Completed);
        var done = JObject.Parse(await site.Client.GetStringAsync(Api + "GetEntriesByStatusRange?page=1&from=Processing&to=Completed"));
        Assert.Equal("Completed", (string?)done["items"]![0]!["status"]);

        (await site.Client.DeleteAsync(Api + $"DeleteEntry?id={entry.Id}")).EnsureSuccessStatusCode();
        Assert.Equal(0, (int)JObject.Parse(await site.Client.GetStringAsync(Api + "GetEntries?page=1"))["totalItems"]!);
        Assert.Empty(site.Get<ISyncLogHistoryService>().GetAll());

        Enqueue(site, Item(scheduledInMinutes: 30));
        (await site.Client.PostAsync(Api + "ClearInternal", null)).EnsureSuccessStatusCode();
        Assert.Equal(0, (int)JObject.Parse(await site.Client.GetStringAsync(Api + "GetItems?page=1"))["totalItems"]!);
    }

    [Fact]
    public async Task AuditLogKeepsStatusesAndTellsHubClients()
    {
        await using var site = await TestSite.StartAsync();
        var log = site.Get<ISyncLogEntryService>();
        var refreshed = new List<JsonElement>();
        await using var hub = new HubConnectionBuilder().WithUrl(new Uri(site.Client.BaseAddress!, "umbraco/backoffice/SyncQueueHub")).Build();
        hub.On<JsonElement>("queue-refresh", x => { lock (refreshed) refreshed.Add(x); });
        await hub.StartAsync();

        var queued = Item(scheduledInMinutes: 30, interactive: false);
        Assert.True(log.AddAndQueue(queued, LogEntrtyStatus.New, addToQueue: true));
        Assert.NotNull(site.Get<ISyncQueueService>().Peek(queued.ReferenceKey));

        log.UpdateStatus(queued.ReferenceKey, LogEntrtyStatus.Scheduled, "later");
        log.UpdateStatus(queued.ReferenceKey, LogEntrtyStatus.Scheduled, "ignored: same status");
        log.UpdateStatus(Guid.NewGuid(), LogEntrtyStatus.Completed, "ignored: no entry");
        var entry = log.GetByReference(queued.ReferenceKey)!;
        Assert.Equal("later", entry.Message);
        Assert.Single(log.GetAll());

        log.AddEntry(Entry(Item(), LogEntrtyStatus.Completed));
        Assert.Equal(1, log.PagedByStatus(LogEntrtyStatus.Completed, 1, 10).TotalItems);
        Assert.Equal(2, log.PagedByStatusRange(LogEntrtyStatus.Scheduled, LogEntrtyStatus.Completed, 1, 10).TotalItems);
        Assert.Equal(0, log.PagedByStatusRange(LogEntrtyStatus.Processing, LogEntrtyStatus.Processing, 1, 10).TotalItems);

        await TestSite.Until(() => { lock (refreshed) return refreshed.Count >= 3; }, "three hub messages");
        lock (refreshed)
        {
            Assert.Equal(3, refreshed.Count);
            Assert.All(refreshed, x => Assert.True(x.GetProperty("id").GetInt32() > 0));
        }

        log.Delete([entry.Id]);
        Assert.Null(log.GetByReference(queued.ReferenceKey));
    }

    [Fact]
    public async Task OldEntriesAreThoseWhoseDatesAreAllPastTheCutoff()
    {
        await using var site = await TestSite.StartAsync();
        var log = site.Get<ISyncLogEntryService>();
        var old = DateTime.Now.AddDays(-40);
        SyncLogEntry Dated(DateTime submitted, DateTime scheduled, DateTime? completed) => new()
        {
            ReferenceKey = Guid.NewGuid(), Name = "n", User = "u", MessageType = "a", Message = "", Status = LogEntrtyStatus.Completed,
            Submitted = submitted, Scheduled = scheduled, Completed = completed,
        };

        log.Save(Dated(old, old, old));
        log.Save(Dated(old, DateTime.Now, old));
        log.Save(Dated(old, old, null));
        log.Save(Dated(DateTime.Now, DateTime.Now, DateTime.Now));

        Assert.Single(log.GetOldEntries(30));
    }

    [Fact]
    public async Task RequestHistoryMergesActionsByKey()
    {
        await using var site = await TestSite.StartAsync();
        var history = site.Get<ISyncLogHistoryService>();
        var request = Guid.NewGuid();
        var first = uSyncAction.SetAction(true, "first", "content", ChangeType.Update);
        var second = uSyncAction.SetAction(true, "second", "content", ChangeType.Update);
        (first.key, second.key) = (Guid.NewGuid(), Guid.NewGuid());

        history.SaveQueuedActions(request, [first, second]);
        var replaced = uSyncAction.SetAction(false, "first again", "content", ChangeType.Delete);
        replaced.key = first.key;
        history.SaveQueuedActions(request, [replaced]);

        var actions = history.GetQueuedActions(request);
        Assert.Equal(new[] { "second", "first again" }, actions.Select(x => x.Name));

        history.SaveToHistory(request, "report.json", "{}");
        Assert.True(File.Exists(Path.Combine(site.Root, "umbraco", "Data", "TEMP", "uSync", "queue", request.ToString(), "report.json")));
        Assert.Equal(new[] { request }, history.GetAll());

        history.ClearQueuedActions(request);
        Assert.Empty(history.GetQueuedActions(request));

        history.DeleteHistory(request);
        Assert.Empty(history.GetAll());
    }

    [Fact]
    public async Task HealthCheckFindsAndCleansOrphansAndOldEntries()
    {
        await using var site = await TestSite.StartAsync();
        var check = site.Get<HealthCheckCollection>().OfType<SyncLogHealthCheck>().Single();
        var log = site.Get<ISyncLogEntryService>();
        var old = DateTime.Now.AddDays(-40);
        log.Save(new SyncLogEntry { ReferenceKey = Guid.NewGuid(), Name = "n", User = "u", MessageType = "a", Message = "", Submitted = old, Scheduled = old, Completed = old });
        site.Get<ISyncLogHistoryService>().SaveToHistory(Guid.NewGuid(), "orphan.json", "{}");

        var statuses = (await check.GetStatus()).ToList();
        Assert.All(statuses, x => Assert.Equal(StatusResultType.Warning, x.ResultType));

        // the back office sends the action back as json, where a number is a long
        foreach (var action in statuses.SelectMany(x => x.Actions!))
        {
            var posted = JsonConvert.DeserializeObject<HealthCheckAction>(JsonConvert.SerializeObject(action))!;
            Assert.Equal(StatusResultType.Success, check.ExecuteAction(posted).ResultType);
        }

        Assert.All(await check.GetStatus(), x => Assert.Equal(StatusResultType.Success, x.ResultType));
        Assert.Empty(log.GetAll());
    }
}
