/*
 * Shows a centered message above a progress bar docked along the bottom. Loading switches the bar
 * between a running marquee and a full, static bar, and LoadingText sets the message. A new
 * instance starts in the marquee style, so Loading reads true until it is set to false.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Controls
{
    /// <summary>
    /// Hinweis "wird ausgeführt" über der Liste der Servicefunktionen: Text und laufender Balken,
    /// solange Loading gesetzt ist.
    /// </summary>
    public class LoadingWindow : UserControl
    {
        private readonly Label _lblText;
        private readonly ProgressBar _progress;

        public LoadingWindow()
        {
            _progress = new ProgressBar { Name = "_progress", Dock = DockStyle.Bottom, Height = 16, Style = ProgressBarStyle.Marquee };
            _lblText = new Label { Name = "_lblText", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            // The fill label is added before the bottom-docked bar, so the bar keeps its strip at
            // the bottom and the label takes the remaining area.
            Controls.Add(_lblText);
            Controls.Add(_progress);
            Padding = new Padding(10);
        }

        public bool Loading
        {
            // The loading state is read back from the bar style and not kept in a separate field.
            get { return _progress.Style == ProgressBarStyle.Marquee; }
            set
            {
                _progress.Style = value ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
                // When loading stops, the bar is set to its maximum so it appears complete.
                _progress.Value = value ? 0 : _progress.Maximum;
            }
        }

        public string LoadingText
        {
            get { return _lblText.Text; }
            set { _lblText.Text = value; }
        }
    }
}
