// Stand-in for the part of Umbraco 13's Infrastructure start-up (AddCoreServices in
// Umbraco.Cms.Infrastructure, not served on NuGet) that registers the repository-backed services:
// here the in-memory ones from this folder, plus ServiceContext and IShortStringHelper.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Umbraco.Cms.Core.Configuration.Models;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Strings;
using Umbraco.Extensions;

namespace Stubs.Services;

public static class InMemoryUmbracoServicesExtensions
{
    /// <summary>
    ///  Registers the in-memory services as singletons. Umbraco.Cms.Core's UmbracoBuilder already
    ///  registers its own (repository-backed) implementations of these interfaces, so this replaces
    ///  them (AddUnique) and must be called after the builder is created (on builder.Services).
    /// </summary>
    public static IServiceCollection AddInMemoryUmbracoServices(this IServiceCollection services)
    {
        services.TryAddSingleton<InMemoryUmbracoStore>();

        services.AddUnique<IContentService, InMemoryContentService>();
        services.AddUnique<IMediaService, InMemoryMediaService>();
        services.AddUnique<IContentTypeService, InMemoryContentTypeService>();
        services.AddUnique<IMediaTypeService, InMemoryMediaTypeService>();
        services.AddUnique<IMemberTypeService, InMemoryMemberTypeService>();
        services.AddUnique<IMemberService, InMemoryMemberService>();
        services.AddUnique<IDataTypeService, InMemoryDataTypeService>();
        services.AddUnique<IFileService, InMemoryFileService>();
        services.AddUnique<ILocalizationService, InMemoryLocalizationService>();
        services.AddUnique<IMacroService, InMemoryMacroService>();
        services.AddUnique<IRelationService, InMemoryRelationService>();
        services.AddUnique<IDomainService, InMemoryDomainService>();
        services.AddUnique<IUserService, InMemoryUserService>();
        services.AddUnique<IEntityService, InMemoryEntityService>();

        // Umbraco registers these two in Infrastructure, so Core's builder has neither.
        services.TryAddSingleton<IShortStringHelper>(sp => new DefaultShortStringHelper(sp.GetRequiredService<IOptions<RequestHandlerSettings>>()));
        services.AddUnique(sp => new ServiceContext(
            Lazy<IPublicAccessService>(sp),
            Lazy<IDomainService>(sp),
            Lazy<IAuditService>(sp),
            Lazy<ILocalizedTextService>(sp),
            Lazy<ITagService>(sp),
            Lazy<IContentService>(sp),
            Lazy<IUserService>(sp),
            Lazy<IMemberService>(sp),
            Lazy<IMediaService>(sp),
            Lazy<IContentTypeService>(sp),
            Lazy<IMediaTypeService>(sp),
            Lazy<IDataTypeService>(sp),
            Lazy<IFileService>(sp),
            Lazy<ILocalizationService>(sp),
            Lazy<IPackagingService>(sp),
            Lazy<IServerRegistrationService>(sp),
            Lazy<IEntityService>(sp),
            Lazy<IRelationService>(sp),
            Lazy<IMacroService>(sp),
            Lazy<IMemberTypeService>(sp),
            Lazy<IMemberGroupService>(sp),
            Lazy<INotificationService>(sp),
            Lazy<IExternalLoginWithKeyService>(sp),
            Lazy<IRedirectUrlService>(sp),
            Lazy<IConsentService>(sp),
            Lazy<IKeyValueService>(sp),
            Lazy<IContentTypeBaseServiceProvider>(sp),
            Lazy<IWebhookService>(sp)));

        return services;
    }

    private static Lazy<T> Lazy<T>(IServiceProvider serviceProvider)
        where T : notnull
        => new(serviceProvider.GetRequiredService<T>);
}
