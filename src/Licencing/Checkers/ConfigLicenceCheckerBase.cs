/*
 * Shared base for licence checkers that keep a key and a domain list in configuration or in an XML
 * file under the content root. Loading prefers configuration, trying the "Licence" spelling of the
 * settings before the "License" spelling, and then falls back to the file. Saving writes the file
 * only when no key is configured. Remote checks split by expiry: dated licences ask the remote
 * service for a renewed key and, on a hit, revalidate and save it. Undated licences that are valid
 * are checked against a list of blocked keys instead.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

using Newtonsoft.Json;

using uSync.Core;

using Umbraco.Cms.Core.Hosting;
using Umbraco.Cms.Core.Services;
using Umbraco.Cms.Core.Web;
using Umbraco.Extensions;

using static Umbraco.Cms.Core.Constants;

namespace uSync.Expansions.Core.Licencing.Checkers;

public abstract class ConfigLicenceCheckerBase
{
    protected readonly IHostingEnvironment _hostingEnvironment;
    protected readonly IConfiguration _configuration;

    protected string _licenceFilePath;
    protected readonly HttpClient _httpClient;

    public abstract Task<Licence> Validate(Licence licence);

    public ConfigLicenceCheckerBase(
        HttpClient httpClient,
        IHostingEnvironment hostingEnvironment,
        IWebHostEnvironment webHostEnvironment,
        IConfiguration configuration)
    {
        _httpClient = httpClient;
        _hostingEnvironment = hostingEnvironment;
        _configuration = configuration;

        // The path is fixed at construction as {ContentRoot}/umbraco/Licenses/uSync.license.
        _licenceFilePath = Path.Combine(webHostEnvironment.ContentRootPath, "umbraco", "Licenses", "uSync.license");
    }

    protected bool LicenceInConfig()
    {
        // Reads only the uSync:Complete:License:Key setting; any non-blank value counts as
        // configured.
        return !string.IsNullOrWhiteSpace(_configuration.GetValue<string>("uSync:Complete:License:Key", string.Empty));
    }

    private void SaveLicenceToDisk(LicenceData data)
    {
        // A configured key takes priority, so the file is not written when one exists.
        if (LicenceInConfig()) return;

        // Creates the Licenses folder if it is missing; CreateDirectory does nothing when the
        // folder already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(_licenceFilePath)!);
        var element = new XElement("usync",
            new XElement("key", data.Key),
            new XElement("domains", data.Domains));

        element.Save(_licenceFilePath);
    }

    public virtual async Task Save(Licence licence)
    {
        SaveLicenceToDisk(new LicenceData(licence.Key, licence.Domains));
    }

    public virtual async Task<LicenceData?> Load() => LoadLicenceFromConfig() ?? LoadLicenceFromDisk();

    protected LicenceData? LoadLicenceFromConfig()
    {
        string key = _configuration.GetValue<string>("uSync:Complete:Licence:Key", string.Empty);
        string domains = _configuration.GetValue<string>("uSync:Complete:Licence:Domains", string.Empty);
        // Key and domains must both be present under one spelling; a key without domains triggers
        // the fallback spelling.
        if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(domains))
        {
            key = _configuration.GetValue<string>("uSync:Complete:License:Key", string.Empty);
            domains = _configuration.GetValue<string>("uSync:Complete:License:Domains", string.Empty);
        }

        // Returns null unless both values are non-blank, which lets Load fall through to the disk
        // file.
        if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(domains)) return null;
        return new LicenceData(key, domains);
    }

    protected LicenceData? LoadLicenceFromDisk()
    {
        if (!File.Exists(_licenceFilePath)) return null;

        var element = XElement.Load(_licenceFilePath);

        // Only a root element named usync is accepted; missing key or domains elements read as
        // empty strings.
        if (element.Name.LocalName == "usync")
            return new LicenceData(
                    element.Element("key").ValueOrDefault(string.Empty),
                    element.Element("domains").ValueOrDefault(string.Empty));

        return null;
    }

    public virtual async Task<Licence> RemoteCheck(Licence licence)
    {
        // An expiry below DateTime.MaxValue sends the licence to the renewal check. An expiry at
        // MaxValue is checked against the block list, but only if the licence is currently valid.
        if (licence.Expiry < DateTime.MaxValue)
        {
            await CheckForRenewedLicence(licence);
        }
        else if(licence.IsValidLicence())
        {
            return await CheckRemoteKeyValid(licence);
        }

        return licence;
    }

    private async Task<Licence> CheckForRenewedLicence(Licence licence)
    {
        var key = $"{licence.Key}_{licence.Domains}";   
        // The key and domains are joined by an underscore and passed to HashInfo with MD5 and 12.
        // The result is upper-cased and split with a dash at position 6, so a 12-character result
        // reads like ABCDEF-123456.
        var hash = key.HashInfo("MD5", 12).ToUpper().Insert(6,"-");

        // Any failure, including a non-success status or bad JSON, is swallowed and the licence is
        // returned unchanged.
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"/usync/check/?hash={hash}");
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            var result = JsonConvert.DeserializeObject<RemoteLicenceInfo>(await response.Content.ReadAsStringAsync());

            // An empty key in the response means there is no renewal, and the licence is returned
            // as it was.
            if (result.Key.Length > 0)
            {
                licence.SetKeyAndDomains(result.Key, result.Domains);

                if (result.Valid)
                {
                    // Validate is the subclass's own check, so the renewed key is judged by the
                    // same rules as a newly entered one.
                    licence = await Validate(licence);
                }
                else
                {
                    licence.SetStatus(LicenceStatus.Invalid);
                }

                // The renewed key is saved whether it validated or not.
                await Save(licence);


            }
        }
        catch
        { }

        return licence;
    }

    private async Task<Licence> CheckRemoteKeyValid(Licence licence)
    {
        try
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"/usync/check/2?h={licence.Key}");
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            var blocked = JsonConvert.DeserializeObject<string[]>(await response.Content.ReadAsStringAsync());
            // Only an exact match of the key in the returned array marks the licence invalid.
            if (blocked.Contains(licence.Key))
            {
                licence.SetStatus(LicenceStatus.Invalid);
            }
        }
        catch { }

        return licence;
    }

    /// <summary>
    /// Shape of the renewal check response, deserialised from JSON.
    /// </summary>
    private class RemoteLicenceInfo
    {
        public string Hash { get; set; }
        public bool Valid { get; set; }
        public string Key { get; set; }
        public string Domains { get; set; }
    }
}
