/*
 * Lists licence kinds, with None as zero, the default for an unset value.
 */
namespace uSync.Expansions.Core.Licencing;

public enum LicenceType
{
    None = 0,
    Domain = 1,
    Subscription = 2,
    Trial = 3,
    LimitedExpiry = 4,
    Agency = 5,
    Partner = 6
}
