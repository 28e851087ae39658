/*
 * Gives actions and steps an icon, alias and description, and makes equality and hashing go by
 * alias alone, ignoring case.
 */
using System;

namespace uSync.Expansions.Core.Processing.Models;

public class SyncProcessingBase
{
    public string Icon { get; set; }
    public string Alias { get; set; }
    public string Description { get; set; }
}

public class SyncProcessingBase<T> : SyncProcessingBase, IEquatable<T>
    where T : SyncProcessingBase
{
    private readonly StringComparer _comparer = StringComparer.OrdinalIgnoreCase;
    public bool Equals(T other)
    {
        if (other is null) return false;

        // Compares the alias strings, as GetHashCode does.
        return _comparer.Equals(Alias, other.Alias);
    }
    /// <summary>
    /// A null alias hashes as an empty string, so GetHashCode does not throw.
    /// </summary>
    public override int GetHashCode()
        => _comparer.GetHashCode(Alias ?? string.Empty);
}
