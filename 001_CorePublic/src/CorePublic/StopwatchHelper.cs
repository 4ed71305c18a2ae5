/*
 * Records consecutive timing segments from one running Stopwatch: each TimeIt or CreateOrAdd call
 * stops the watch, files the time elapsed since the previous call, construction or Clear under a
 * title, then restarts it. Entries live both in the ordered Times list and in _timesLookup keyed
 * by title. Every change bumps _currentVersion under _timesLock so that TotalElapsed can cache its
 * sum. Recording is skipped unless HelperMethods.DebugMode is true or Verbose is Always.
 * Per-thread helpers are merged with Combined or folded into one entry by AddParallelSection, and
 * the two overview methods render the entries as text bar charts.
 */
namespace RENLAVIA.CorePublic;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Rhino;
using Rhino.Geometry;


public class StopwatchHelper {

    /// <summary>
    /// Guards Times and both version counters. It is also held around AddOrUpdate; the callbacks
    /// take it again, which works because Monitor locks are reentrant on the same thread.
    /// </summary>
    private readonly object _timesLock = new();
    /// <summary>
    /// Maps a title to the same Entry object held in Times, so an in-place increase through the
    /// lookup also changes what the list shows.
    /// </summary>
    private readonly ConcurrentDictionary<string, Entry> _timesLookup = [];
    /// <summary>
    /// Valid only while _cacheVersion equals _currentVersion; every add, clear or in-place increase
    /// bumps _currentVersion.
    /// </summary>
    private TimeSpan? _cachedTotal;
    private int _cacheVersion = 0;
    private int _currentVersion = 0;

    /// <summary>
    /// The Debug default means nothing is recorded in builds where HelperMethods.DebugMode is
    /// false.
    /// </summary>
    public VerboseModes Verbose { get; set; } = VerboseModes.Debug;
    public string Name { get; set; }
    public Stopwatch Stopwatch { get; set; } = new();
    public List<Entry> Times { get; set; } = [];

    /// <summary>
    /// Merges by title. A new title gets a copied entry appended, and an existing title gets the
    /// duration and uses added; for example, own "Load" 2 ms/1 use plus imported "Load" 3 ms/2 uses
    /// gives 5 ms/3 uses. There is no DebugMode check here.
    /// </summary>
    public void ImportEntriesFrom(StopwatchHelper other) {
        if (other == null) return;
        foreach (Entry entry in other.Times) {
            lock (_timesLock) _ = _timesLookup.AddOrUpdate(entry.Name,
                _ => {
                    // Copies the entry instead of sharing it, so later increases here leave the
                    // other helper's entry untouched; the timestamps are fresh.
                    Entry newEntry = new(entry.Name, entry.Duration) { Uses = entry.Uses };
                    lock (_timesLock) {
                        Times.Add(newEntry);
                        _currentVersion++;
                    }
                    return newEntry;
                },
                (_, existing) => {
                    existing.IncreaseThreadSafe(entry.Duration, entry.Uses);
                    lock (_timesLock) {
                        // The list is unchanged, but a duration changed in place, so the cached
                        // total must be invalidated.
                        _currentVersion++;
                    }
                    return existing;
                });
        }
    }

    /// <summary>
    /// Sums recorded entry durations, not the live stopwatch. Before any write both versions are 0
    /// and the cache is null, so this yields zero.
    /// </summary>
    public TimeSpan TotalElapsed {
        get {
            lock (_timesLock) {
                if (_cacheVersion != _currentVersion) {
                    _cachedTotal = new TimeSpan(Times.Sum(t => t.Duration.Ticks));
                    _cacheVersion = _currentVersion;
                }
                return _cachedTotal ?? TimeSpan.Zero;
            }
        }
    }

    /// <summary>
    /// Returns null when others is empty or holds only nulls. The name passes through the
    /// constructor again, so it gets wrapped, for example "[StopwatchHelper.cs, Combined() [Foo.cs,
    /// Run() ]]".
    /// </summary>
    public static StopwatchHelper Combined(IEnumerable<StopwatchHelper> others) {
        StopwatchHelper combined = null;
        foreach (StopwatchHelper other in others) {
            if (other != null) {
                if (null == combined) {
                    combined = new(other.Name);
                    // The combined helper only holds imported data, so its own clock is stopped.
                    combined.Stopwatch.Stop();
                }
                combined.ImportEntriesFrom(other);
            }
        }
        return combined;
    }

    /// <summary>
    /// The values are powers of two so they combine; for example, RhinoConsole | DebugWriteLine is
    /// 3.
    /// </summary>
    [Flags]
    public enum OutputTargets
    {
        RhinoConsole = 1,
        DebugWriteLine = 2,
        ConsoleWriteLine = 4,
    }

    /// <summary>
    /// Controls when this specific StopwatchHelper instance should output timing information.
    /// Mode 0: Uses global HelperMethods.DebugMode setting - stopwatch operations are skipped 
    ///         when not in debug mode for optimal performance.
    /// Mode 1: Ignores global debug setting - always records timing information regardless of mode.
    /// </summary>
    public enum VerboseModes
    {
        Debug = 0,
        Always = 1
    }
    public OutputTargets Targets { get; set; } = OutputTargets.RhinoConsole;


    /// <summary>
    /// constructor with options for auto naming
    /// </summary>
    /// <param name="name"></param>
    /// <param name="caller"></param>
    /// <param name="filePath"></param>
    public StopwatchHelper(string name = "", [CallerMemberName] string caller = "", [CallerFilePath] string filePath = "") {
        // Uses whichever separator comes last, so both Windows and Unix paths work; with neither
        // present, the index is -1 and the whole string is kept.
        int lastIndex = Math.Max(filePath.LastIndexOf('\\'), filePath.LastIndexOf('/'));
        string callerFileName = lastIndex >= 0 ? filePath[(lastIndex + 1)..] : filePath; // Get file name without path, if any path included.
        // For example, name "Mesh", caller "Run" and file "C:\src\Foo.cs" give "[Foo.cs, Run()
        // Mesh]".
        Name = $"[{callerFileName}, {caller}() {name}]";
        // Starting here makes the first entry cover the span from construction to the first
        // recording call.
        Stopwatch.Start();
    }

    /// <summary>
    /// Stupid yes. Added locking in case calls are from different threads.
    /// Stop, save passed as name, restart, return time log, restart stopwatch
    /// </summary>
    /// <param name="title"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string TimeIt(string title) {
        // The empty string signals that nothing was recorded; TimeItConsole relies on it.
        if (!HelperMethods.DebugMode && Verbose == VerboseModes.Debug) {
            return string.Empty;
        }

        Stopwatch.Stop();
        TimeSpan elapsed = Stopwatch.Elapsed;

        // Create and add entry
        Entry newEntry = new(title, elapsed);
        lock (_timesLock) {
            Times.Add(newEntry);
            _currentVersion++;
        }
        // Overwrites any earlier lookup entry for this title while Times keeps both, so a later
        // CreateOrAdd with the same title adds to this newest entry.
        _ = _timesLookup[title] = newEntry;

        string output = $"{Name} / {title}: {elapsed.ToShortString()}";

        // The watch was stopped at the start, so the bookkeeping above is not counted in the next
        // segment.
        Stopwatch.Restart();
        return output;
    }

    /// <summary>
    /// only for debug purposes
    /// </summary>
    /// <param name="title"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void TimeItConsole(string title) {
        string output = TimeIt(title);
        if (string.IsNullOrEmpty(output)) {
            return;
        }

        // Writes to the Rhino console regardless of Targets.
        RhinoApp.WriteLine(output);
    }

    /// <summary>
    /// output the timing to whereever, where whereever should be controlled from a setting.
    /// </summary>
    /// <param name="s"></param>
    public void Print(string s) {
        if (string.IsNullOrEmpty(s))
            return;

        if (Targets.HasFlag(OutputTargets.RhinoConsole))
            RhinoApp.WriteLine(s);

        if (Targets.HasFlag(OutputTargets.DebugWriteLine))
            System.Diagnostics.Debug.WriteLine(s);

        if (Targets.HasFlag(OutputTargets.ConsoleWriteLine))
            Console.WriteLine(s);
    }

    /// <summary>
    /// The attribute argument "" passes this instance to the handler's constructor, so formatting
    /// is skipped when no target flag is set. A null result means disabled; unlike Print(string),
    /// an empty result is still written.
    /// </summary>
    public void Print([InterpolatedStringHandlerArgument("")] ref PrintInterpolatedStringHandler handler) {
        string output = handler.ToStringAndClear();
        if (output is null)
            return;

        if (Targets.HasFlag(OutputTargets.RhinoConsole))
            RhinoApp.WriteLine(output);

        if (Targets.HasFlag(OutputTargets.DebugWriteLine))
            System.Diagnostics.Debug.WriteLine(output);

        if (Targets.HasFlag(OutputTargets.ConsoleWriteLine))
            Console.WriteLine(output);
    }

    /// <summary>
    /// True when any of the three known flags is set.
    /// </summary>
    private bool ShouldPrint() =>
        Targets.HasFlag(OutputTargets.RhinoConsole) ||
        Targets.HasFlag(OutputTargets.DebugWriteLine) ||
        Targets.HasFlag(OutputTargets.ConsoleWriteLine);

    [InterpolatedStringHandler]
    public ref struct PrintInterpolatedStringHandler
    {
        private DefaultInterpolatedStringHandler _handler;
        private readonly bool _enabled;

        /// <summary>
        /// literalLength and formattedCount are buffer size hints. The constructor has no out bool
        /// parameter, so the argument expressions are still evaluated; only their formatting is
        /// skipped.
        /// </summary>
        public PrintInterpolatedStringHandler(int literalLength, int formattedCount, StopwatchHelper output)
        {
            _enabled = output.ShouldPrint();
            _handler = _enabled
                ? new DefaultInterpolatedStringHandler(literalLength, formattedCount)
                : default;
        }

        public void AppendLiteral(string s)
        {
            if (_enabled)
                _handler.AppendLiteral(s);
        }

        public void AppendFormatted<T>(T value)
        {
            if (_enabled)
                _handler.AppendFormatted(value);
        }

        /// <summary>
        /// Returns null when disabled, which Print treats as "write nothing".
        /// </summary>
        public string ToStringAndClear() =>
            _enabled ? _handler.ToStringAndClear() : null;
    }


    /// <summary>
    /// A non-empty name replaces Name as given, without the bracketed file and caller wrapping the
    /// constructor adds.
    /// </summary>
    public void Clear(string name = "") {
        if (!string.IsNullOrEmpty(name)) {
            Name = name;
        }
        lock (_timesLock) {
            Times.Clear();
            _currentVersion++;
        }
        _timesLookup.Clear();
        Stopwatch.Restart();
    }

    /// <summary>
    /// Stop, save passed as name, restart stopwatch.
    /// The title can be null to reset the stopwatch without creating a log entry.
    /// </summary>
    /// <param name="title"></param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void CreateOrAdd(string title) {
        if (!HelperMethods.DebugMode && Verbose == VerboseModes.Debug) {
            return;
        }
        Stopwatch.Stop();

        // A null title discards the elapsed time and only restarts the watch.
        if (null == title) {
            Stopwatch.Restart();
            return;
        }

        TimeSpan elapsed = Stopwatch.Elapsed;

        // Check if entry with this title already exists (under the lock, so each callback runs once)
        lock (_timesLock) _ = _timesLookup.AddOrUpdate(title,
            _ => {
                Entry newEntry = new(title, elapsed);
                lock (_timesLock) {
                    Times.Add(newEntry);
                    _currentVersion++;
                }
                return newEntry;
            },
            (_, existing) => {
                // The existing entry keeps its first StartTime, so the chronological view places
                // it at its first occurrence.
                existing.IncreaseThreadSafe(elapsed);
                lock (_timesLock) {
                    _currentVersion++;
                }
                return existing;
            });

        Stopwatch.Restart();
    }

    /// <summary>
    /// Adds a log entry for a parallel section, with aggregated sub-entries from all threads.
    /// </summary>
    /// <param name="name">The name of the parallel section (e.g., "Arc Creation").</param>
    /// <param name="wallClockTime">The actual elapsed time for the parallel section.</param>
    /// <param name="threadResults">The StopwatchHelper results from each thread/task.</param>
    public void AddParallelSection(string name, TimeSpan wallClockTime, IEnumerable<StopwatchHelper> threadResults) {
        if (!HelperMethods.DebugMode && Verbose == VerboseModes.Debug) {
            return;
        }

        if (threadResults == null)
            return;

        // Aggregate sub-entries from all thread results
        Dictionary<string, (TimeSpan TotalDuration, int TotalUses)> aggregatedSubs = [];
        foreach (StopwatchHelper result in threadResults) {
            if (result == null)
                continue;

            foreach (Entry entry in result.Times) {
                if (aggregatedSubs.ContainsKey(entry.Name)) {
                    (TimeSpan existingDuration, int existingUses) = aggregatedSubs[entry.Name];
                    aggregatedSubs[entry.Name] = (existingDuration + entry.Duration, existingUses + entry.Uses);
                } else {
                    aggregatedSubs[entry.Name] = (entry.Duration, entry.Uses);
                }
            }
        }

        // Create the main entry with sub-entries
        List<SubEntry> subEntries = aggregatedSubs
            .Select(kvp => new SubEntry(kvp.Key, kvp.Value.TotalDuration, kvp.Value.TotalUses))
            .OrderByDescending(se => se.TotalDuration)
            .ToList();

        Entry sectionEntry = new(name, wallClockTime) {
            Uses = 1,
            SubEntries = subEntries.Count > 0 ? subEntries : null
        };

        lock (_timesLock) {
            Times.Add(sectionEntry);
            _currentVersion++;
        }
        // Replaces any earlier lookup entry with this name, so a later CreateOrAdd with the same
        // name adds to this section entry.
        _timesLookup[name] = sectionEntry;

        Stopwatch.Restart();
    }

    /// <summary>
    /// Lists the entries longest first as a bar chart. depth indents the header, rows and sub-rows
    /// by four spaces per level, but not the footer.
    /// </summary>
    public string GetOrderedOverview(int depth = 0) {
        if (Times.Count == 0) {
            return "Timings " + Name + ": No Entries...";
        }

        StringBuilder overview = new();

        // First pass: total ticks, the longest duration, and the widest name and use count, which
        // set the column widths.
        long total = 0;
        long highest = 0;
        int nameLength = 0;
        int maxUsesLength = 0;
        foreach (Entry time in Times) {
            total += time.Duration.Ticks;
            if (time.Duration.Ticks > highest) {
                highest = time.Duration.Ticks;
            }

            int currLength = time.Name?.Length ?? 0;
            if (currLength > nameLength) {
                nameLength = currLength;
            }

            // Track uses column width
            int usesWidth = time.Uses.ToString().Length;
            if (usesWidth > maxUsesLength) {
                maxUsesLength = usesWidth;
            }
        }

        // Indent for depth
        if (depth > 0) {
            _ = overview.Append(new string(' ', depth * 4));
        }

        TimeSpan totalTime = new(total);
        // The bar column width is the longest entry's share of 20 characters, rounded up; for
        // example, 30 ms out of 60 ms gives 10.
        int spaces = (int)Math.Ceiling(20 * highest / (double)total);
        _ = overview.AppendFormat("/*{1} Timings for {0}*\\\n", (Name + " ").PadRight(5 + nameLength + maxUsesLength + 19, '='), "".PadLeft(spaces - 1, '='));

        foreach (Entry t in Times.OrderByDescending(e => e.Duration)) {
            // Replaces a null name on the stored entry itself so that the padding below works.
            t.Name ??= "";

            if (depth > 0) {
                _ = overview.Append(new string(' ', depth * 4));
            }
            // Each row holds a bar of round(share × 20) characters, the name, the duration, the
            // percentage of the summed total, the uses and the average per use; for example, 15 ms
            // of 60 ms with 3 uses gives 5 characters, 25.0% and 5 ms each.
            _ = overview.AppendFormat("{0} {1} {2} {3}% ({4} uses, {5} each)\n",
                StringHelper.Spacer((int)Math.Round(t.Duration.Ticks / (double)totalTime.Ticks * 20)).PadLeft(spaces),
                t.Name.PadRight(nameLength + 1),
                t.Duration.ToShortString().PadLeft(8),
                (t.Duration.Ticks / (double)totalTime.Ticks * 100).ToString("N1").PadLeft(6),
                t.Uses.ToString().PadRight(maxUsesLength),
                new TimeSpan(t.Duration.Ticks /t.Uses).ToShortString().PadLeft(6));

            // Output sub-entries if present (stacked bar)
            if (t.SubEntries != null && t.SubEntries.Count > 0) {
                // The sub-name column width comes from this entry's sub-entries only.
                int subNameLength = t.SubEntries.Max(se => se.Name?.Length ?? 0);

                foreach (SubEntry subEntry in t.SubEntries) {
                    if (subEntry.Name == null)
                        continue;

                    if (depth > 0) {
                        _ = overview.Append(new string(' ', depth * 4));
                    }

                    // Calculate segment width based on TotalDuration
                    string subSpaces = StringHelper.Spacer((int)Math.Round(subEntry.TotalDuration.Ticks / (double)totalTime.Ticks * 20));
                    double currentSpaceFact = subEntry.TotalDuration.Ticks / (double)t.Duration.Ticks * 100;

                    _ = overview.AppendFormat("     {0} {1} {2}% of wall time ({3} uses)\n",
                        subSpaces.PadLeft(Math.Max(0, spaces - 5), '-'), // -5 to show hierarchy
                        subEntry.Name.PadRight(subNameLength + 1),
                        currentSpaceFact.ToString("N1").PadLeft(6),
                        subEntry.TotalUses.ToString());
                }
            }
        }

        _ = overview.AppendFormat("\\{1} Total {0}*/", (totalTime.ToReadableString() + " ").PadRight(Name.Length + 17 + maxUsesLength + 24, '='), "".PadLeft(spaces - 1, '='));

        return overview.ToString();
    }

    public override string ToString() {
        return GetOrderedOverview();
    }

    /// <summary>
    /// Shows the same rows ordered by start time with a time-of-day stamp in place of use counts;
    /// an empty list gives a message without the name.
    /// </summary>
    public string GetChronologicalOverview(int depth = 0) {
        if (Times.Count == 0) {
            return "No Entries...";
        }

        StringBuilder overview = new();

        long total = 0;
        long highest = 0;
        int nameLength = 0;
        foreach (Entry time in Times) {
            total += time.Duration.Ticks;
            if (time.Duration.Ticks > highest) {
                highest = time.Duration.Ticks;
            }

            int currLength = time.Name?.Length ?? 0;
            if (currLength > nameLength) {
                nameLength = currLength;
            }
        }

        TimeSpan totalTime = new(total);
        int spaces = (int)Math.Ceiling(20 * highest / (double)total);
        // Clamped at zero so that the header and footer padding never receive a negative width.
        int spacesBeforePipe = Math.Max(0, spaces - 12); // Stack towards nearest pipe

        // Indent for depth
        if (depth > 0) {
            _ = overview.Append(new string(' ', depth * 4));
        }


        _ = overview.AppendFormat("/*{1} Chronological Overview for {0}*\\\n", (Name + " ").PadRight(4 + nameLength, '='), "".PadLeft(spacesBeforePipe, '='));


        // Sort by start time for chronological display
        foreach (Entry t in Times.OrderBy(e => e.StartTime)) {
            if (depth > 0) {
                _ = overview.Append(new string(' ', depth * 4));
            }
            _ = overview.AppendFormat("{0} {1} {2} {3}% ({4})\n",
                StringHelper.Spacer((int)Math.Round(t.Duration.Ticks / (double)totalTime.Ticks * 20)).PadLeft(spaces),
                t.Name.PadRight(nameLength + 1),
                t.Duration.ToShortString().PadLeft(8),
                (t.Duration.Ticks / (double)totalTime.Ticks * 100).ToString("N1").PadLeft(6),
                t.StartTime.ToString("HH:mm:ss.fff").PadRight(12));

            // Output sub-entries if present (stacked bar)
            if (t.SubEntries != null && t.SubEntries.Count > 0) {
                int subNameLength = t.SubEntries.Max(se => se.Name?.Length ?? 0);

                foreach (SubEntry subEntry in t.SubEntries) {
                    if (subEntry.Name == null)
                        continue;

                    if (depth > 0) {
                        _ = overview.Append(new string(' ', depth * 4));
                    }

                    // Calculate segment width based on TotalDuration
                    string subSpaces = StringHelper.Spacer((int)Math.Round(subEntry.TotalDuration.Ticks / (double)totalTime.Ticks * 20));
                    double currentSpaceFact = subEntry.TotalDuration.Ticks / (double)t.Duration.Ticks * 100;

                    _ = overview.AppendFormat("     {0} {1} {2}% of wall time ({3} uses)\n",
                        subSpaces.PadLeft(Math.Max(0, spaces - 5), '-'), // -5 to show hierarchy
                        subEntry.Name.PadRight(subNameLength + 1),
                        currentSpaceFact.ToString("N1").PadLeft(6),
                        subEntry.TotalUses.ToString());
                }
            }
        }

        if (depth > 0) {
            _ = overview.Append(new string(' ', depth * 4));
        }
        _ = overview.AppendFormat("\\*{1} Total {0}*/", (totalTime.ToReadableString()+" ").PadRight(Name.Length + 12, '='), "".PadLeft(Math.Max(0, spacesBeforePipe + 10), '=')) ;

        return overview.ToString();
    }
    /// <summary>
    /// One named timing line: summed duration, use count and the span of time it covers, plus
    /// optional per-thread breakdown rows.
    /// </summary>
    public class Entry {
        /// <summary>
        /// Zero duration, with start and end taken from two separate reads of the clock.
        /// </summary>
        public Entry(string name) {
            Name = name;
            StartTime = DateTime.Now;
            EndTime = DateTime.Now;
        }

        public Entry(string name, TimeSpan duration) {
            Name = name;
            // The start is derived from creation time minus duration; for example, created at
            // 10:00:00.500 with 200 ms, StartTime is 10:00:00.300.
            StartTime = DateTime.Now - duration;
            EndTime = DateTime.Now;
            Duration = duration;
        }
        public string Name { get; set; }
        public DateTime StartTime { get; set; }
        public TimeSpan Duration { get; set; }
        public DateTime EndTime { get; set; }
        public int Uses { get; set; } = 1;
        /// <summary>
        /// A per-entry lock used only by IncreaseThreadSafe, separate from the owning helper's
        /// _timesLock.
        /// </summary>
        private readonly object _lock = new();


        /// <summary>
        /// The Increase overloads take no lock.
        /// </summary>
        public void Increase(TimeSpan span, int uses) {
            Duration += span;
            EndTime = DateTime.Now;
            Uses += uses;
        }

        public void Increase(TimeSpan span) {
            Duration += span;
            EndTime = DateTime.Now;
            Uses++;
        }

        /// <summary>
        /// The default of one use matches one CreateOrAdd call; ImportEntriesFrom passes the other
        /// entry's count.
        /// </summary>
        public void IncreaseThreadSafe(TimeSpan span, int uses = 1) {
            lock (_lock) {
                Duration += span;
                EndTime = DateTime.Now;
                Uses += uses;
            }
        }

        /// <summary>
        /// Sub-entries for parallel sections, showing per-owner breakdown.
        /// </summary>
        public List<SubEntry> SubEntries { get; set; }
    }

    /// <summary>
    /// Represents a sub-entry within a parallel section (aggregated from all threads).
    /// </summary>
    public class SubEntry {
        /// <summary>
        /// The average is the total divided by uses, for example 30 ms over 4 uses gives 7.5 ms;
        /// with zero uses it is zero, avoiding division by zero.
        /// </summary>
        public SubEntry(string name, TimeSpan totalDuration, int totalUses) {
            Name = name;
            TotalDuration = totalDuration;
            TotalUses = totalUses;
            AvgDuration = totalUses > 0 ? new TimeSpan(totalDuration.Ticks / totalUses) : TimeSpan.Zero;
        }
        public string Name { get; set; }
        public TimeSpan AvgDuration { get; set; }
        public int TotalUses { get; set; }
        public TimeSpan TotalDuration { get; set; }
    }
}
