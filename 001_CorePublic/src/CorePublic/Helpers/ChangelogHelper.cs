/*
 * Loads commit history from XML changelogs and renders it as plain text or Markdown. Each public
 * reader looks for its file in a sibling project's Resources folder two levels above the executing
 * assembly, then in the assembly's own folder, then in an embedded resource. The first source
 * found goes to one of two parsers that share the same commit-element mapping. Read and parse
 * errors are written to the console and become an empty list. GetChangelogSummary reads both logs
 * and joins them under section headings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace RENLAVIA.CorePublic.Helpers
{
    public static class ChangelogHelper
    {
        /// <summary>
        /// One commit read from a &lt;commit&gt; element; every field is a string, and the parsers
        /// store a missing child element as an empty string.
        /// </summary>
        public class CommitEntry
        {
            public string Hash { get; set; }
            public string Author { get; set; }
            public string Date { get; set; }
            public string Message { get; set; }
            public string Body { get; set; }

            /// <summary>
            /// Produces "[Date] Hash - Message (Author)"; Body is left out of this one-line form.
            /// </summary>
            public override string ToString()
            {
                return $"[{Date}] {Hash} - {Message} ({Author})";
            }
        }

        /// <summary>
        /// Reads the full changelog from the RENLAVIA.Core Resources folder
        /// </summary>
        public static List<CommitEntry> ReadFullChangelog()
        {
            try
            {
                // Directory of the running assembly file; every candidate path below is built from
                // it.
                string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                
                // Try to find the changelog in the relative path from CorePublic
                string changelogPath = Path.Combine(assemblyLocation, "..", "..", "RENLAVIA.Core", "Resources", "Changelog.xml");
                // Resolves the two ".." segments, so the existence check and any logged path use a
                // normalized absolute path.
                changelogPath = Path.GetFullPath(changelogPath);

                if (!File.Exists(changelogPath))
                {
                    // Try alternate location in same directory
                    changelogPath = Path.Combine(assemblyLocation, "Changelog.xml");
                }

                // Reached when neither file exists; if the embedded resource is also absent, the
                // result is an empty list.
                if (!File.Exists(changelogPath))
                {
                    // Try embedded resource
                    return ParseChangelogFromEmbeddedResource("RENLAVIA.Core.Changelog.xml");
                }

                return ParseChangelogFile(changelogPath);
            }
            catch (Exception ex)
            {
                // Errors are only reported on the console, so callers get an empty list and cannot
                // tell a failure from a changelog with no commits.
                Console.WriteLine($"Error reading full changelog: {ex.Message}");
                return new List<CommitEntry>();
            }
        }

        /// <summary>
        /// Reads the dashboards changelog from the CorePublic Resources folder
        /// </summary>
        public static List<CommitEntry> ReadDashboardsChangelog()
        {
            try
            {
                string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                
                // Try to find the changelog in the CorePublic directory
                string changelogPath = Path.Combine(assemblyLocation, "..", "..", "RENLAVIA.CorePublic", "Resources", "Changelog_Dashboards.xml");
                changelogPath = Path.GetFullPath(changelogPath);

                if (!File.Exists(changelogPath))
                {
                    // Try alternate location in same directory
                    changelogPath = Path.Combine(assemblyLocation, "Changelog_Dashboards.xml");
                }

                if (!File.Exists(changelogPath))
                {
                    // Try embedded resource
                    return ParseChangelogFromEmbeddedResource("RENLAVIA.CorePublic.Changelog_Dashboards.xml");
                }

                return ParseChangelogFile(changelogPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading dashboards changelog: {ex.Message}");
                return new List<CommitEntry>();
            }
        }

        private static List<CommitEntry> ParseChangelogFile(string filePath)
        {
            var commits = new List<CommitEntry>();

            // A missing file yields an empty list rather than an exception.
            if (!File.Exists(filePath))
                return commits;

            try
            {
                string xmlContent = File.ReadAllText(filePath);
                
                // Check if the file is empty or has no changelog element
                if (string.IsNullOrWhiteSpace(xmlContent) || !xmlContent.Contains("<changelog>"))
                    return commits;

                // The substring test above needs the literal text "<changelog>", so a root tag
                // that carries attributes is rejected before parsing.
                XDocument doc = XDocument.Parse(xmlContent);
                
                // Only direct <commit> children of the root are read; commit elements nested
                // deeper are ignored.
                var commitElements = doc.Root?.Elements("commit");
                if (commitElements == null)
                    return commits;

                foreach (var commitElem in commitElements)
                {
                    // Missing child elements become empty strings; only Body is trimmed, so a
                    // multi-line body loses its surrounding whitespace while the other fields keep
                    // theirs.
                    commits.Add(new CommitEntry
                    {
                        Hash = commitElem.Element("hash")?.Value ?? "",
                        Author = commitElem.Element("author")?.Value ?? "",
                        Date = commitElem.Element("date")?.Value ?? "",
                        Message = commitElem.Element("message")?.Value ?? "",
                        Body = commitElem.Element("body")?.Value?.Trim() ?? ""
                    });
                }
            }
            catch (Exception ex)
            {
                // Malformed XML ends up here, and the list built so far (empty when Parse fails)
                // is returned.
                Console.WriteLine($"Error parsing changelog file {filePath}: {ex.Message}");
            }

            return commits;
        }

        /// <summary>
        /// Formats changelog commits as a readable string
        /// </summary>
        public static string FormatAsMarkdown(List<CommitEntry> commits)
        {
            // Null and empty lists both produce the fixed placeholder text instead of an empty
            // string.
            if (commits == null || commits.Count == 0)
                return "No changes found.";

            var lines = new List<string>();
            foreach (var commit in commits)
            {
                // Example: message Fix, hash a1, author X, date D gives "- **Fix** (a1) - X - D";
                // lines are joined with "\n" on every platform.
                lines.Add($"- **{commit.Message}** ({commit.Hash}) - {commit.Author} - {commit.Date}");
            }
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Formats changelog commits for display
        /// </summary>
        public static string FormatAsText(List<CommitEntry> commits)
        {
            if (commits == null || commits.Count == 0)
                return "No changes found.";

            // Reuses CommitEntry.ToString, so changing that override also changes this output.
            return string.Join("\n", commits.Select(c => c.ToString()));
        }

        /// <summary>
        /// Gets both changelogs in a combined view
        /// </summary>
        public static string GetChangelogSummary(string format = "text")
        {
            // Both logs are read again on every call; nothing is cached.
            var fullLog = ReadFullChangelog();
            var dashboardsLog = ReadDashboardsChangelog();

            // Any casing of "markdown" selects Markdown, and every other string falls back to
            // text; a null format throws here, outside any try block.
            bool isMarkdown = format.ToLower() == "markdown";
            var sb = new StringBuilder();

            // Both branches emit the same layout of heading, entries, blank line, heading,
            // entries; AppendLine ends each block with Environment.NewLine, while entries within a
            // block are separated by "\n".
            if (isMarkdown)
            {
                sb.AppendLine("## Full Changelog");
                sb.AppendLine(FormatAsMarkdown(fullLog));
                sb.AppendLine();
                sb.AppendLine("## Dashboards Changelog");
                sb.AppendLine(FormatAsMarkdown(dashboardsLog));
            }
            else
            {
                sb.AppendLine("=== Full Changelog ===");
                sb.AppendLine(FormatAsText(fullLog));
                sb.AppendLine();
                sb.AppendLine("=== Dashboards Changelog ===");
                sb.AppendLine(FormatAsText(dashboardsLog));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses changelog from an embedded resource
        /// </summary>
        private static List<CommitEntry> ParseChangelogFromEmbeddedResource(string resourceName)
        {
            var commits = new List<CommitEntry>();

            try
            {
                // Only the executing assembly is searched, so the resource must be embedded in the
                // assembly that contains this class, under exactly the given manifest name.
                var assembly = Assembly.GetExecutingAssembly();
                using (var stream = assembly.GetManifestResourceStream(resourceName))
                {
                    // GetManifestResourceStream returns null for an unknown name, and that case
                    // yields an empty list.
                    if (stream == null)
                        return commits;

                    using (var reader = new StreamReader(stream))
                    {
                        string xmlContent = reader.ReadToEnd();
                        
                        // Same guards and element mapping as ParseChangelogFile; if the XML layout
                        // changes, both copies must be updated.
                        if (string.IsNullOrWhiteSpace(xmlContent) || !xmlContent.Contains("<changelog>"))
                            return commits;

                        XDocument doc = XDocument.Parse(xmlContent);
                        
                        var commitElements = doc.Root?.Elements("commit");
                        if (commitElements == null)
                            return commits;

                        foreach (var commitElem in commitElements)
                        {
                            commits.Add(new CommitEntry
                            {
                                Hash = commitElem.Element("hash")?.Value ?? "",
                                Author = commitElem.Element("author")?.Value ?? "",
                                Date = commitElem.Element("date")?.Value ?? "",
                                Message = commitElem.Element("message")?.Value ?? "",
                                Body = commitElem.Element("body")?.Value?.Trim() ?? ""
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error reading embedded changelog {resourceName}: {ex.Message}");
            }

            return commits;
        }
    }
}
