using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RENLAVIA.CorePublic;
using RENLAVIA.CorePublic.Extensions;
using RENLAVIA.CorePublic.Helpers;
using RENLAVIA.CorePublic.IFC;
using RENLAVIA.CorePublic.Setup;
using Xunit;

namespace RENLAVIA.Tests
{
  public class HelperTests
  {
    [Fact]
    public void ChangelogsAreReadFromTheEmbeddedXml()
    {
      var full = ChangelogHelper.ReadFullChangelog();
      Assert.Contains(full, c => c.Hash == "4370548" && c.Message == "First commit");
      Assert.NotEmpty(ChangelogHelper.ReadDashboardsChangelog());
      Assert.Contains("- **First commit** (4370548) - Seed - 2026-08-01", ChangelogHelper.FormatAsMarkdown(full));
      Assert.Equal("No changes found.", ChangelogHelper.FormatAsText(new List<ChangelogHelper.CommitEntry>()));
      Assert.True(ChangelogHelperTest.TestChangelogs());
    }

    [Fact]
    public void StopwatchRecordsAndAccumulatesEntries()
    {
#if DEBUG
      Assert.True(HelperMethods.DebugMode);
#endif
      var watch = new StopwatchHelper("run") { Verbose = StopwatchHelper.VerboseModes.Always };
      Thread.Sleep(5);
      Assert.Matches(@"^\[HelperTests.cs, StopwatchRecordsAndAccumulatesEntries\(\) run\] / load: [0-9.]+ms$", watch.TimeIt("load"));
      watch.CreateOrAdd("step");
      watch.CreateOrAdd("step");
      Assert.Equal(2, watch.Times.Single(t => t.Name == "step").Uses);
      Assert.True(watch.TotalElapsed >= TimeSpan.FromMilliseconds(5));
      string overview = watch.GetOrderedOverview();
      Assert.Contains("load", overview);
      Assert.Contains("Total", overview);
      var sections = new StopwatchHelper("sections") { Verbose = StopwatchHelper.VerboseModes.Always };
      for (int i = 0; i < 6; i++) // no entry takes a fifth of the total
        sections.AddParallelSection("section " + i, TimeSpan.FromSeconds(1), new[] { watch });
      Assert.Contains("of wall time", sections.GetOrderedOverview());
      Assert.Contains("of wall time", sections.GetChronologicalOverview());

      var silent = new StopwatchHelper();
      if (!HelperMethods.DebugMode)
        Assert.Equal(string.Empty, silent.TimeIt("skipped"));
      StopwatchHelperExamples.CombiningTimersExample();
    }


    [Fact]
    public void SmallPublicHelpersFormatAndSelect()
    {
      Assert.Equal("March", StringHelper.Month(3));
      Assert.Throws<ArgumentOutOfRangeException>(() => StringHelper.Month(13));
      Assert.Equal("1.5M", 1500000.0.ToKiloFormat());
      Assert.Equal("12.35k", 12345.ToKiloFormat());
      Assert.Equal("1200", StringHelper.GetFormattedValue(1234, -2));
      Assert.Equal(new[] { "A", "Z", "AA" }, StringHelper.GetAlphabetCombinations(27).Where((_, i) => i == 0 || i >= 25));
      Assert.Equal(new List<int> { 2, 0, 1 }, StringHelper.SortStringList(new List<string> { "c", "a", "b" }));

      Assert.Equal("Write", (System.IO.FileAccess.Read).ToMissingFlagsString());
      Assert.Equal(new[] { 0, 2, 4 }, Enumerable.Range(0, 6).TakeEveryNth(2));
      Assert.Equal(new[] { (10, 0), (20, 1) }, new[] { 10, 20 }.WithIndex());
      Assert.Equal(new[] { 3, 2, 1 }, new[] { 4 }.SelectManyRecursive(i => i > 1 ? new[] { i - 1 } : new int[0]));

      PendingIfcImportPath.Set("model.ifc");
      Assert.Equal("model.ifc", PendingIfcImportPath.Take());
      Assert.Null(PendingIfcImportPath.Take());

      Assert.Equal("ab@northwind.example", ConfigCorePublic.AuthorLibrary.Get(ConfigCorePublic.Authors.Selnovik).email);
      Assert.Contains(ConfigCorePublic.AssemblyVersion, ConfigCorePublic.DashboardSuffix);
    }
  }
}
