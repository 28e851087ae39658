/*
 * Validates subscription licences against a remote key service and caches the result, encrypted,
 * in the options store. Loading reads the cached value; failing that, it takes a config or disk
 * licence whose domains are "subscription" and saves it into the store first. Validation skips the
 * network while the last check is within ten days and expiry is more than ten days away. Otherwise
 * it calls the service, requires the response hash to match a value built from the key and a
 * per-request GUID, and updates expiry, validity, auto-renew and domains. RemoteCheck does
 * nothing, because validation already goes remote.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

using Newtonsoft.Json;

using uSync.Expansions.Core.Options;

using Umbraco.Cms.Core.Hosting;

using static Umbraco.Cms.Core.Constants;

namespace uSync.Expansions.Core.Licencing.Checkers;

public sealed class SubscriptionLicenceChecker : ConfigLicenceCheckerBase, ILicenceChecker
{
    /// <summary>
    /// Separator placed between the encrypted payload and the second value that Encrypt returns in
    /// the stored string.
    /// </summary>
    private static readonly string _s = "___";
    /// <summary>
    /// Options-store key that the encrypted licence is saved under.
    /// </summary>
    private static readonly string _k = "welvemex-usync-agency-sub-key";

    private readonly IuSyncOptionsService _optionsService;

    public SubscriptionLicenceChecker(
        HttpClient httpClient,
        IHostingEnvironment hostingEnvironment,
        IWebHostEnvironment webHostEnvironment,
        IConfiguration configuration,
        IuSyncOptionsService optionsService)
        : base(httpClient, hostingEnvironment, webHostEnvironment, configuration)
    {
        _optionsService = optionsService;
    }
    
    public async override Task<LicenceData> Load()
    {
        string data = await LoadLicenceData();
        if (string.IsNullOrWhiteSpace(data))
            return null;

        // Any split, decrypt or JSON failure makes Load return null, just as if nothing were
        // stored.
        try
        {
            // Splitting with a limit of 2 means only the first separator divides the value. A
            // value without the separator leaves a single part, so parts[1] throws and the
            // exception is caught.
            var parts = data.Split(_s, 2, StringSplitOptions.None);
            var store = JsonConvert.DeserializeObject<LicenceStore>(LicenceStorage.Decrypt(parts[0], parts[1]));
            return new LicenceData(store.Key, store.Domains, store.Expires, store.LastCheck, store.IsValid, store.AutoRenews);
        }
        catch { }

        return null;

    }

    private async Task<string?> LoadLicenceData()
    {
        var data = await _optionsService.GetValueAsync(_k);
        if (string.IsNullOrWhiteSpace(data))
        {
            data = await CheckConfigForLicence();
        }

        return data;
    }

    private async Task<string?> CheckConfigForLicence()
    {
        // check the config/disk for complete or usync keys
        var configData = LoadLicenceFromConfig() ?? LoadLicenceFromDisk();
        // Only config or disk licences whose domains equal "subscription", ignoring case, are
        // moved into the options store.
        if (configData != null && configData.Domains.Equals("subscription", StringComparison.OrdinalIgnoreCase))
        {
            var licence = new Licence(configData.Key, configData.Domains);
            await Save(licence);
            // Save writes to the options store, so the value is read back from there rather than
            // from config.
            return await _optionsService.GetValueAsync(_k);
        }

        return null;
    }

    public async override Task Save(Licence licence)
    {
        // Saving validates first, which may call the remote service, and that call stores the
        // response itself.
        var checkedLicence = await Validate(licence);
        var valid = checkedLicence.IsValidLicence();
        if (!valid)
        {
            // we can't check next stage for through checks, where remote check will do thourough checks.
            checkedLicence.SetLastCheck(DateTime.MinValue);
        }

        // The record is built from the passed licence's fields, with validity taken from the check
        // just made.
        await SaveLicenceInOptionsAsync(new LicenceData(
            licence.Key,
            licence.Domains,
            licence.Expiry,
            licence.LastCheck,
            valid,
            licence.AutoRenews));
    }

    public async override Task<Licence> Validate(Licence licence)
    {
        // Example: last checked three days ago and expiring in thirty days needs no check; last
        // checked eleven days ago, or expiring in five days, does.
        if (!SubscriptionNeedsChecking(licence))
        {
            licence.SetValidOnExpiry(true);
            return licence; // still valid remote check within the last 10 days.
        }

        try
        {
            var check = await CheckRemoteLicenceAsync(licence.Key);
            await ValidateWithResponse(licence, check);
        }
        catch (Exception ex)
        {
            licence.SetMessage($"Validation error {ex.Message}");

            // this occurs when the validation breaks somehow
            if (licence.Expiry == DateTime.MinValue)
            {
                licence.SetStatus(LicenceStatus.Unverified);
            }
            else
            {
                licence.SetValidOnExpiry(true);
            }

            if (licence.IsValidLicence())
            {
                ValidateSubscriptionDomains(licence, licence.Domains);
            }
        }

        return licence;
    }

    private async Task SaveLicenceInOptionsAsync(LicenceData licence)
    {
        // Storage failures are swallowed, so a failed save leaves the previously stored value in
        // place.
        try
        {
            // Encrypt returns the ciphertext and outputs a second value, and the two are joined
            // with the separator so Load can split them back apart.
            string store = LicenceStorage.Encrypt(JsonConvert.SerializeObject(new LicenceStore
            {
                Key = licence.Key,
                Expires = licence.Expiry,
                LastCheck = licence.LastCheck,
                Domains = licence.Domains,
                AutoRenews = licence.AutoRenews
            }), out string sString) + _s + sString;

            await _optionsService.SetValueAsync(_k, store);
        }
        catch { }
    }

    private static bool SubscriptionNeedsChecking(Licence licence)
    {
        if (licence.LastCheck < DateTime.Now.AddDays(-10)) return true;
        if (licence.Expiry < DateTime.Now.AddDays(10)) return true;
        return false;
    }

    private async Task<LicenceReponse?> CheckRemoteLicenceAsync(string key)
    {
        var requestGuid = Guid.NewGuid();

        // The per-request GUID sent in the header is folded into the expected response hash, which
        // ties each reply to this request.
        var request = new HttpRequestMessage(HttpMethod.Get, $"/keys/check/uSync/{key}");
        request.Headers.Add("x-welvemex-id", requestGuid.ToString());

        var response = await _httpClient.SendAsync(request);
        response.EnsureSuccessStatusCode();

        var result = JsonConvert.DeserializeObject<LicenceReponse>(await response.Content.ReadAsStringAsync());
        EnsureValidResponse(result, requestGuid);

        return result;
    }

    private async Task ValidateWithResponse(Licence licence, LicenceReponse? licenceResponse)
    {
        // LastCheck on the licence is set to now even when the service reports it invalid. In that
        // case the stored record gets MinValue instead, which forces a remote check next time.
        licence.SetLastCheck(DateTime.Now);

        licence.SetExpiry(licenceResponse.Expires);
        licence.SetValidOnExpiry(licenceResponse.IsValid);
        licence.SetAutoRenew(licenceResponse.AutoRenew);

        if (licenceResponse.IsValid)
        {
            // Host checking runs only for valid responses, and it uses the returned domains.
            ValidateSubscriptionDomains(licence, licenceResponse.Domain);
        }

        licence.SetDomains(licenceResponse.Domain);

        await SaveLicenceInOptionsAsync(
            new LicenceData(
                licenceResponse.Key,
                licenceResponse.Domain,
                licenceResponse.Expires,
                licenceResponse.IsValid ? DateTime.Now : DateTime.MinValue,
                licenceResponse.IsValid,
                licenceResponse.AutoRenew));
    }

    private void ValidateSubscriptionDomains(Licence licence, string domains)
    {
        licence.SetCheckedDomain(_hostingEnvironment.GetCurrentHostUrl());

        // A domains value of "*" accepts any host.
        if (domains != "*")
        {
            if (!licence.CheckedDomain.ValidateHost(domains))
            {
                licence.SetStatus(LicenceStatus.BadHost);
            }
        }
    }

    private static void EnsureValidResponse(LicenceReponse? response, Guid guid)
    {
        var server = $"{response.Key}_RESPONSE_SIGNING_SECRET_{guid}";

        // Any mismatch throws; Validate catches this and handles it the same way as a network
        // failure.
        if (response?.Hash == null || !response.Hash.Equals(server.HashInfo()))
        {
            throw new InvalidDataException("Badly signed response");
        }
    }

    public void Clear()
    {
        _optionsService.Delete(_k);
    }

    /// <summary>
    /// Remote checking already happens inside Validate, so this returns the licence unchanged.
    /// </summary>
    public override async Task<Licence> RemoteCheck(Licence licence)
    {
        return await Task.FromResult(licence);
    }

}
