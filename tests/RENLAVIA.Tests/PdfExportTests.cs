/*
 * Drives the dashboard exports as a user would and checks the written files. The JSON, CSV and PDF
 * exports open a save dialog that blocks the call. AnswerSaveDialog therefore arms a timer before
 * the call, and the dialog's message loop lets that timer find the dialog and answer it. The
 * report tests build RENLAVIA.Pdf documents and read each page back as a list of content-stream
 * operators, with drawn text shown as the text itself. They also check the viewport preview,
 * scaling into a frame and baking. The last test exports 41 daylight mapping wires and checks
 * columns, wires and paging.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Grasshopper.Kernel;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using RENLAVIA.Core.Pdf;
using RENLAVIA.CorePublic.Pdf;
using RENLAVIA.Pdf;
using Rhino.Geometry;
using Xunit;

namespace RENLAVIA.Tests
{
    public class PdfExportTests
    {
        /// <summary>
        /// One folder per run: the GUID in "N" format gives 32 hex digits with no dashes. It is
        /// created once, when the class is first used, and every test writes into it.
        /// </summary>
        private static readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "renlavia-export-" + Guid.NewGuid().ToString("N"))).FullName;

        // As a user: types the path into the save dialog's file name box and presses Save (or Cancel).
        private static void AnswerSaveDialog(string path, bool save = true)
        {
            // A Windows Forms timer ticks on the UI thread, so it still fires while a modal dialog
            // runs its own message loop.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Until a visible form with this title exists, the tick does nothing and the timer
                // keeps polling every 100 ms.
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Export Dashboard Data" && f.Visible);
                if (form == null)
                    return;
                // Disposing stops the timer, so each call answers one dialog only.
                timer.Dispose();
                // The file name box is found by the .pdf name it proposes, even for the JSON and
                // CSV exports. The written format follows the extension typed over it.
                form.Controls.OfType<ComboBox>().First(c => c.Text.EndsWith(".pdf")).Text = path;
                (save ? form.AcceptButton : form.CancelButton).PerformClick();
            };
            timer.Start();
        }

        /// <summary>
        /// PerformClick runs the menu handler at once, and that handler opens the dialog the armed
        /// timer answers. First throws when the object's menu has no "Export Data..." item.
        /// </summary>
        private static void ClickExportData(IGH_DocumentObject obj)
        {
            var menu = new ContextMenuStrip();
            obj.AppendMenuItems(menu);
            menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "Export Data...").PerformClick();
        }

        [Fact]
        public void ExportDialogWritesTheChosenFormatWithNestedItems()
        {
            Host.Run(() =>
            {
                var doc = Host.NewDocument();
                var child = Host.Place(doc, "LINK Dashboard Item");
                child.Set("Name", "Water");
                child.Set("_Value", 40.0);
                var parent = Host.Place(doc, "LINK Dashboard Item");
                parent.Set("Name", "Energy");
                parent.Set("_Value", 72.0);
                // The child becomes a sub-item of the parent, which is why it appears nested in
                // the exports.
                parent.Input("_Sub items").AddSource(child.Output("DashboardItem"));
                var export = Host.Place(doc, "LINK Dashboard Export");
                export.Params.Input[0].AddSource(parent.Output("DashboardItem"));
                // With this input true, the dialog opens during the next solution, so the timer is
                // armed before NewSolution.
                export.Set("Export...", true);
                var show = Host.Place(doc, "LINK Dashboard Show");
                show.Params.Input[0].AddSource(parent.Output("DashboardItem"));

                // the Export component: JSON, the nested item inside its parent
                var json = Path.Combine(folder, "items.json");
                AnswerSaveDialog(json);
                doc.NewSolution(false);
                // The root is an array whose first element is the parent, with the child inside
                // its Children array.
                var root = JsonDocument.Parse(File.ReadAllText(json)).RootElement;
                Assert.Equal(72, root[0].GetProperty("Value").GetDouble());
                Assert.Equal("Water", root[0].GetProperty("Children")[0].GetProperty("Name").GetString());
                Assert.Equal(40, root[0].GetProperty("Children")[0].GetProperty("Value").GetDouble());

                // the item parameter's menu: CSV, one row per item with its depth
                var csv = Path.Combine(folder, "items.csv");
                AnswerSaveDialog(csv);
                ClickExportData(export.Params.Input[0]);
                // Skips the header, then splits each row on commas into depth, name, an empty
                // field and value, such as "0,Energy,,72".
                var rows = File.ReadAllLines(csv).Skip(1).Select(r => r.Split(',')).ToList();
                Assert.Equal(new[] { "0", "Energy", "", "72" }, rows[0].Take(4));
                Assert.Equal(new[] { "1", "Water", "", "40" }, rows[1].Take(4));

                // the Dashboard Item's menu: PDF
                var pdf = Path.Combine(folder, "items.pdf");
                AnswerSaveDialog(pdf);
                ClickExportData(parent);
                Assert.Equal(1, PdfReader.Open(pdf, PdfDocumentOpenMode.Import).PageCount);

                // the Show's menu, cancelled: nothing written, neither where typed nor under the proposed name
                var cancelled = Path.Combine(folder, "cancelled.pdf");
                AnswerSaveDialog(cancelled, save: false);
                ClickExportData(show);
                // "Energy.pdf" is relative, so it resolves against the current directory, where a
                // name proposed from the parent item would land.
                Assert.False(File.Exists(cancelled) || File.Exists("Energy.pdf"));
                RENLAVIA.CorePublic.Dashboards.EtoDashboardRegistry.Remove(show.InstanceGuid);
            });
        }

        // the page's operators as "/name", a text drawn as the text itself
        private static string[] Operators(PdfPage page) => ContentReader.ReadContent(page).OfType<COperator>()
            .Select(o => o.OpCode.Name == "Tj" ? ((CString)o.Operands[0]).Value : "/" + o.OpCode.Name).ToArray();

        [Fact]
        public void ReportHasItsPagesContentsTableAndPageNumbersAndBakesItsObjects()
        {
            Host.Run(() =>
            {
                // Five pages, but the asserted numbering counts four: the front page carries no
                // page number, so the introduction reads "Page 1 / 4".
                var report = new RENLAVIA.Pdf.Document();
                report.Pages.Add(new FrontPage("Energy Report", "2024-01-02", "Ann", "Tower"));
                report.Pages.Add(new IntroductionPage("Why this report"));
                report.Pages.Add(new TableOfContentsPage());
                var results = new Page(PageSize.A4_Portrait);
                results.Content.Add(new PdfText("Results", 15, 280, 15).AsHeader());
                results.Content.Add(new PdfText("Heating", 15, 260, 12).AsHeader(1));
                results.Content.Add(new PdfBitmap(new Bitmap(40, 20), 15, 250, 60, 40));
                // Four points with the last equal to the first close the triangle. Its upper
                // corner (180, 240, 0) is checked again after baking.
                var triangle = new Polyline(new[] { new Point3d(100, 200, 0), new Point3d(180, 200, 0), new Point3d(180, 240, 0), new Point3d(100, 200, 0) });
                // The triangle has a fill and an outline, so it is expected as the PDF
                // fill-and-stroke operator B. The line has no fill and is expected as a plain
                // stroke, S.
                results.Content.Add(new PdfContentGroup(new IPdfContent[]
                {
                    new PdfPolyline(triangle, 1, Color.Black, Color.Yellow),
                    new PdfPolyline(new Line(new Point3d(15, 150, 0), new Point3d(195, 150, 0)), 2, Color.Green, null),
                }));
                report.Pages.Add(results);
                var landscape = new Page(PageSize.A4_Landscape);
                landscape.Content.Add(new PdfText("Appendix", 15, 190, 15).AsHeader());
                report.Pages.Add(landscape);
                var path = Path.Combine(folder, "report.pdf");
                report.Save(path);

                var pages = PdfReader.Open(path, PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>().Select(Operators).ToList();
                Assert.Equal(5, pages.Count);
                Assert.Contains("Energy Report", pages[0]);
                Assert.Contains("Page 1 / 4", pages[1]);
                // the table of contents: the headers and the pages they are on
                Assert.Equal(new[] { "Table of contents", "Results", " Heating", "Appendix", "3", "3", "4", "Page 2 / 4" }, pages[2].Where(o => o[0] != '/'));
                // the bitmap (Do), the filled triangle (B), the line (S), the texts
                Assert.Equal(new[] { "/Do", "/B", "/S", "Results", "Heating", "Page 3 / 4" }, pages[3].Where(o => o[0] != '/' || o == "/Do" || o == "/B" || o == "/S"));
                Assert.Contains("Page 4 / 4", pages[4]);

                // the preview in the view: the second page's line inside the second page's outline
                var preview = new RENLAVIA.Pdf.Document();
                for (int i = 0; i < 2; i++)
                {
                    // Two 20 by 20 pages, each with a green line from x 2 to 18 at y 10. The pixel
                    // test expects the second page's line to pass through world point (40, 10).
                    preview.Pages.Add(new Page(new PageSize(20, 20, 300)));
                    preview.Pages[i].Content.Add(new PdfPolyline(new Line(new Point3d(2, 10, 0), new Point3d(18, 10, 0)), 1, Color.Green, null));
                }
                var view = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView;
                // The capture redraws the view with the conduit on; it is turned off right after
                // so later drawing is unaffected.
                var conduit = new PreviewConduit { Report = preview, Enabled = true };
                var shot = view.CaptureToBitmap();
                conduit.Enabled = false;
                var at = view.ActiveViewport.WorldToClient(new Point3d(40, 10, 0));
                // Checks a 3 by 3 block around the point, with offsets i % 3 − 1 and i / 3 − 1
                // running from −1 to 1. A pixel counts as green when G exceeds R by more than 30.
                Assert.Contains(Enumerable.Range(0, 9).Select(i => shot.GetPixel((int)at.X + i % 3 - 1, (int)at.Y + i / 3 - 1)), c => c.G > c.R + 30);

                // a drawing wider than its frame but not taller is scaled down to fit inside it
                var wide = PdfPolyline.PolylineScaledToRectangle(new Line(Point3d.Origin, new Point3d(1000, 10, 0)).ToNurbsCurve(), new Rectangle(10, 10, 100, 100), out _, out _).GetBoundingBox(true);
                Assert.InRange(wide.Max.X - wide.Min.X, 0, 100.001);

                // the report's Rhino objects baked on a layer (a group not filled yet bakes nothing)
                var ids = new List<Guid>();
                // The lazy group is never filled, so baking adds ids only for the curve and the
                // text, in that order.
                var objects = new PdfRhinoObject[] { new PdfRhinoObjectGroup(new[] { new PdfRhinoObject(triangle.ToPolylineCurve()), new PdfRhinoObject(new TextEntity { PlainText = "Results" }) }), PdfRhinoObjectGroup.CreateLazy() };
                objects.Bake(Rhino.RhinoDoc.ActiveDoc, "Report", ids);
                Assert.Equal(new Point3d(180, 240, 0), objects.GetBoundingBox(true).Max);
                // Baked objects are expected on a sublayer path under the given "Report" layer.
                var layer = Rhino.RhinoDoc.ActiveDoc.Layers.FindByFullPath("Report::EP_Model_Outputs::Baked", -1);
                var baked = ids.Select(id => Rhino.RhinoDoc.ActiveDoc.Objects.Find(id)).ToList();
                Assert.All(baked, o => Assert.Equal(layer, o.Attributes.LayerIndex));
                Assert.Equal("Results", ((TextEntity)baked[1].Geometry).PlainText);
                Assert.Equal(triangle.ToPolylineCurve().GetBoundingBox(true).Max, baked[0].Geometry.GetBoundingBox(true).Max);
            });
        }

        // Draws a report's preview in the view's foreground, its pages in the scene's bounds.
        private class PreviewConduit : Rhino.Display.DisplayConduit
        {
            public RENLAVIA.Pdf.Document Report;
            /// <summary>
            /// The 50 by 20 box keeps both preview pages inside the scene's bounds.
            /// </summary>
            protected override void CalculateBoundingBox(Rhino.Display.CalculateBoundingBoxEventArgs e) => e.IncludeBoundingBox(new BoundingBox(Point3d.Origin, new Point3d(50, 20, 0)));
            protected override void DrawForeground(Rhino.Display.DrawEventArgs e) => Report.DrawViewport(e.Display);
        }

        [Fact]
        public void DaylightMappingPdfHasItsColumnsGroupsWiresAndPages()
        {
            // Forty wires named W00 to W39 ("D2" pads to two digits). Even ones are glazing with a
            // colour, odd ones are opaque without one.
            var items = Enumerable.Range(0, 40).Select(i => i % 2 == 0
                ? new DaylightMappingWireItem($"W{i:D2}", "North", true, "Glazing::A", "A", "Glass", "#7DB5A3")
                : new DaylightMappingWireItem($"W{i:D2}", "North", false, "Walls::B", "B", "Opaque", "")).ToList();
            // Appending the first wire again makes 41 items, yet 40 wires are expected, so the
            // repeated pair is drawn once.
            items.Add(items[0]);
            var path = Path.Combine(folder, "daylight.pdf");
            DaylightMappingPdfExporter.Export(path, items, "Summer", "2024-06-21");

            var pages = PdfReader.Open(path, PdfDocumentOpenMode.Import).Pages.Cast<PdfPage>().Select(Operators).ToList();
            // Forty-one items fill two pages, and W39 lands on the second.
            Assert.Equal(2, pages.Count);
            var texts = pages[0].Where(o => o[0] != '/').ToList();
            // The title, the two header arguments, the shared "North" group and the first two wire
            // names open the page.
            Assert.Equal(new[] { "Daylight Mapping", "Summer", "2024-06-21", "North", "W00", "W01" }, texts.Take(6));
            Assert.Equal(new[] { "Glass", "A", "Opaque", "B" }, texts.SkipWhile(t => t != "Glass").Take(4));
            // one wire (a bezier stroked: c S) per source and target, the repeated pair drawn once
            Assert.Equal(40, pages[0].Where((o, i) => o == "/S" && pages[0][i - 1] == "/c").Count());
            Assert.Contains("W39", pages[1]);
            Assert.StartsWith("Page 2 / 2", pages[1].Last(o => o[0] != '/'));
        }
    }
}
