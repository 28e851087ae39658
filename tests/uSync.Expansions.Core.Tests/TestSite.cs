using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Infrastructure.HostedServices;
using Umbraco.Extensions;

using uSync.Expansions.Core.Licencing;

namespace uSync.Expansions.Core.Tests;

/// <summary>
///  a site started the way example/Program.cs starts it, on its own folder and SQLite file,
///  listening on a free loopback port.
/// </summary>
public sealed class TestSite : IAsyncDisposable
{
    private TestSite(string root, WebApplication app)
    {
        Root = root;
        App = app;
        Client = new HttpClient { BaseAddress = new Uri(app.Urls.First()) };
    }

    public string Root { get; }

    public WebApplication App { get; }

    public HttpClient Client { get; }

    public T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    /// <summary>
    ///  waits for the work queued in the background so far (the runner takes items in order).
    /// </summary>
    public async Task DrainBackgroundAsync()
    {
        var drained = new TaskCompletionSource();
        Get<IBackgroundTaskQueue>().QueueBackgroundWorkItem(_ => { drained.SetResult(); return Task.CompletedTask; });
        await drained.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>
    ///  waits (up to 30 s) for background work to make the condition true.
    /// </summary>
    public static async Task Until(Func<bool> done, string what = "the condition")
    {
        for (var i = 0; i < 600 && !done(); i++) await Task.Delay(50);
        Assert.True(done(), "timed out waiting for " + what);
    }

    public static string NewRoot()
    {
        var root = Path.Combine(Path.GetTempPath(), "usx-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        return root;
    }

    public static async Task<TestSite> StartAsync(string? root = null, IDictionary<string, string?>? settings = null)
    {
        root ??= NewRoot();
        LicenceManager.ClearCachedLicence(); // a new site is a new process: nothing cached
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = root, ApplicationName = "uSync.Expansions.Core.Tests" });
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:umbracoDbDSN"] = "Data Source=|DataDirectory|/Umbraco.sqlite.db;Cache=Shared;Foreign Keys=True;Pooling=True",
            ["Logging:LogLevel:Default"] = "Warning",
            ["uSyncCheckLocal"] = "true", // remote licence checks go to this machine (where nothing answers)
        });
        if (settings != null) builder.Configuration.AddInMemoryCollection(settings);
        builder.WebHost.UseUrls("http://127.0.0.1:0");

        builder.CreateUmbracoBuilder()
            .AddBackOffice()
            .AddComposers()
            .Build();

        var app = builder.Build();

        await app.BootUmbracoAsync();

        app.UseUmbraco()
            .WithMiddleware(u => u.UseBackOffice())
            .WithEndpoints(u => u.UseBackOfficeEndpoints());

        await app.StartAsync();
        return new TestSite(root, app);
    }

    public async ValueTask DisposeAsync()
    {
        Client.Dispose();
        await App.StopAsync();
        await App.DisposeAsync();
    }
}
