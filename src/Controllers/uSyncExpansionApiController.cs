/*
 * Back-office JSON endpoints that report and update licence state and check for files saved at the
 * root of the configured folders. GetLicenceStatus does most of the work: it loads the licence,
 * chooses a purchase or renewal link, and maps the status to a message type and text in a
 * LicenceStatusView. IsLicenced reuses that view, and CheckLegacy falls back to a legacy key
 * check. SaveLicence stores new details and then clears the cached licence.
 */
using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Mvc;

using Umbraco.Cms.Web.BackOffice.Controllers;
using Umbraco.Cms.Web.Common.Attributes;

using uSync.BackOffice;
using uSync.BackOffice.Configuration;
using uSync.Core;
using uSync.Expansions.Core.Licencing;

namespace uSync.Expansions.Core.Controllers
{
    /// <summary>
    /// Requires a back-office user through its base class and is routed under the plugin area named
    /// in the attribute.
    /// </summary>
    [PluginController("uSync")]
    public class uSyncExpansionApiController : UmbracoAuthorizedJsonController
    {
        private readonly uSyncService _uSyncService;
        private readonly uSyncConfigService _uSyncConfigService;
        private readonly LicenceManager _licenceManager;

        public uSyncExpansionApiController(
           uSyncService          uSyncService,
            LicenceManager        licenceManager,
            uSyncConfigService    uSyncConfigService)
        {
            _uSyncService = uSyncService;
            _licenceManager = licenceManager;
            _uSyncConfigService = uSyncConfigService;
        }

        /// <summary>
        /// Always returns true, so a caller can confirm the controller is reachable.
        /// </summary>
        [HttpGet]
        public bool GetApi() => true;


        [HttpGet]
        public async Task<LicenceStatusView> GetLicenceStatus(string product, string version)
        {
            var licence = await _licenceManager.GetLicenceAsync();
            // Version.Parse throws when the version string is null or badly formed, so the request
            // fails before any status is built.
            var productVersion = Version.Parse(version);

            var link = "https://licensing.example/usync/purchase";
            var linkTitle = "Purchase";
            // The renewal link applies only to licences with a real expiry that are not trials.
            // The subscription check runs after it, so a subscription with an expiry still ends
            // with an empty link and title.
            if (licence.Expiry < DateTime.MaxValue && licence.LicenceType != LicenceType.Trial)
            {
                var query = $"?domains={licence.Domains}&key={licence.Key}";
                link = "https://licensing.example/usync/renew/" + query;
                linkTitle = "Renew";
            }

            if (licence.LicenceType == LicenceType.Subscription)
            {
                link = "";
                linkTitle = "";
            }

            // Show is true when the licence does not cover this product and version, whatever
            // status text is chosen below.
            var status = new LicenceStatusView()
            {
                Show = !licence.IsValid(product, productVersion),
                Expires = licence.Expiry,
                HasExpiry = licence.Expiry < DateTime.MaxValue,
                CheckedDomain = licence.CheckedDomain,
                Link = link,
                LinkTitle = linkTitle,
                Status = licence.GetStatus(),
                LicenceType = licence.LicenceType,
                AutoRenews = licence.AutoRenews
            };

            // Whole days left, plus one. An expiry 10.5 days away gives 10 + 1 = 11, and one 2.5
            // days past gives -2 + 1 = -1. With no expiry the value is very large, so the 45-day
            // warning never fires.
            int days = (licence.Expiry - DateTime.Now).Days + 1;

            var host = Request.Host.Host;

            switch(licence.GetStatus())
            {
                case LicenceStatus.BadHost:
                    status.SetMessage("danger", $"Your licence is not valid for the current host [Checked: {licence.CheckedDomain}] -  [{host}]");
                    break;
                case LicenceStatus.Trial:
                    status.SetMessage("warning", $"You are currently using a trial version of uSync Complete. It will expire in {days} days");
                    break;
                case LicenceStatus.TrialExpired:
                    status.SetMessage("danger", "Your trial licence has expired");
                    break;
                case LicenceStatus.Expired:
                    status.SetMessage("danger", "You licence has expired, please renew");
                    break;
                case LicenceStatus.Unverified:
                    status.SetMessage("danger", "Your licence has not been verified, check the server can see the Internet - or use the non-renewing key");
                    break;
                case LicenceStatus.Valid:
                    // A valid licence within 45 days of expiry warns even when it is a partner
                    // licence. Only a valid licence with more time left shows success, and that
                    // case also drops the link.
                    if (days < 45)
                    {
                        status.SetMessage("warning", $"Your licence expires in {days} days");
                    }
                    else if (licence.LicenceType == LicenceType.Partner)
                    {
                        status.SetMessage("warning", "This is a partner licence and is not valid for public facing sites");
                    }
                    else
                    {
                        status.SetMessage("success", $"Your licence is valid");
                        status.Link = "";
                    }
                    break;
                // Any other status gets type "error", and its name goes into the message.
                default:
                    status.Type = "error";
                    status.Message = $"You licence is {licence.GetStatus()}";
                    break;
            }

            return status;

        }

        [HttpGet]
        public async Task<Licence> GetLicence(string product, string version)
        {
            return await _licenceManager.GetLicenceAsync();
        }

        [HttpGet]
        public async Task<bool> IsLicenced(string product, string version)
        {
            // Uses the status alone, not Show, so product and version only need to parse inside
            // GetLicenceStatus.
            var info = await this.GetLicenceStatus(product, version);
            return info.Status.IsValid();
        }

        [HttpGet]
        public async Task<string> CheckLegacy(string product, string version)
        {
            var licence = await _licenceManager.GetLicenceAsync();
            var productVersion = Version.Parse(version);
            // A licence valid for this product and version returns a fixed string at once;
            // otherwise the answer comes from the legacy key check.
            if (licence.IsValid(product, productVersion)) return "13";

            var valid = await _licenceManager.IsValidLegacyKey(product, productVersion);
            return valid;
        }

        [HttpPost]
        public async Task<bool> SaveLicence(LicenceInfo licenceInfo)
        {
            // The cached licence is cleared in finally, so this runs even when saving throws. The
            // exception still reaches the caller, so true means the save completed.
            try
            {
                await _licenceManager.SaveLicenceAsync(licenceInfo.Key, licenceInfo.Domains);
            }
            finally
            {
                LicenceManager.ClearCachedLicence();
            }

            return true;
        }

        /// <summary>
        ///  Check for files being saved to the root of config/uSync
        ///  [oops] moment when this happens.
        /// </summary>
        [HttpGet]
        public bool HasRootFiles()
            => _uSyncService.HasRootFiles(_uSyncConfigService.GetFolders());
    }

    /// <summary>
    /// Serialized with camel-case property names for the back-office client.
    /// </summary>
    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class LicenceStatusView
    {
        public bool Show { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public string Link { get; set; }
        public string LinkTitle { get; set; }
        public DateTime Expires { get; set; }
        public LicenceStatus Status { get; set; }
        public LicenceType LicenceType { get; set; }

        public string CheckedDomain { get; set; }
        public bool HasExpiry { get; set; }

        public bool AutoRenews { get; set; }

        /// <summary>
        /// Sets the message and its display type together; the types used above are danger,
        /// warning, success and error.
        /// </summary>
        public void SetMessage(string type, string message)
        {
            Message = message;
            Type = type;
        }
    }

    [Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class LicenceInfo
    {
        public string Domains { get; set; }
        public string Key { get; set; }
    }
}
