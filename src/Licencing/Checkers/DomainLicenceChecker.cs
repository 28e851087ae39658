/*
 * Validates a licence offline by checking the key against its domains, expiry, licence type and
 * the running Umbraco major version. It then checks the current host against the licence domains.
 * A key failure gives Invalid and a host mismatch gives BadHost. Only passing both checks marks
 * the licence valid subject to expiry.
 */
using System.Net.Http;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

using Umbraco.Cms.Core.Configuration;
using Umbraco.Cms.Core.Hosting;

namespace uSync.Expansions.Core.Licencing.Checkers;

public sealed class DomainLicenceChecker : ConfigLicenceCheckerBase, ILicenceChecker
{
    private readonly IUmbracoVersion _version;

    public DomainLicenceChecker(HttpClient httpClient, IHostingEnvironment hostingEnvironment, IWebHostEnvironment webHostEnvironment, IConfiguration configuration, IUmbracoVersion version)
        : base(httpClient, hostingEnvironment, webHostEnvironment, configuration)
    {
        _version = version;
    }

    public async override Task<Licence> Validate(Licence licence)
    {
        // The running major version is passed into the key check along with the domains, expiry
        // and licence type.
        if (!licence.Key.StripKey().ValidateVersionKey(licence.Domains, licence.Expiry, licence.LicenceType, _version.Version.Major))
        {
            licence.SetStatus(LicenceStatus.Invalid);
            return licence;
        }

        // check the domain / IP
        licence.SetCheckedDomain(_hostingEnvironment.GetCurrentHostUrl());
        if (!licence.CheckedDomain.ValidateHost(licence.Domains))
        {
            licence.SetStatus(LicenceStatus.BadHost);
            return licence;
        }

        licence.SetValidOnExpiry(true);
        return licence;
    }
}
