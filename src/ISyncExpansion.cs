/*
 * Describes an expansion by alias, display name, version and trial period length.
 */
namespace uSync.Expansions.Core;

public interface ISyncExpansion
{
    string Alias { get; }
    string Name { get; }
    string Version { get; }

    int TrialPeriod { get; }
}
