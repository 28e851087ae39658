using uSync.Expansions.Core.Licencing;

namespace uSync.Expansions.Core.Tests.Licencing;

/// <summary>
///  the licence rules that need no host: a key's format gives its type and first status, and the
///  expiry decides whether it is valid.
/// </summary>
public class LicenceRulesTests
{
    [Theory]
    [InlineData("ABCD-EFGH-IJKL-MNOP", LicenceType.Domain, LicenceStatus.Loaded)]
    [InlineData("ABCD-EFGH-IJKL-MNOP-DAABDB", LicenceType.Agency, LicenceStatus.Loaded)]
    [InlineData("P-ABCD-EFGH-IJKL-MNOP-DAABDB", LicenceType.Partner, LicenceStatus.Loaded)]
    [InlineData("not a key", LicenceType.Domain, LicenceStatus.BadFormat)]
    [InlineData("ABCD-EFGH-IJKL-MNOP-ZZ", LicenceType.Subscription, LicenceStatus.BadFormat)]
    public void KeyFormatGivesTypeAndStatus(string key, LicenceType type, LicenceStatus status)
    {
        var licence = new Licence(key, "example.com");

        Assert.Equal(type, licence.LicenceType);
        Assert.Equal(status, licence.GetStatus());
    }

    [Fact]
    public void WellFormedKeyWithoutDomainsIsBadFormat()
        => Assert.Equal(LicenceStatus.BadFormat, new Licence("ABCD-EFGH-IJKL-MNOP", "").GetStatus());

    [Fact]
    public void DatedKeyCarriesItsExpiry()
        => Assert.Equal(new DateTime(2030, 1, 31), new Licence("ABCD-EFGH-IJKL-MNOP-DAABDB", "example.com").Expiry);

    [Fact]
    public void LoadedKeyIsNotValidUntilChecked()
        => Assert.False(new Licence("ABCD-EFGH-IJKL-MNOP", "example.com").IsValidLicence());

    [Fact]
    public void TrialIsValidUntilItsExpiry()
    {
        var running = new Licence("", "", DateTime.Now.AddDays(30));
        var ended = new Licence("", "", DateTime.Now.AddDays(-3));

        Assert.True(running.IsValid("uSyncComplete", new Version(13, 0)));
        Assert.Equal(LicenceStatus.Trial, running.GetStatus());
        Assert.False(ended.IsValid("uSyncComplete", new Version(13, 0)));
        Assert.Equal(LicenceStatus.TrialExpired, ended.GetStatus());
    }

    [Fact]
    public void StatusIsWrittenByName()
        => Assert.Equal("\"Trial\"", Newtonsoft.Json.JsonConvert.SerializeObject(LicenceStatus.Trial));
}
