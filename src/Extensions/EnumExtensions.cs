/*
 * Bitwise helpers for DependencyFlags: Contains tests that every bit of the value is set, Remove
 * clears bits and Add sets them, each returning a new value since the enum is passed by value.
 */
using uSync.Core.Dependency;

namespace uSync.Expansions.Core.Extensions
{
    public static class EnumExtensions
    {
        public static bool Contains(this DependencyFlags flags, int value)
        {
            // A zero value always passes, because any flags ANDed with 0 equal 0.
            return ((int)flags & value) == value;
        }

        public static bool Contains(this DependencyFlags flags, DependencyFlags value)
        {
            return (flags & value) == value;
        }

        public static DependencyFlags Remove(this DependencyFlags flags, DependencyFlags valueToRemove)
        {
            var value = ((int)flags) & ~((int)valueToRemove);
            flags = (DependencyFlags)value;
            return (DependencyFlags)value;
        }

        public static DependencyFlags Add(this DependencyFlags flags, DependencyFlags valueToAdd)
        {
            return flags |= valueToAdd;
        }
    }
}
