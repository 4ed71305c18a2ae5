/*
 * Asks for a file and writes dashboard items there in the format that its extension names. The
 * single-item overload wraps its item in a list. The list overload drops null items, then hands
 * the rest to Export2CSV, Export2Json or SetLinkLogo.SavePdf. SetLinkLogo.AppendPdf also adds the
 * PDF choice to the dialog. Any other extension writes nothing. CSV rows come from a depth-first
 * walk that writes each parent before its children.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace RENLAVIA.CorePublic.Dashboards;

/// <summary>
/// Writes dashboard items, nested items included, to PDF, CSV or JSON.
/// </summary>
public static class DashboardExport
{
    public static void ExportDashboardItemDialog(DashboardItem item)
    {
        ExportDashboardItemDialog(new List<DashboardItem> { item });
    }

    // asks for a file and writes the items in the format of its extension
    public static void ExportDashboardItemDialog(List<DashboardItem> items)
    {
        var dialog = new Rhino.UI.SaveFileDialog
        {
            Title = "Export Dashboard Data",
            Filter = "CSV|*.csv|JSON|*.json",
            FileName = (items.FirstOrDefault(i => i != null)?.Name ?? "Dashboard") + ".json",
        };
        SetLinkLogo.AppendPdf(dialog);
        if (!dialog.ShowSaveDialog())
            return;

        var exported = items.Where(i => i != null).ToList();
        // The extension is lower-cased, so "Report.CSV" still matches ".csv".
        switch (Path.GetExtension(dialog.FileName).ToLowerInvariant())
        {
            case ".pdf":
                SetLinkLogo.SavePdf(exported, dialog.FileName);
                break;
            case ".csv":
                Export2CSV(exported, dialog.FileName);
                break;
            case ".json":
                Export2Json(exported, dialog.FileName);
                break;
        }
    }

    // one row per item, nested items below their parent with a higher depth
    public static void Export2CSV(IEnumerable<DashboardItem> items, string path)
    {
        // The column order here must match the order of the fields array in AppendCsvRows.
        var csv = new StringBuilder("Depth,Name,Description,Value,MinValue,MaxValue,PreUnits,Units,Digits,Color,Targets\n");
        foreach (var item in items)
            AppendCsvRows(csv, item, 0);
        File.WriteAllText(path, csv.ToString());
    }

    private static void AppendCsvRows(StringBuilder csv, DashboardItem item, int depth)
    {
        string targets = string.Join("; ", item.Targets.Select(t => $"{t.Name}={t.Value.ToString(CultureInfo.InvariantCulture)}"));
        var fields = new object[] { depth, item.Name, item.Description, item.Value, item.MinValue, item.MaxValue, item.PreUnits, item.Units,
            item.Digits, System.Drawing.ColorTranslator.ToHtml(item.Color), targets };
        // Invariant culture writes 0.5 as "0.5" rather than "0,5", which would otherwise need
        // quoting or split the column.
        csv.AppendLine(string.Join(",", fields.Select(f => CsvField(Convert.ToString(f, CultureInfo.InvariantCulture)))));
        foreach (var child in item.Children.Where(c => c != null))
            AppendCsvRows(csv, child, depth + 1);
    }

    private static string CsvField(string value)
    {
        value ??= string.Empty;
        // A field is quoted only when it holds a comma, quote or line break, and inner quotes are
        // doubled: a "b becomes "a ""b""; null becomes an empty field.
        return value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
    }

    // the items as JSON objects with their data fields, children nested
    public static void Export2Json(IEnumerable<DashboardItem> items, string path)
    {
        File.WriteAllText(path, JsonSerializer.Serialize(items.ToList(), new JsonSerializerOptions { WriteIndented = true }));
    }
}
