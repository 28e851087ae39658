/*
 * Validates agency licences offline from the key alone, with no host check, and accepts either the
 * older key format or an agency-typed key. Either match marks the licence valid subject to expiry;
 * anything else marks it invalid.
 */
using System.Net.Http;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

using Umbraco.Cms.Core.Hosting;

namespace uSync.Expansions.Core.Licencing.Checkers;

public sealed class AgencyLicenceChecker : ConfigLicenceCheckerBase, ILicenceChecker
{
    public AgencyLicenceChecker(HttpClient httpClient, IHostingEnvironment hostingEnvironment, IWebHostEnvironment webHostEnvironment, IConfiguration configuration)
        : base(httpClient, hostingEnvironment, webHostEnvironment, configuration)
    { }

    public async override Task<Licence> Validate(Licence licence)
    {
        string key = licence.Key.StripKey();
        // The older format is tried first, and the agency check runs only if it fails.
        if (key.ValidateV8Key(licence.Domains, licence.Expiry, "main"))
        {
            licence.SetValidOnExpiry(true);
        }
        else if (key.ValidateKey(licence.Domains, licence.Expiry, LicenceType.Agency))
        {
            licence.SetValidOnExpiry(true);
        }
        else
        {
            licence.SetStatus(LicenceStatus.Invalid);
        }

        return licence;
    }
}
