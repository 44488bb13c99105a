using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Controls
{
    /// <summary>
    /// RichTextBox mit farbigem Text und eigenen Links. Die Links merkt sich das Control selbst
    /// (Bereich im Text und Ziel), da RTF-Felder nicht überall erhalten bleiben; ein Klick auf einen
    /// Link löst LinkClicked mit "Text#Ziel" aus.
    /// </summary>
    public class RichTextBoxEx : RichTextBox
    {
        private readonly List<Link> _links = new List<Link>();

        private sealed class Link
        {
            public int Start;
            public int Length;
            public string Text;
            public string Target;
        }

        /// <summary>
        /// Bei false nimmt das Control keinen Fokus und keine Auswahl an.
        /// </summary>
        public bool Selectable
        {
            get { return GetStyle(ControlStyles.Selectable); }
            set
            {
                SetStyle(ControlStyles.Selectable, value);
                TabStop = value;
            }
        }

        public void ForceRefresh()
        {
            Invalidate();
            Update();
        }

        public void AppendText(string text, Color color, Font font)
        {
            SelectionStart = TextLength;
            SelectionLength = 0;
            SelectionColor = color;
            SelectionFont = font;
            AppendText(text);
            SelectionLength = 0;
        }

        public void InsertLink(string text, string hyperlink, Font font)
        {
            var start = TextLength;
            AppendText(text, Color.Blue, new Font(font, font.Style | FontStyle.Underline));
            _links.Add(new Link { Start = start, Length = text.Length, Text = text, Target = hyperlink });
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            // Clear() leert den Text: die gemerkten Links gelten dann nicht mehr.
            if (TextLength == 0)
            {
                _links.Clear();
            }
            base.OnTextChanged(e);
        }

        private Link GetLinkAt(Point location)
        {
            var index = GetCharIndexFromPosition(location);
            return _links.Find(l => index >= l.Start && index < l.Start + l.Length);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            Cursor = GetLinkAt(e.Location) != null ? Cursors.Hand : Cursors.Default;
            base.OnMouseMove(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var link = e.Button == MouseButtons.Left ? GetLinkAt(e.Location) : null;
            if (link != null)
            {
                OnLinkClicked(new LinkClickedEventArgs(link.Text + "#" + link.Target));
            }
        }

        protected override void OnEnter(System.EventArgs e)
        {
            if (!Selectable)
            {
                SelectionLength = 0;
            }
            base.OnEnter(e);
        }
    }
}
