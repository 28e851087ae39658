/*
 * Provides extension helpers, exception types and dependency checkers for building sync packs. The
 * request helpers report progress through the request's callbacks and work out paging from
 * PageNumber and PageSize. The Udi helpers classify entity types, folding container types into the
 * type they hold. The checkers turn a content item, content type or data type into a list of
 * uSyncDependency entries. The DependencyFlags passed in decide whether related languages, data
 * types, compositions, templates and children are added.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Extensions.Logging;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models;
using Umbraco.Extensions;

using uSync.Core.Dependency;
using uSync.Expansions.Core.Dependency.DataTypes;

namespace uSync.Expansions.Core.Extensions {
    public static class SyncPackRequestExtensions {
        /// <summary>
        /// Forwards the message and counts to the request's Update callback; when the request has
        /// no Callbacks object, nothing is sent.
        /// </summary>
        public static void SendUpdate(this SyncPackRequest request, string message, int count, int total) {
            request.Callbacks?.Update.Invoke(message, count, total);
        }

        /// <summary>
        /// PageNumber counts from zero, so the end of the current page is PageNumber*PageSize +
        /// PageSize. With PageSize 10 and total 25, pages 0 and 1 reach 10 and 20 and return false,
        /// while page 2 reaches 30 and returns true. A PageSize of 0 means the request is unpaged,
        /// so it is complete at once.
        /// </summary>
        public static bool IsPagingComplete(this SyncPackRequestBase request, int total) {
            if (request.PageSize == 0) return true;
            return (request.PageNumber * request.PageSize) + request.PageSize >= total;
        }

        public static int ExpectedPageCount(this SyncPackRequestBase request, int total) {
            // This rounds up, so a partial last page still counts: a total of 25 with PageSize 10
            // gives 3. A PageSize of 0 is one unpaged page.
            if (request.PageSize == 0) return 1;
            return (int)System.Math.Ceiling((double)total / request.PageSize);
        }
    }
    public static class UdiExtensions {
        /// <summary>
        /// A null Udi yields "unknown" instead of throwing, so the checks below can take a null Udi
        /// and simply return false.
        /// </summary>
        internal static string GetEntityType(this Umbraco.Cms.Core.Udi udi) {
            return udi != null ? udi.EntityType : "unknown";
        }

        internal static string GetBaseEntityType(this Umbraco.Cms.Core.Udi udi) {
            return udi.GetEntityType().GetBaseEntityType();
        }

        /// <summary>
        /// Only the three container types are mapped, each onto the entity type it holds; every
        /// other value, including "unknown", passes through unchanged.
        /// </summary>
        internal static string GetBaseEntityType(this string entityType) {
            switch (entityType) {
                case "data-type-container":
                    return "data-type";
                case "document-type-container":
                    return "document-type";
                case "media-type-container":
                    return "media-type";
                default:
                    return entityType;
            }
        }

        /// <summary>
        /// Tests the raw entity type, before any folding; GetBaseEntityType would turn these same
        /// values into their item types.
        /// </summary>
        internal static bool IsContainerEntity(this Umbraco.Cms.Core.Udi udi) {
            switch (udi.GetEntityType()) {
                case "data-type-container":
                case "media-type-container":
                case "document-type-container":
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsMedia(this Umbraco.Cms.Core.Udi udi) {
            return udi.GetBaseEntityType() == "media";
        }

        /// <summary>
        /// Covers both a media item and a bare media file.
        /// </summary>
        public static bool HasMediaFile(this Umbraco.Cms.Core.Udi udi) {
            return udi.GetBaseEntityType() == "media" || udi.GetBaseEntityType() == "media-file";
        }

        public static bool IsContent(this Umbraco.Cms.Core.Udi udi) {
            return udi.GetBaseEntityType() == "document";
        }

        public static bool IsDictionary(this Umbraco.Cms.Core.Udi udi) {
            return udi.GetBaseEntityType() == "dictionary-item";
        }

        /// <summary>
        /// The dependency's Name is the Udi's Id string, and its order comes from the entity type.
        /// It has no flags and level 0, so callers get a plain entry with no further expansion
        /// implied.
        /// </summary>
        public static uSync.Core.Dependency.uSyncDependency GetDependency(this Umbraco.Cms.Core.StringUdi udi) {
            return new uSyncDependency {
                Name = udi.Id,
                Udi = udi,
                Order = DependencyOrders.OrderFromEntityType(udi.EntityType),
                Flags = DependencyFlags.None,
                Level = 0
            };
        }
    }
}
namespace uSync.Expansions.Core.Errors {
    /// <summary>
    /// InnerMessage holds a second, detail message as a string beside Exception.Message; no inner
    /// exception object is stored.
    /// </summary>
    public class SyncPackException : System.Exception {
        public string InnerMessage { get; set; }
        public SyncPackException(string message, string innerMessage) : base(message) {
            InnerMessage = innerMessage;
        }
    }
    /// <summary>
    /// Adds the URL and HTTP status of the failed remote call to the two messages of the base
    /// exception.
    /// </summary>
    public class SyncRemoteException : uSync.Expansions.Core.Errors.SyncPackException {
        public SyncRemoteException(string message, string innerMessage, string url, System.Net.HttpStatusCode statusCode) : base(message, innerMessage) {
            Url = url;
            StatusCode = statusCode;
        }
        public string Url { get; set; }
        public System.Net.HttpStatusCode StatusCode { get; set; }
    }
}
namespace uSync.Expansions.Core.Dependency {
    /// <summary>
    /// Lists the languages a content item uses, one dependency per culture, ordered with
    /// DependencyOrders.Languages.
    /// </summary>
    internal class ContentLanguageChecker : uSync.Core.Dependency.ISyncDependencyChecker<Umbraco.Cms.Core.Models.IContent>, uSync.Core.Dependency.ISyncDependencyItem {
        private readonly Umbraco.Cms.Core.Services.ILocalizationService _localizationService;

        public ContentLanguageChecker(Umbraco.Cms.Core.Services.ILocalizationService localizationService) {
            _localizationService = localizationService;
        }

        public Umbraco.Cms.Core.Models.UmbracoObjectTypes ObjectType => UmbracoObjectTypes.Language;

        public System.Collections.Generic.IEnumerable<uSync.Core.Dependency.uSyncDependency> GetDependencies(Umbraco.Cms.Core.Models.IContent item, uSync.Core.Dependency.DependencyFlags flags) {
            // Without IncludeDependencies the sequence is empty; since this is an iterator, the
            // check runs only when the result is enumerated.
            if (!Extensions.EnumExtensions.Contains(flags, DependencyFlags.IncludeDependencies))
                yield break;

            foreach (var culture in item.AvailableCultures) {
                var language = _localizationService.GetLanguageByIsoCode(culture);
                // A culture with no matching language in the localization service is skipped
                // rather than failing.
                if (language != null) {
                    yield return new uSyncDependency {
                        Name = "Language " + language.CultureName,
                        Order = DependencyOrders.Languages,
                        Udi = language.GetUdi(),
                        Flags = DependencyFlags.None,
                        Level = 0
                    };
                }
            }
        }
    }
    public class ContentTypeChecker : ContentTypeBaseChecker<Umbraco.Cms.Core.Models.IContentType>, uSync.Core.Dependency.ISyncDependencyChecker<Umbraco.Cms.Core.Models.IContentType>, uSync.Core.Dependency.ISyncDependencyItem {
        public override Umbraco.Cms.Core.Models.UmbracoObjectTypes ObjectType => UmbracoObjectTypes.DocumentType;

        public ContentTypeChecker(Umbraco.Cms.Core.Services.IDataTypeService dataTypeService, Umbraco.Cms.Core.Services.ILocalizationService localizationService, Umbraco.Cms.Core.Services.IEntityService entityService)
            : base(entityService, dataTypeService, localizationService) { }

        public System.Collections.Generic.IEnumerable<uSync.Core.Dependency.uSyncDependency> GetDependencies(Umbraco.Cms.Core.Models.IContentType item, uSync.Core.Dependency.DependencyFlags flags) {
            // A null content type yields an empty list and reports no progress.
            if (item == null) return Enumerable.Empty<uSyncDependency>();

            // Reports progress as a single step, 1 of 1, named after this content type.
            uSyncDependency.FireUpdate(item.Name, 1, 1);

            // The item's own entry is created without IncludeChildren. CalcChildren below still
            // gets the original flags, so the child walk can go on.
            var itemFlags = Extensions.EnumExtensions.Remove(flags, DependencyFlags.IncludeChildren);

            var dependencies = new List<uSyncDependency> {
                DependencyExtensions.CreateDependency(item, itemFlags)
            };

            if (flags.HasFlag(DependencyFlags.IncludeDependencies)) {
                dependencies.AddRange(CalcDataTypeDependencies(item));
                // Compositions get an order one below DependencyOrders.ContentTypes, unlike the
                // content type's own entry.
                dependencies.AddRange(CalcCompositions(item, DependencyOrders.ContentTypes - 1));

                // Templates are added only when IncludeViews and IncludeDependencies are both set.
                if (flags.HasFlag(DependencyFlags.IncludeViews)) {
                    dependencies.AddRange(CalcTemplateDependencies(item));
                }
            }

            // Children are requested whatever IncludeDependencies holds, with the unchanged flags.
            dependencies.AddRange(CalcChildren(item.Id, flags));

            return dependencies;
        }

        private IEnumerable<uSyncDependency> CalcTemplateDependencies(IContentType item) {
            // Each allowed template becomes its own entry flagged IncludeViews.
            foreach (var template in item.AllowedTemplates) {
                yield return DependencyExtensions.CreateDependency(template, DependencyFlags.IncludeViews);
            }
        }
    }
    public class DataTypeChecker : uSync.Core.Dependency.ISyncDependencyChecker<Umbraco.Cms.Core.Models.IDataType>, uSync.Core.Dependency.ISyncDependencyItem {
        private readonly uSync.Core.DataTypes.ConfigurationSerializerCollection _configurationSerializers;
        private readonly ILogger<DataTypeChecker> _logger;

        public DataTypeChecker(uSync.Core.DataTypes.ConfigurationSerializerCollection configurationSerializers, Microsoft.Extensions.Logging.ILogger<uSync.Expansions.Core.Dependency.DataTypeChecker> logger) {
            _configurationSerializers = configurationSerializers;
            _logger = logger;
        }

        public Umbraco.Cms.Core.Models.UmbracoObjectTypes ObjectType => UmbracoObjectTypes.DataType;

        public System.Collections.Generic.IEnumerable<uSync.Core.Dependency.uSyncDependency> GetDependencies(Umbraco.Cms.Core.Models.IDataType item, uSync.Core.Dependency.DependencyFlags flags) {
            // A null data type yields an empty list before any progress is reported.
            if (item == null) return Enumerable.Empty<uSyncDependency>();

            uSyncDependency.FireUpdate(item.Name, 1, 1);

            var dependencies = new List<uSyncDependency>();

            if (flags.HasFlag(DependencyFlags.IncludeDependencies)) {
                // The serializer is picked by the editor alias. Only one that implements
                // IConfigurationDependencySerializer adds entries, read from the data type's
                // configuration; any other serializer, or none, adds nothing.
                var serializer = _configurationSerializers.GetSerializer(item.EditorAlias);
                if (serializer != null && serializer is IConfigurationDependencySerializer dependencySerializer) {
                    _logger.LogDebug("using {name} to get dependencies for {item}", dependencySerializer.Name, item.Name);
                    dependencies.AddRange(dependencySerializer.GetDependencies(item.Configuration, flags));
                }
            }

            // The data type's own entry is appended after any entries from its configuration, with
            // no flags.
            dependencies.Add(DependencyExtensions.CreateDependency(item, DependencyFlags.None));

            return dependencies;
        }
    }
}
