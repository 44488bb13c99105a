/*
 * Paints one dot per page, centered in the control, with the dot at the current position filled
 * blue and the others silver. Init sets the page count and SetIndicatorPosition moves the
 * highlight, and both force a repaint. Nothing is drawn when there are fewer than two pages.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Controls
{
    /// <summary>
    /// Zeigt einen Punkt je Seite der Infokachel; der Punkt der angezeigten Seite ist hervorgehoben.
    /// </summary>
    public class PageIndicator : UserControl
    {
        private const int DotSize = 8;
        private const int DotGap = 6;

        private int _count;

        private int _position;

        public PageIndicator()
        {
            DoubleBuffered = true;
        }

        public void Init(int count)
        {
            _count = count;
            // A position beyond the new count resets to the first page, so shrinking the count
            // keeps one dot highlighted.
            if (_position >= count)
            {
                _position = 0;
            }
            Invalidate();
        }

        public void SetIndicatorPosition(int index)
        {
            // index is not checked against the count. A value outside 0 to count-1 leaves every
            // dot silver.
            _position = index;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Eine einzelne Seite braucht keine Anzeige.
            if (_count < 2)
            {
                return;
            }
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // For example, three pages give 3*8 + 2*6 = 36 pixels in total, and half of the
            // leftover width sets the left edge.
            var width = _count * DotSize + (_count - 1) * DotGap;
            var x = (Width - width) / 2;
            var y = (Height - DotSize) / 2;
            using (var active = new SolidBrush(Color.FromArgb(13, 94, 164)))
            using (var inactive = new SolidBrush(Color.Silver))
            {
                for (var i = 0; i < _count; i++)
                {
                    e.Graphics.FillEllipse(i == _position ? active : inactive, x + i * (DotSize + DotGap), y, DotSize, DotSize);
                }
            }
        }
    }
}
