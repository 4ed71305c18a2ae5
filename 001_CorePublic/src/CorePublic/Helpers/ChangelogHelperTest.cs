/*
 * Console smoke check for the changelog reader: it prints the commit count and a text rendering of
 * each log, then the combined text summary, and returns a boolean result. The readers catch their
 * own errors, so a missing or unreadable changelog shows up as a zero count, not as a false
 * result. False is returned only when an exception reaches the catch block here. Two thin wrappers
 * return the combined summary as Markdown or as text.
 */
using System;
using RENLAVIA.CorePublic.Helpers;

namespace RENLAVIA.CorePublic.Helpers
{
    /// <summary>
    /// Test class to verify changelog functionality
    /// </summary>
    public static class ChangelogHelperTest
    {
        /// <summary>
        /// Tests reading both changelogs and displays the output
        /// </summary>
        public static bool TestChangelogs()
        {
            Console.WriteLine("===========================================");
            Console.WriteLine("Testing Changelog System");
            Console.WriteLine("===========================================");
            Console.WriteLine();

            try
            {
                // Test reading full changelog
                Console.WriteLine("Reading full changelog...");
                var fullChangelog = ChangelogHelper.ReadFullChangelog();
                Console.WriteLine($"Found {fullChangelog.Count} commits in full changelog");
                
                // An empty list is reported as a message rather than treated as a failure, so the
                // check still passes when no changelog is present.
                if (fullChangelog.Count > 0)
                {
                    Console.WriteLine("\nFull Changelog:");
                    Console.WriteLine(ChangelogHelper.FormatAsText(fullChangelog));
                }
                else
                {
                    Console.WriteLine("No commits found in full changelog");
                }

                Console.WriteLine();
                Console.WriteLine("-------------------------------------------");
                Console.WriteLine();

                // Test reading dashboards changelog
                Console.WriteLine("Reading dashboards changelog...");
                var dashboardsChangelog = ChangelogHelper.ReadDashboardsChangelog();
                Console.WriteLine($"Found {dashboardsChangelog.Count} commits in dashboards changelog");
                
                if (dashboardsChangelog.Count > 0)
                {
                    Console.WriteLine("\nDashboards Changelog:");
                    Console.WriteLine(ChangelogHelper.FormatAsText(dashboardsChangelog));
                }
                else
                {
                    Console.WriteLine("No commits found in dashboards changelog");
                }

                Console.WriteLine();
                Console.WriteLine("-------------------------------------------");
                Console.WriteLine();

                // Test combined summary
                Console.WriteLine("Testing GetChangelogSummary():");
                // GetChangelogSummary reads both sources again, so this output repeats the lists
                // above under section headings.
                Console.WriteLine(ChangelogHelper.GetChangelogSummary("text"));

                Console.WriteLine();
                Console.WriteLine("===========================================");
                Console.WriteLine("Changelog test completed successfully!");
                Console.WriteLine("===========================================");
                
                return true;
            }
            catch (Exception ex)
            {
                // Message and stack trace are printed and the exception is swallowed, so callers
                // see only the false result.
                Console.WriteLine();
                Console.WriteLine("===========================================");
                Console.WriteLine($"ERROR: Changelog test failed: {ex.Message}");
                Console.WriteLine($"Stack trace: {ex.StackTrace}");
                Console.WriteLine("===========================================");
                return false;
            }
        }

        /// <summary>
        /// Returns the changelog as a markdown string
        /// </summary>
        public static string GetChangelogMarkdown()
        {
            // Passing "markdown" selects the "##" headings and the bold bullet lines.
            return ChangelogHelper.GetChangelogSummary("markdown");
        }

        /// <summary>
        /// Returns the changelog as plain text
        /// </summary>
        public static string GetChangelogText()
        {
            // Same result as calling GetChangelogSummary with no argument, because "text" is also
            // its default.
            return ChangelogHelper.GetChangelogSummary("text");
        }
    }
}
