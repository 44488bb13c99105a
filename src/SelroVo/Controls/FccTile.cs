/*
 * Draws a clickable tile that shows the title "FCC" above a one-line caption. Both are painted in
 * ForeColor directly in OnPaint rather than placed as child labels, so no child control covers the
 * tile and takes its mouse clicks.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Controls
{
    /// <summary>
    /// Kachel zum Start des ZENNELIA Control Centers (FCC). Sie zeichnet ihren Text selbst, damit jeder
    /// Klick auf der Kachel ihr eigenes MouseClick auslöst.
    /// </summary>
    public class FccTile : UserControl
    {
        public FccTile()
        {
            DoubleBuffered = true;
            Cursor = Cursors.Hand;
            ForeColor = Color.White;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var bounds = ClientRectangle;
            // Shrinks the drawing area by 10 pixels on every side to keep a margin.
            bounds.Inflate(-10, -10);
            using (var titleFont = new Font(Font.FontFamily, 20, FontStyle.Bold))
            using (var textFont = new Font(Font.FontFamily, 9, FontStyle.Regular))
            using (var brush = new SolidBrush(ForeColor))
            {
                var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far };
                // The title fills the upper half and is aligned to its bottom edge, and the
                // caption fills the lower half and is aligned to its top. Both meet near the
                // middle, with a 6-pixel gap between them.
                var upper = new RectangleF(bounds.X, bounds.Y, bounds.Width, bounds.Height / 2f);
                e.Graphics.DrawString("FCC", titleFont, brush, upper, format);
                format.LineAlignment = StringAlignment.Near;
                var lower = new RectangleF(bounds.X, bounds.Y + bounds.Height / 2f + 6, bounds.Width, bounds.Height / 2f - 6);
                e.Graphics.DrawString("ZENNELIA Control Center starten", textFont, brush, lower, format);
            }
        }
    }
}
