namespace uSync.Expansions.Core;

/// <summary>
///  Extension methods for [Byte][Int][Long] Sizes
/// </summary>
public static class NumberExtensions
{
    /// <summary>
    ///  Return the unit value for a given size.
    /// </summary>
    /// <remarks>
    ///  int kilobytes = size.GetUnitValue(1024);
    ///  int megabytes = size.GetUnitValue(1024 * 1024);
    /// </remarks>
    public static int GetUnitValue(this int value, int units)
        => (value - (value % units)) / units;
}
