/*
 * Works out which content types a data type's stored configuration points to, so those content
 * types can be reported as dependencies of the data type. The shared base resolves a content type
 * by key or alias through the content type service and turns it into a dependency at the
 * content-type order. It returns null when nothing is found. The nested content serializer reads
 * aliases from its typed configuration. The block serializer turns any configuration object into
 * JSON and reads element type keys out of its block list.
 */
using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Logging;
using Umbraco.Cms.Core.Models;
using Umbraco.Cms.Core.PropertyEditors;
using Umbraco.Cms.Core.Services;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Umbraco.Extensions;

using uSync.Core;
using uSync.Core.DataTypes;
using uSync.Core.Dependency;

using DependencyFlags = uSync.Core.Dependency.DependencyFlags;

namespace uSync.Expansions.Core.Dependency.DataTypes
{
    /// <summary>
    /// Base for serializers whose configuration refers to content types; holds the content type
    /// service that both lookup overloads share.
    /// </summary>
    public class DataTypeDocTypeConfigSerializerBase : ConfigurationSerializerBase
    {
        private readonly IContentTypeService _contentTypeService;
        public DataTypeDocTypeConfigSerializerBase(IContentTypeService contentTypeService)
        {
            _contentTypeService = contentTypeService;
        }

        /// <summary>
        /// Looks the content type up by its key and hands the result, found or not, to the static
        /// builder, which returns null for a missing type.
        /// </summary>
        protected uSyncDependency GetContentTypeDependency(Guid key, DependencyFlags flags)
        {
            return GetContentTypeDependency(_contentTypeService.Get(key), flags);
        }
        /// <summary>
        /// Same as the key lookup but by alias, which is what nested content stores for each
        /// configured type.
        /// </summary>
        protected uSyncDependency GetContentTypeDependency(string alias, DependencyFlags flags)
        {
            return GetContentTypeDependency(_contentTypeService.Get(alias), flags);
        }

        /// <summary>
        /// Builds the dependency at the content-type order, copying name, UDI and tree level, and
        /// passes the caller's flags through unchanged.
        /// </summary>
        protected static uSyncDependency? GetContentTypeDependency(IContentType item, DependencyFlags flags)
        {
            if (item is null)
                return null;

            return new uSyncDependency
            {
                Name = item.Name,
                Udi = item.GetUdi(),
                Order = DependencyOrders.ContentTypes,
                Level = item.Level,
                Flags = flags,
            };
        }
    }

    [Obsolete]
    public class NestedContentDatatypeSerializer : DataTypeDocTypeConfigSerializerBase, IConfigurationDependencySerializer
    {
        public NestedContentDatatypeSerializer(IContentTypeService contentTypeService) : base(contentTypeService){}
        public string Name => "Nested Content Config Serializer";
        public string[] Editors => new[] { "Umbraco.NestedContent" };
        /// <summary>
        /// Any configuration that is not a nested content configuration yields an empty sequence.
        /// Otherwise each configured alias is resolved, and aliases with no matching content type
        /// are dropped by AddNotNull.
        /// </summary>
        public IEnumerable<uSyncDependency> GetDependencies(object configuration, DependencyFlags flags)
        {
            if (configuration is NestedContentConfiguration nested)
            {
                var dependencies = new List<uSyncDependency>();
                foreach (var ncType in nested.ContentTypes)
                {
                    dependencies.AddNotNull(GetContentTypeDependency(ncType.Alias, flags));
                }
                return dependencies;
            }

            return Enumerable.Empty<uSyncDependency>();
        }
    }

    public class UmbracoBlockDataTypeSerializer : DataTypeDocTypeConfigSerializerBase, IConfigurationDependencySerializer
    {
        private readonly IProfilingLogger logger;
        public string Name => "Umbraco Block List Configuration Serializer";

        /// <summary>
        /// One serializer covers both block list and block grid, since both keep their element
        /// types under a Blocks array in the configuration.
        /// </summary>
        public string[] Editors => new string[] { "Umbraco.BlockList", "Umbraco.BlockGrid" };

        // order they are in the returned consntenttype array from the property editors.
        private readonly string[] KeyAliases = new[] { "contentElementTypeKey", "settingsElementTypeKey" };

        public UmbracoBlockDataTypeSerializer(IContentTypeService contentTypeService, IProfilingLogger logger) : base(contentTypeService)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Serializing the configuration and reading it back as a JObject lets the same code walk
        /// the block settings whatever concrete configuration type the editor supplies.
        /// </summary>
        public IEnumerable<uSyncDependency> GetDependencies(object configuration, DependencyFlags flags)
        {
            if (configuration is null) return Enumerable.Empty<uSyncDependency>();

            var jObject = JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(configuration));
            
            // Configs without a Blocks entry, or with a null one, have no element types to report, so
            // an empty list is returned.
            if (jObject.ContainsKey("Blocks"))
            {
                var dependencies = new List<uSyncDependency>();

                // A missing or null Blocks value falls back to an empty sequence. Each entry is
                // cast to JObject, so entries are expected to be JSON objects.
                foreach (var blockConfig in jObject.Value<JArray>("Blocks")?.Cast<JObject>() ?? Enumerable.Empty<JObject>())
                {
                    // for config we look at both the content Element key, and the settingsElment Key.

                    foreach (var key in KeyAliases)
                    {
                        if (blockConfig.ContainsKey(key))
                        {
                            // The stored value is converted to a Guid. Values that fail to convert
                            // are skipped, and keys that point to no existing content type are
                            // dropped by AddNotNull.
                            var attempt = blockConfig.Value<string>(key).TryConvertTo<Guid>();
                            if (attempt.Success)
                                dependencies.AddNotNull(GetContentTypeDependency(attempt.Result, flags));
                        }
                    }
                }
                return dependencies;
            }

            return Enumerable.Empty<uSyncDependency>();
        }
    }


}
