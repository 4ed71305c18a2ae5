/*
 * Lists by name, comma-separated, every nonzero member of a flags enum that shares no bit with the
 * given value; with members 0, 1, 2 and 4 and value 3, only member 4 is listed.
 */
using System;
using System.Linq;

namespace RENLAVIA.CorePublic.Extensions;

public static class EnumExtensions
{
    /// <summary>
    ///     Bitmaskable flags string generator.
    /// </summary>
    public static string ToMissingFlagsString<T>(this T currentFlags) where T : struct, Enum
    {
        var allFlags = Enum.GetValues<T>();
        var currentValue = Convert.ToInt64(currentFlags);

        var missingFlags = allFlags.Where(flag =>
        {
            // Skip "None" if it has value 0
            var flagValue = Convert.ToInt64(flag);
            return flagValue != 0 && (currentValue & flagValue) == 0;
        });

        return string.Join(", ", missingFlags);
    }
}
