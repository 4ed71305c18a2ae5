/*
 * Draws components tinted with the renlaVia scheme by changing Grasshopper's shared skin colors
 * only while the base renderer draws. In the Objects channel, when the owner's DisplayColor is
 * renlaVia, it saves the four global palettes (normal and hidden, each standard and selected). It
 * then puts in shifted colors, calls base.Render and writes the saved palettes back. Because
 * GH_Skin palettes are static and used by every object on the canvas, the restore must come after
 * drawing, or other components would draw in these colors too. Other channels and schemes go
 * straight to the base renderer.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper;
using Grasshopper.Kernel.Parameters;
using RENLAVIA.CorePublic.Resources;

namespace RENLAVIA.CorePublic.Components
{
    public class Grasshopper_LinkAttributes : GH_ComponentAttributes
    {
        /// <summary>
        /// The owner cast to Grasshopper_TemplatePublic, kept so Render can read its DisplayColor.
        /// </summary>
        Grasshopper_TemplatePublic component;

        public Grasshopper_LinkAttributes(IGH_Component component) : base(component) 
        {
            this.component = component as Grasshopper_TemplatePublic;
        }
        
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if(channel == GH_CanvasChannel.Objects && this.component.DisplayColor == ColorScheme.renlaVia)
            {
                // Saved before the swap so the global skin can be put back exactly after this
                // component is drawn.
                GH_PaletteStyle storeNormalStandard = GH_Skin.palette_normal_standard,
                    storeNormalSelected = GH_Skin.palette_normal_selected,
                    storeHiddenStandard = GH_Skin.palette_hidden_standard,
                    storeHiddenSelected = GH_Skin.palette_hidden_selected;

                // Channel shifts added to each base color, for example normal selected becomes
                // (124+10, 140-10, 97+10) = (134, 130, 107).
                int iRed = 10;
                int iGreen = -10;
                int iBlue = 10;
                // Replace Grasshopper colors.
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(
                    Color.FromArgb(255, System.Drawing.Color.DarkKhaki.R, System.Drawing.Color.DarkKhaki.G + iGreen, System.Drawing.Color.DarkKhaki.B + iBlue));
                
                GH_Skin.palette_normal_selected = new GH_PaletteStyle(
                    Color.FromArgb(255, 124 + iRed, 140 + iGreen, 97+ iBlue));
                // Hidden standard is shifted a further 40 down per channel: (168+10-40, 176-10-40,
                // 153+10-40) = (138, 126, 123).
                GH_Skin.palette_hidden_standard = new GH_PaletteStyle(
                    Color.FromArgb(255, 168 + iRed-40, 176 + iGreen-40, 153 + iBlue-40));
                GH_Skin.palette_hidden_selected = new GH_PaletteStyle(
                    Color.FromArgb(255, System.Drawing.Color.DarkOliveGreen.R + iRed, System.Drawing.Color.DarkOliveGreen.G + iGreen, System.Drawing.Color.DarkOliveGreen.B + iBlue));
                 // The base renderer reads GH_Skin while drawing, so it draws with the swapped
                 // palettes.
                 base.Render(canvas, graphics, channel);

                // Restore Grasshoper Colors.
                GH_Skin.palette_normal_standard = storeNormalStandard;
                GH_Skin.palette_normal_selected = storeNormalSelected;
                GH_Skin.palette_hidden_standard = storeHiddenStandard;
                GH_Skin.palette_hidden_selected = storeHiddenSelected;
                
                // Returns here so the base renderer is not called a second time with the restored
                // colors.
                return;
            }
            base.Render(canvas, graphics, channel);
        }
    }
}
