/*
 * Abstract base for the plugin's Grasshopper components. The constructor adds a fixed prefix to
 * the name and nickname, appends a suffix to the description, takes the category from config and
 * stores the display color; CreateAttributes attaches the custom attributes. PreviewPopupWindow
 * shows the GIF at PathToGif in a modal form whose image and button both call OpenExample.
 * OpenExample opens PathToExample and then closes that form. If the GIF is missing,
 * PreviewPopupWindow skips the form and calls OpenExample directly. GetPublicGuid maps a GUID to a
 * derived public GUID.
 */
using Grasshopper.Kernel;
using RENLAVIA.CorePublic.Components;
using RENLAVIA.CorePublic.Setup;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENLAVIA.CorePublic.Resources;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using Rhino;

namespace RENLAVIA.CorePublic
{
    public abstract class Grasshopper_TemplatePublic : GH_Component
    {
        /// <summary>
        /// Set by PreviewPopupWindow and closed and disposed by OpenExample. It stays null until
        /// the first popup, and the null-conditional calls allow for that.
        /// </summary>
        private Form previewForm;

        /// <summary>
        /// Reports the base class exposure unchanged. The one-argument GetExposure overload only
        /// returns its argument.
        /// </summary>
        public override GH_Exposure Exposure => GetExposure();

        public GH_Exposure GetExposure(GH_Exposure exposure)
        {
            return exposure;
        }
        public GH_Exposure GetExposure()
        {
            return base.Exposure;
        }

        public string PathToExample { get; set; }
        public string PathToGif { get; set; }
        protected override Bitmap Icon => Icons.ZalbedexIconTwo;

        public ColorScheme DisplayColor {get; set;}
        public Grasshopper_TemplatePublic() { }
        public Grasshopper_TemplatePublic(string name, string nickname, string description, string subcategory ="Misc", ColorScheme colorScheme = ColorScheme.standard, string copyright="")
            : base("LINK " + name, 
                  "LINK"+ nickname, 
                  description + ConfigCorePublic.LINKSuffix(copyright),
                  ConfigCorePublic.ProjectName,
                  subcategory)
        {
            DisplayColor = colorScheme;
        }

        private void OpenExample(object sender, EventArgs e)
        {
            // An existing file is shown selected in Explorer, and an existing directory is opened
            // through the shell. If neither exists, nothing is launched, but the popup is still
            // closed.
            if (System.IO.File.Exists(PathToExample) || System.IO.Directory.Exists(PathToExample))
            {
                if (System.IO.File.Exists(PathToExample))
                {
                    var argument = "/select, \"" + PathToExample + "\"";
                    Process.Start("explorer.exe", argument);
                }
                else
                {
                    Process.Start(new ProcessStartInfo(PathToExample) { UseShellExecute = true });
                }
            }

            // Runs after the launch so that clicking the image or the button also dismisses the
            // popup.
            previewForm?.Close();
            previewForm?.Dispose();
        }

        public bool RunningHeadless => IsRunningHeadless();

        public bool IsRunningHeadless()
        {
            // Counts as headless when there is no active canvas or the canvas has no document.
            if (Grasshopper.Instances.ActiveCanvas?.Document == null)
                return true;
            return false;
        }
        private void PreviewPopupWindow(object sender, EventArgs e)
        {
            // With no usable GIF, the example is opened straight away without any popup.
            if (PathToGif == null || !System.IO.File.Exists(PathToGif))
            {
                OpenExample(new object(), new EventArgs());
                return;
            }
            previewForm = new Form();
            using Image gif = Image.FromFile(PathToGif);
            Size resized = gif.Size;
            // Scales the GIF to fit within 800 by 600 while keeping its aspect ratio, using
            // integer arithmetic. For example, 1000x1500 first becomes 800x1200, then 400x600
            // because the height is still over 600.
            if (gif.Size.Width > 800)
            {
                resized.Width = 800;
                resized.Height = (gif.Size.Height * 800) / gif.Size.Width;
            }
            if (resized.Height > 600)
            {
                resized.Height = 600;
                resized.Width = (gif.Size.Width * 600) / gif.Size.Height;
            }
            using Bitmap bm = new Bitmap(gif, resized);
            previewForm.StartPosition = FormStartPosition.CenterScreen;
            // The extra 50 pixels of height leave room for the button docked at the bottom.
            previewForm.ClientSize = bm.Size + new Size(0, 50);
            PictureBox pictureBox = new PictureBox
            {
                Dock = DockStyle.Fill,
                Image = gif,
                SizeMode = PictureBoxSizeMode.Zoom
            };
            Button button = new Button
            {
                Location = new Point(0, 200),
                Size = new Size(50, 200),
                Dock = DockStyle.Bottom,
                Text = "Open example file"
            };
            button.Click += OpenExample;
            pictureBox.Click += OpenExample;
            previewForm.Controls.Add(pictureBox);
            previewForm.Controls.Add(button);
            previewForm.Text = "Click the image to open example";
            // Blocks until the form closes, and only then do the using declarations dispose the
            // GIF and the resized bitmap.
            previewForm.ShowDialog();
        }

        public override void CreateAttributes()
        {
            m_attributes = new Grasshopper_LinkAttributes(this);
        }

        public static Guid GetPublicGuid(Guid guid)
        {
            // Replaces the first five characters of the GUID string with "1337a". For example,
            // "abcdef12-…" becomes "1337af12-…", and the same input always gives the same result.
            return new Guid(string.Concat("1337a", guid.ToString().Substring(5)));
        }
    }


}
