// Stand-in for the Umbraco 13 site start (Umbraco.Cms.Web.Common / Web.BackOffice, not served on
// NuGet): the start methods a site's Program.cs calls, over Umbraco.Cms.Core's real UmbracoBuilder
// and TypeLoader. It registers the other stand-ins (database, in-memory services, sign-in), MVC
// with Newtonsoft JSON and SignalR; boots by publishing the application starting notification at
// RuntimeLevel.Run, and the stopping one when the host stops; the pipeline runs the
// UmbracoPipelineOptions filters and routes the back-office API controllers.
using System.Reflection;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Stubs.Host;
using Stubs.Infrastructure;
using Stubs.Services;

using Umbraco.Cms.Core.Cache;
using Umbraco.Cms.Core.Composing;
using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Cms.Core.DependencyInjection;
using Umbraco.Cms.Core.Events;
using Umbraco.Cms.Core.HealthChecks;
using Umbraco.Cms.Core.Logging;
using Umbraco.Cms.Core.Notifications;
using Umbraco.Cms.Core.Security;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Sync;
using Umbraco.Cms.Web.Common.ApplicationBuilder;

using IHostingEnvironment = Umbraco.Cms.Core.Hosting.IHostingEnvironment;

namespace Umbraco.Extensions
{
    public static class UmbracoHostExtensions
    {
        /// <summary>
        ///  the Umbraco builder for the site: types are found in the calling assembly and every
        ///  assembly it references that builds on Umbraco.
        /// </summary>
        public static IUmbracoBuilder CreateUmbracoBuilder(this WebApplicationBuilder builder)
        {
            var loggerFactory = LoggerFactory.Create(x => x.AddConsole());
            var assemblyProvider = new DefaultUmbracoAssemblyProvider(Assembly.GetCallingAssembly(), loggerFactory);
            var typeFinder = new TypeFinder(loggerFactory.CreateLogger<TypeFinder>(), assemblyProvider,
                new TypeFinderConfig(Options.Create(new TypeFinderSettings())));
            var typeLoader = new TypeLoader(typeFinder, loggerFactory.CreateLogger<TypeLoader>());
            var hostingEnvironment = new SiteHostingEnvironment(builder.Environment, builder.Configuration);
            var profiler = new NoopProfiler();
            var appCaches = AppCaches.Create(new DictionaryAppCache());

            builder.Services.AddSingleton<IHostingEnvironment>(hostingEnvironment);
            return new UmbracoBuilder(builder.Services, builder.Configuration, typeLoader, loggerFactory, profiler, appCaches, hostingEnvironment);
        }

        /// <summary>
        ///  the back office: database, services, sign-in, MVC api controllers and SignalR.
        /// </summary>
        public static IUmbracoBuilder AddBackOffice(this IUmbracoBuilder builder)
        {
            var services = builder.Services;
            var hostingEnvironment = (IHostingEnvironment)services.First(x => x.ServiceType == typeof(IHostingEnvironment)).ImplementationInstance!;

            services.AddUmbracoInfrastructureStandIns(
                builder.Config.GetConnectionString("umbracoDbDSN") ?? throw new InvalidOperationException("No umbracoDbDSN connection string"),
                hostingEnvironment.MapPathContentRoot("~/umbraco/Data"));
            services.AddInMemoryUmbracoServices();
            builder.WebhookEvents().Clear(); // no webhooks here: their firing service is Infrastructure's
            foreach (var check in builder.TypeLoader.GetTypes<HealthCheck>().Where(x => x.Assembly == typeof(HealthCheck).Assembly))
                builder.HealthChecks().Exclude(check); // Umbraco's own checks need services not stood in for here

            services.AddUnique<IRuntimeState, RunningRuntimeState>();
            services.AddUnique<IServerRoleAccessor, SingleServerRoleAccessor>();
            services.AddUnique<IBackOfficeSecurityAccessor, AdministratorSecurityAccessor>();
            services.AddDataProtection();
            services.AddSignalR();

            var mvc = services.AddControllers().AddNewtonsoftJson();
            foreach (var assembly in builder.TypeLoader.AssembliesToScan)
            {
                if (!mvc.PartManager.ApplicationParts.OfType<AssemblyPart>().Any(x => x.Assembly == assembly))
                    mvc.AddApplicationPart(assembly);
            }

            services.AddAuthentication(BackOfficeSignIn.Scheme)
                .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, BackOfficeSignIn>(BackOfficeSignIn.Scheme, null);
            services.AddAuthorization(options =>
            {
                foreach (var policy in BackOfficeSignIn.Policies)
                    options.AddPolicy(policy, x => x.RequireAuthenticatedUser());
            });

            return builder;
        }

        /// <summary>
        ///  boots the site: the starting notification at RuntimeLevel.Run now, the stopping one
        ///  when the host stops. (hosted services start with the host.)
        /// </summary>
        public static async Task BootUmbracoAsync(this WebApplication app)
        {
            var eventAggregator = app.Services.GetRequiredService<IEventAggregator>();
            var level = app.Services.GetRequiredService<IRuntimeState>().Level;
            await eventAggregator.PublishAsync(new UmbracoApplicationStartingNotification(level, false));

            app.Lifetime.ApplicationStopping.Register(()
                => eventAggregator.PublishAsync(new UmbracoApplicationStoppingNotification(false)).GetAwaiter().GetResult());
        }

        public static UmbracoApplicationBuilder UseUmbraco(this WebApplication app)
            => new(app);
    }
}

namespace Umbraco.Cms.Web.Common.ApplicationBuilder
{
    public class UmbracoApplicationBuilder
    {
        private readonly WebApplication _app;

        public UmbracoApplicationBuilder(WebApplication app) => _app = app;

        public UmbracoApplicationBuilder WithMiddleware(Action<UmbracoApplicationBuilderContext> configure)
        {
            _app.UseRouting();
            _app.UseAuthentication();
            _app.UseAuthorization();
            configure(new UmbracoApplicationBuilderContext(_app));
            return this;
        }

        public UmbracoApplicationBuilder WithEndpoints(Action<UmbracoEndpointBuilderContext> configure)
        {
            foreach (var filter in _app.Services.GetRequiredService<IOptions<UmbracoPipelineOptions>>().Value.PipelineFilters)
                filter.Endpoints?.Invoke(_app);

            configure(new UmbracoEndpointBuilderContext(_app));
            return this;
        }
    }

    public class UmbracoApplicationBuilderContext
    {
        private readonly WebApplication _app;

        public UmbracoApplicationBuilderContext(WebApplication app) => _app = app;

        /// <summary>the first request's url is the site's main url.</summary>
        public void UseBackOffice()
        {
            var hostingEnvironment = _app.Services.GetRequiredService<IHostingEnvironment>();
            _app.Use((context, next) =>
            {
                hostingEnvironment.EnsureApplicationMainUrl(new Uri($"{context.Request.Scheme}://{context.Request.Host}"));
                return next();
            });
        }
    }

    public class UmbracoEndpointBuilderContext
    {
        private readonly WebApplication _app;

        public UmbracoEndpointBuilderContext(WebApplication app) => _app = app;

        /// <summary>the back-office api controllers (routed by their attributes).</summary>
        public void UseBackOfficeEndpoints()
            => _app.UseEndpoints(endpoints => endpoints.MapControllers());
    }
}
