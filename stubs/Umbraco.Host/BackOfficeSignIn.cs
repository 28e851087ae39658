// Stand-in for Umbraco 13's back-office sign-in (Umbraco.Cms.Web.BackOffice, not served on NuGet):
// every request is the one signed-in administrator, and the policies the add-on names are met by
// any signed-in user. Not a security boundary: it only lets the add-on's controllers run here.
using System.Security.Claims;
using System.Text.Encodings.Web;

using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Umbraco.Cms.Core;
using Umbraco.Cms.Core.Models.Membership;
using Umbraco.Cms.Core.Security;
using Umbraco.Cms.Core.Services;

namespace Stubs.Host;

public class BackOfficeSignIn : AuthenticationHandler<AuthenticationSchemeOptions>
{
    public const string Scheme = "UmbracoBackOffice";

    public static readonly string[] Policies = { "BackOfficeAccess", "SectionAccessContent", "TreeAccessuSync" };

    public BackOfficeSignIn(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : base(options, logger, encoder)
    { }

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, Constants.Security.SuperUserIdAsString) }, Scheme);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme)));
    }
}

/// <summary>The current back-office user is always the administrator (the super user).</summary>
public class AdministratorSecurityAccessor : IBackOfficeSecurityAccessor, IBackOfficeSecurity
{
    private readonly IUserService _userService;

    public AdministratorSecurityAccessor(IUserService userService) => _userService = userService;

    public IBackOfficeSecurity BackOfficeSecurity => this;

    public IUser? CurrentUser => _userService.GetUserById(Constants.Security.SuperUserId);

    public Attempt<int> GetUserId() => Attempt.Succeed(Constants.Security.SuperUserId);

    public bool IsAuthenticated() => true;

    public bool UserHasSectionAccess(string section, IUser user) => throw new NotSupportedException();
}
