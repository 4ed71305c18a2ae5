using System.Globalization;

namespace RENLAVIA.CorePublic;

public static class TimeSpanExtensions {
    /// <summary>
    /// Compact duration for aligned columns: 850µs, 12.3ms, 4.56s, 3m 07s, 2h 05m.
    /// </summary>
    public static string ToShortString(this TimeSpan span) {
        // A tick is 100 ns, so Ticks / 10 is microseconds, truncated: 8505 ticks show as "850µs".
        // Negative spans also land in this branch.
        if (span.TotalMilliseconds < 1)
            return (span.Ticks / 10) + "µs";
        if (span.TotalSeconds < 1)
            return span.TotalMilliseconds.ToString("0.0", CultureInfo.InvariantCulture) + "ms";
        if (span.TotalMinutes < 1)
            return span.TotalSeconds.ToString("0.00", CultureInfo.InvariantCulture) + "s";
        // Minutes are truncated and seconds zero-padded, so 187 s shows "3m 07s". Hours above 24
        // stay in hours, for example "26h 05m".
        if (span.TotalHours < 1)
            return $"{(int)span.TotalMinutes}m {span.Seconds:00}s";
        return $"{(int)span.TotalHours}h {span.Minutes:00}m";
    }

    /// <summary>
    /// Full duration for summaries: "1d 2h 3m 4.567s"; below a second the short form.
    /// </summary>
    public static string ToReadableString(this TimeSpan span) {
        if (span.TotalSeconds < 1)
            return span.ToShortString();
        // Only whole milliseconds are kept, so ticks below a millisecond never show in the three
        // decimals.
        string seconds = (span.Seconds + span.Milliseconds / 1000.0).ToString("0.000", CultureInfo.InvariantCulture) + "s";
        if (span.TotalMinutes < 1)
            return seconds;
        if (span.TotalHours < 1)
            return $"{span.Minutes}m {seconds}";
        if (span.TotalDays < 1)
            return $"{span.Hours}h {span.Minutes}m {seconds}";
        return $"{(int)span.TotalDays}d {span.Hours}h {span.Minutes}m {seconds}";
    }
}
