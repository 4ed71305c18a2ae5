/*
 * Adds logo and PDF export support to dashboards. SetLogo stores the white and black logo bitmaps
 * and their display wrappers on the Dashboard, and it must run before DrawSprite, which draws
 * nothing until both wrappers exist. DrawSprite shows the chosen logo in a Rhino viewport, scaled
 * by the dashboard. AppendPdf and SavePdf add a PDF choice to a save dialog and write items
 * through ToPdf.
 */
using RENLAVIA.Pdf;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.UI;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RENLAVIA.CorePublic.Dashboards
{
    // Static class to add RENLAVIA logo to Dashboards.
    public static class SetLinkLogo
    {
        /// <summary>
        /// Unscaled logo size, multiplied by db.Scale for both the sprite's position and its size.
        /// </summary>
        static readonly float LogoWidth = 170f, LogoHeight = 18f;

        public static void SetLogo(Dashboard db)
        {
            db.bitmapWhite = CorePublic.Resources.Icons.LINK_logo_White;
            db.bitmapBlack = CorePublic.Resources.Icons.LINK_logo_Black;

            db.displayBitmapWhite = new DisplayBitmap(db.bitmapWhite);
            db.displayBitmapBlack = new DisplayBitmap(db.bitmapBlack);
        }
        public static void DrawSprite(Dashboard db,
            DisplayPipeline dp)
        {
            if (db.displayBitmapWhite != null &&
                db.displayBitmapBlack != null)
            {
                // Relies on the enum order: any value above None draws, Black picks the black
                // bitmap and any other value picks white.
                if(db.DrawLINKLogo == true && db.Logo > Dashboard.LogoDisplay.None)
                {
                    // The sprite point is offset half the scaled size from X and Y; for example,
                    // with Scale 1, X 100 and Y 50 it is (185, 54).
                    dp.DrawSprite(db.Logo == Dashboard.LogoDisplay.Black ?
                        db.displayBitmapBlack :
                        db.displayBitmapWhite,
                        new Point2d((int)(db.X + LogoWidth * db.Scale * 0.5), (int)(db.Y - 5 + 0.5 * LogoHeight * db.Scale)), // 5 safety margin.
                        (float)(LogoWidth * db.Scale),
                        (float)(LogoHeight * db.Scale));
                }
            }
        }
        public static void AppendPdf(Rhino.UI.SaveFileDialog fd)
        {
            // PDF is put before the existing filters so it is the first choice listed.
            fd.Filter = "PDF|*.pdf|" + fd.Filter;

            // Change the json extension of the filename to pdf.
            fd.FileName = fd.FileName.Replace(".json", ".pdf");
        }
        public static void SavePdf(IEnumerable<DashboardItem> dashboardItems, string filePath)
        {
            // Uses the A4 paging layout from ToPdf, then writes the document to filePath.
            Document doc = dashboardItems.ToPdf();
            doc.Save(filePath);
        }

        public static void AddConvertButton(ToolStripDropDown menu)
        {
        }
    }
}
