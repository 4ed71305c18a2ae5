using System.Collections.Concurrent;
using System.Diagnostics;

namespace RENLAVIA.CorePublic;

/// <summary>
/// Examples demonstrating how to use StopwatchHelper for performance timing
/// </summary>
public static class StopwatchHelperExamples
{
  /// <summary>
  /// Basic usage: timing a single operation
  /// </summary>
  public static void BasicTimingExample()
  {
    var timer = new StopwatchHelper("Processing Pipeline");

    // Simulate some work
    Thread.Sleep(100);
    // Verbose is left at Debug, so this records only when HelperMethods.DebugMode is on. Otherwise
    // both overviews print "No Entries...".
    timer.TimeIt("Load Data");

    Thread.Sleep(50);
    timer.TimeIt("Process Data");

    Thread.Sleep(75);
    timer.TimeIt("Save Results");

    // Display results
    Console.WriteLine(timer.GetOrderedOverview());
    Console.WriteLine(timer.GetChronologicalOverview());
  }

  /// <summary>
  /// Accumulative timing: adding time to existing labels
  /// </summary>
  public static void AccumulativeTimingExample()
  {
    var timer = new StopwatchHelper("Loop Processing");

    for (int i = 0; i < 5; i++)
    {
      Thread.Sleep(20);
      // The same title on each pass accumulates into one entry, ending at 5 uses.
      timer.CreateOrAdd("Database Query"); // Accumulates time

      Thread.Sleep(10);
      timer.CreateOrAdd("Data Processing"); // Accumulates time

      Thread.Sleep(5);
      timer.CreateOrAdd("Validation"); // Accumulates time
    }

    Console.WriteLine(timer.ToString());
  }

  /// <summary>
  /// Combining multiple timers (e.g., from parallel processing)
  /// </summary>
  public static void CombiningTimersExample()
  {
    var timers = new List<StopwatchHelper>();

    // Simulate parallel workers
    for (int i = 0; i < 3; i++)
    {
      var worker = new StopwatchHelper($"Worker {i}");
      Thread.Sleep(30);
      // Entry titles match across workers, so Combined merges "Initialize" into one entry with 3
      // uses.
      worker.TimeIt("Initialize");

      Thread.Sleep(50);
      worker.TimeIt("Process Batch");

      timers.Add(worker);
    }

    // Combine all worker timings
    var combined = StopwatchHelper.Combined(timers);
    // Null only when the list holds no non-null helper.
    if (combined == null)
    {
      Console.WriteLine("No timing data available");
      return;
    }
    Console.WriteLine("Combined Timing Data:");
    Console.WriteLine(combined.GetOrderedOverview());
  }

  /// <summary>
  /// Advanced: ImportEntriesFrom and Clear for timer management
  /// </summary>
  public static void AdvancedTimingExample()
  {
    var mainTimer = new StopwatchHelper("Main Process");

    Thread.Sleep(100);
    mainTimer.TimeIt("Phase 1: Setup");

    // Sub-process with its own timer
    var subTimer = new StopwatchHelper("Sub Process");
    Thread.Sleep(50);
    subTimer.TimeIt("Sub Task A");

    Thread.Sleep(30);
    subTimer.TimeIt("Sub Task B");

    // Import sub-timer entries
    mainTimer.ImportEntriesFrom(subTimer);

    Thread.Sleep(75);
    mainTimer.TimeIt("Phase 2: Finalize");

    // Clear and reuse
    mainTimer.Clear("New Operation");
    Thread.Sleep(25);
    mainTimer.TimeIt("Quick Task");

    // Final statistics
    Console.WriteLine($"Total elapsed: {mainTimer.TotalElapsed.ToReadableString()}");
    // Clear dropped everything before "Quick Task", so this prints 1.
    Console.WriteLine($"Number of entries: {mainTimer.Times.Count}");

    // Manual reset if needed
    mainTimer.Stopwatch.Reset();
    mainTimer.Stopwatch.Start();
  }

  /// <summary>
  /// Verbose mode demonstration
  /// </summary>
  public static void VerboseModeExample()
  {
    // Critical operation - always show timing
    var criticalTimer = new StopwatchHelper("Production Code")
    {
      Verbose = StopwatchHelper.VerboseModes.Always
    };

    Thread.Sleep(50);
    criticalTimer.TimeIt("Critical Operation");

    // Manual string retrieval
    string? timingString = criticalTimer.TimeIt("Another Operation");
    if (!string.IsNullOrEmpty(timingString))
    {
      Console.WriteLine(timingString);
    }
  }

  /// <summary>
  /// Real-world example: Performance profiling a data pipeline
  /// </summary>
  public static void RealWorldPipelineExample()
  {
    var pipeline = new StopwatchHelper("ETL Pipeline")
    {
      Verbose = StopwatchHelper.VerboseModes.Always
    };

    // Extract
    Thread.Sleep(150);
    pipeline.CreateOrAdd("Extract: Load CSV");

    Thread.Sleep(100);
    pipeline.CreateOrAdd("Extract: Validate Schema");

    // Transform
    for (int i = 0; i < 10; i++)
    {
      Thread.Sleep(20);
      // Ten passes leave these two titles with 10 uses each.
      pipeline.CreateOrAdd("Transform: Clean Data");

      Thread.Sleep(10);
      pipeline.CreateOrAdd("Transform: Enrich");
    }

    // Load
    Thread.Sleep(200);
    pipeline.CreateOrAdd("Load: Bulk Insert");

    Thread.Sleep(50);
    pipeline.CreateOrAdd("Load: Update Indexes");

    // Analyze performance bottlenecks
    Console.WriteLine("=== ETL Performance Report ===");
    Console.WriteLine(pipeline.GetOrderedOverview());

    Console.WriteLine("\n=== Chronological Flow ===");
    Console.WriteLine(pipeline.GetChronologicalOverview());

    // Identify slowest operations
    var slowest = pipeline.Times.OrderByDescending(e => e.Duration).ToList();
    foreach (var entry in slowest)
    {
      // TotalElapsed is cached until Times changes, so reading it on every pass does not re-sum.
      var percentage = (double)entry.Duration.Ticks / pipeline.TotalElapsed.Ticks * 100;
      if (percentage > 30)
      {
        Console.WriteLine($"WARNING: '{entry.Name}' took {percentage:N1}% of total time!");
      }
    }
  }

  /// <summary>
  /// Parallel processing with thread-safe time aggregation
  /// </summary>
  public static void ParallelProcessingExample()
  {
    var items = Enumerable.Range(0, 1000).ToArray();

    var mainHelper = new StopwatchHelper("Parallel Example");
    mainHelper.Verbose = StopwatchHelper.VerboseModes.Always;

    // Thread-safe collection for helpers
    var threadHelpers = new ConcurrentBag<StopwatchHelper>();

    Console.WriteLine($"Processing {items.Length} items in parallel...\n");

    // Start measuring total parallel execution
    var parallelStopwatch = Stopwatch.StartNew();

    // Process items in parallel
    Parallel.ForEach(items, new ParallelOptions { MaxDegreeOfParallelism = 4 }, (item, state, threadIndex) =>
    {
      // Each item gets its own StopwatchHelper
      var threadHelper = new StopwatchHelper($"Thread-{threadIndex}");
      threadHelper.Verbose = StopwatchHelper.VerboseModes.Always;

      // Simulate different operations
      Thread.Sleep(5);
      threadHelper.CreateOrAdd("Load Item");

      if (item % 10 == 0) // Special operation for every 10th item
      {
        Thread.Sleep(2);
        threadHelper.CreateOrAdd("Validate");
      }

      Thread.Sleep(3);
      threadHelper.CreateOrAdd("Process");

      Thread.Sleep(2);
      threadHelper.CreateOrAdd("Save");

      // Add this item's timing data to the collection
      threadHelpers.Add(threadHelper);
    });

    parallelStopwatch.Stop();

    // Merge parallel results
    mainHelper.AddParallelSection("Parallel Processing", parallelStopwatch.Elapsed, threadHelpers);

    // Display results
    Console.WriteLine("=== Results with Parallel Section ===");
    Console.WriteLine(mainHelper.GetOrderedOverview());

    Console.WriteLine("\n=== Statistics ===");
    Console.WriteLine($"Total threads used: {threadHelpers.Count}");
  }

  /// <summary>
  /// Real-world example: Analyzing timing for a multi-floor building
  /// </summary>
  public static void RealWorldParallelExample()
  {
    var floors = Enumerable.Range(0, 100).ToArray(); // 100 floors

    var mainHelper = new StopwatchHelper("Building Analysis") { Verbose = StopwatchHelper.VerboseModes.Always };

    Console.WriteLine($"Analyzing {floors.Length} floors...\n");

    // Sequential setup
    Thread.Sleep(50);
    mainHelper.TimeIt("Load Building Data");

    Thread.Sleep(30);
    mainHelper.TimeIt("Validate Inputs");

    // Parallel processing for first stage
    var geometryHelpers = new ConcurrentBag<StopwatchHelper>();
    var geometryStopwatch = Stopwatch.StartNew();

    Parallel.ForEach(floors, new ParallelOptions { MaxDegreeOfParallelism = 4 }, floor =>
    {
      // AddParallelSection reads only Times, so these helpers need no name.
      var helper = new StopwatchHelper();
      helper.Verbose = StopwatchHelper.VerboseModes.Always;

      // Simulate geometry processing per floor
      Thread.Sleep(2);
      helper.CreateOrAdd("Create Mesh");

      Thread.Sleep(1);
      helper.CreateOrAdd("Calculate Normals");

      Thread.Sleep(1);
      helper.CreateOrAdd("UV Mapping");

      geometryHelpers.Add(helper);
    });

    geometryStopwatch.Stop();
    mainHelper.AddParallelSection("Process Floor Geometry", geometryStopwatch.Elapsed, geometryHelpers);

    // Sequential merge
    Thread.Sleep(20);
    // AddParallelSection restarted mainHelper's stopwatch, so this measures only the merge.
    mainHelper.TimeIt("Merge Geometries");

    // Parallel analysis for second stage
    var analysisHelpers = new ConcurrentBag<StopwatchHelper>();
    var analysisStopwatch = Stopwatch.StartNew();

    Parallel.For(0, 50, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i =>
    {
      var helper = new StopwatchHelper();
      helper.Verbose = StopwatchHelper.VerboseModes.Always;

      // Simulate VSC calculations
      Thread.Sleep(10);
      helper.CreateOrAdd("Ray Tracing");

      Thread.Sleep(5);
      helper.CreateOrAdd("Intersection Tests");

      Thread.Sleep(2);
      helper.CreateOrAdd("Calculate Result");

      analysisHelpers.Add(helper);
    });

    analysisStopwatch.Stop();
    mainHelper.AddParallelSection("Daylight Analysis", analysisStopwatch.Elapsed, analysisHelpers);

    // Final sequential operations
    Thread.Sleep(40);
    mainHelper.TimeIt("Generate Report");

    // Display comprehensive results
    Console.WriteLine("=== Building Analysis Complete ===\n");
    Console.WriteLine(mainHelper.GetOrderedOverview());

    Console.WriteLine("\n");
    Console.WriteLine(mainHelper.GetChronologicalOverview());
  }

  /// <summary>
  /// Example showing how to use with custom partitioning
  /// </summary>
  public static void ParallelPartitionedExample()
  {
    var totalItems = 10000;
    var items = Enumerable.Range(0, totalItems).ToArray();

    var partitioner = Partitioner.Create(0, totalItems);

    var partitionHelpers = new ConcurrentBag<StopwatchHelper>();

    Console.WriteLine($"Processing {totalItems} items in parallel with partitioning...\n");

    Parallel.ForEach(partitioner, (range, state) =>
    {
      var helper = new StopwatchHelper($"Partition[{range.Item1}-{range.Item2}]");
      helper.Verbose = StopwatchHelper.VerboseModes.Always;

      for (int i = range.Item1; i < range.Item2; i++)
      {
        // Simulate work
        Thread.Sleep(0);
        // Every index in a partition adds one use. Combined then holds 10000 uses for this title
        // and for "Color Assignment", and 100 for "VSC Calculation".
        helper.CreateOrAdd("Ray Intersection");

        if (i % 100 == 0)
        {
          Thread.Sleep(1);
          helper.CreateOrAdd("VSC Calculation");
        }

        helper.CreateOrAdd("Color Assignment");
      }

      partitionHelpers.Add(helper);
    });

    // Combine and display
    var combined = StopwatchHelper.Combined(partitionHelpers);
    if (combined == null)
    {
      Console.WriteLine("No timing data collected");
      return;
    }

    Console.WriteLine("=== Combined Partition Results ===");
    Console.WriteLine(combined.GetOrderedOverview());

    // Show partition statistics
    Console.WriteLine("\n=== Partition Statistics ===");
    Console.WriteLine($"Number of partitions: {partitionHelpers.Count}");
    // Reached only when Combined found a helper, so Count is at least one.
    Console.WriteLine($"Items per partition: ~{totalItems / partitionHelpers.Count:F0}");
    Console.WriteLine($"Total elapsed (all threads): {combined.TotalElapsed.ToReadableString()}");
  }

  /// <summary>
  /// Example using Task-based parallel processing
  /// </summary>
  public static void TaskBasedParallelExample()
  {
    var tasks = new List<Task<StopwatchHelper>>();

    // Create independent tasks
    Console.WriteLine("Processing 5 independent tasks in parallel...\n");

    for (int i = 0; i < 5; i++)
    {
      // The for variable is shared across iterations, so each task needs its own copy of the id.
      int taskId = i;
      var task = Task.Run(() =>
      {
        var helper = new StopwatchHelper($"Task-{taskId}") { Verbose = StopwatchHelper.VerboseModes.Always };

        // Each task does its own operations
        Thread.Sleep(50 + (taskId * 10));
        // Titles include the task id, so Combined keeps 15 separate entries with 1 use each.
        helper.CreateOrAdd($"Task {taskId} Setup");

        Thread.Sleep(100);
        helper.CreateOrAdd($"Task {taskId} Processing");

        Thread.Sleep(30);
        helper.CreateOrAdd($"Task {taskId} Cleanup");

        return helper;
      });

      tasks.Add(task);
    }

    // Wait for all tasks to complete
    Task.WaitAll(tasks.ToArray());

    // Collect and combine results
    var helpers = tasks.Select(t => t.Result).ToList();
    var combined = StopwatchHelper.Combined(helpers);
    if (combined == null)
    {
      Console.WriteLine("No timing data collected");
      return;
    }

    Console.WriteLine("=== Combined Task Results ===");
    Console.WriteLine(combined.GetOrderedOverview());

    // Show individual task timings
    Console.WriteLine("\n=== Individual Task Timings ===");
    foreach (var helper in helpers.OrderBy(h => h.Name))
    {
      Console.WriteLine($"\n{helper.Name}:");
      // This sums the three entries of this task only.
      Console.WriteLine($"  Total time: {helper.TotalElapsed.ToReadableString()}");
      Console.WriteLine($"  Operations: {helper.Times.Count}");
    }
  }
}
