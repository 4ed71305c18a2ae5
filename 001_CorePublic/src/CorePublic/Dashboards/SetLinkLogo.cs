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
        static readonly float w = 170f, h = 18f;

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
                if(db.DrawLINKLogo == true && (int)db.Logo > 1)
                {
                    dp.DrawSprite(db.Logo == Dashboard.LogoDisplay.Black ?
                        db.displayBitmapBlack :
                        db.displayBitmapWhite,
                        new Point2d((int)(db.X + w * db.Scale * 0.5), (int)(db.Y - 5 + 0.5 * h * db.Scale)), // 5 safety margin.
                        (float)(w * db.Scale),
                        (float)(h * db.Scale));
                }
            }
        }
        public static void AppendPdf(Rhino.UI.SaveFileDialog fd)
        {
            fd.Filter = "PDF|*.pdf|" + fd.Filter;

            // Change the json extension of the filename to pdf.
            fd.FileName = fd.FileName.Replace(".json", ".pdf");
        }
        public static void SavePdf(IEnumerable<DashboardItem> dashboardItems, string filePath)
        {
            Document doc = dashboardItems.ToPdf();
            doc.Save(filePath);
        }

        public static void AddConvertButton(ToolStripDropDown menu)
        {
        }
    }
}
