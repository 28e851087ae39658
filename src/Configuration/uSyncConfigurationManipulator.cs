/*
 * Changes one value in the first JSON configuration file the app has registered and writes the
 * whole file back. SaveConfigValue finds that provider and reads its file into a JObject through
 * GetJson. It then walks or creates nested objects along a colon-separated key, sets the leaf, and
 * hands the tree to SaveJson. GetJson and SaveJson share one lock, so a read and a write through
 * this instance do not overlap. Both act only when the provider's files come from a physical
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Extensions.FileProviders;

namespace uSync.Expansions.Core.Configuration
{
    public class uSyncConfigurationManipulator
    {
        private ILogger<uSyncConfigurationManipulator> _logger;
        private IConfiguration _configuration;

        public uSyncConfigurationManipulator(
            ILogger<uSyncConfigurationManipulator> logger,
            IConfiguration configuration)
        {
            _logger = logger;
            _configuration = configuration;
        }


        /// <summary>
        ///  save a value to the config (where it's in the format asdf:yyy:value)
        /// </summary>
        public void SaveConfigValue(string key, object value)            
        {
            // When the configuration is not a root, or holds no JSON provider, this is null;
            // GetJson then returns null and the method exits without writing.
            var provider = GetJsonConfigurationProvider();
            var json = GetJson(provider);

            if (json == null) return;

            JToken token = json;
            string remainingKey = key;

            // The key must contain at least one colon, since each pass reads the second split
            // part. For "A:B:C" the loop moves into A, then into B, and stops with "C" left as the
            // leaf name.
            do
            {
                var parts = remainingKey.Split(':', 2);
                var parameter = parts[0];
                remainingKey = parts[1];

                _logger.LogInformation("Key {parameter} {remainder}", parameter, remainingKey);

                // Existing sections are matched ignoring case; a missing one is added as an empty
                // object under the name as written in the key.
                var child = GetJsonByProperty(token, parameter);
                if (child == null)
                {
                    child = new JObject();
                    token[parameter] = child;
                }

                token = child;
            }
            while (remainingKey.Contains(':'));

            if (token == null) return;
            token[remainingKey] = JToken.FromObject(value);

            SaveJson(provider, json);
        }

        /// <summary>
        /// Returns null when the token is not an object; otherwise returns the value of the first
        /// property whose name matches ignoring case.
        /// </summary>
        private static JToken GetJsonByProperty(JToken token, string propertyName)
        {
            if (token is not JObject obj)
                return null;
            return obj.Properties().FirstOrDefault(x => 
            x.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase))?.Value;
        }

        private readonly object _locker = new object();

        public void SaveJson(JsonConfigurationProvider provider, JObject json)
        {
            if (provider == null) return;

            lock(_locker) {

                // Only physical files can be written, and for any other file provider nothing is
                // saved. The file is overwritten in full with indented JSON, and a write failure
                // is logged rather than thrown.
                if (provider.Source.FileProvider is PhysicalFileProvider physical)
                {
                    var filePath = Path.Combine(physical.Root, provider.Source.Path ?? "");
                    try
                    {
                        using (var writer = new StreamWriter(filePath, false))
                        using (var jsonTextWriter = new JsonTextWriter(writer) { Formatting = Formatting.Indented })
                        {
                            json?.WriteTo(jsonTextWriter);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Json Configuration could not be updated");
                    }
                }
            }
        }

        public JObject GetJson(JsonConfigurationProvider provider)
        {
            if (provider == null) return null;
            lock(_locker)
            {
                var file = provider?.Source.FileProvider as PhysicalFileProvider;
                if (file == null) return null;

                var filePath = Path.Combine(file?.Root, provider.Source.Path ?? "");

                // Only IOException is caught and logged; a parse error in the file is not caught
                // here.
                try
                {
                    JsonSerializer jsonSerializer = new JsonSerializer();
                    using (StreamReader streamReader = new StreamReader(filePath))
                    using (JsonTextReader reader = new JsonTextReader(streamReader))
                        return jsonSerializer.Deserialize<JObject>(reader);
                }
                catch (IOException ex)
                {
                    _logger.LogWarning(ex, "JSON config could not be loaded");
                    return null;
                }
            }
        }

        /// <summary>
        ///  get the json configuration provider from the configuration root.
        /// </summary>
        private JsonConfigurationProvider GetJsonConfigurationProvider()
        {
            // Takes the first JSON provider in the order the root lists them, and any other JSON
            // files are ignored.
            if (_configuration is not IConfigurationRoot root)
                return null;
            return root.Providers.FirstOrDefault(x => x is JsonConfigurationProvider)
                as JsonConfigurationProvider;
        }
    }
}
