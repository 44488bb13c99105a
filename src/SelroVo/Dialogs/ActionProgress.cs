/*
 * Shows a small status window with a title, a hint text and a progress bar. Every setter goes
 * through OnUi, so any thread can change what the window shows. It can be shown modally for a
 * fixed time, or told to close itself two seconds after the call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelroVo.Dialogs
{
    /// <summary>
    /// Kleines Fortschrittsfenster mit Titel, Hinweis und Fortschrittsbalken; alle Setter dürfen aus
    /// anderen Threads aufgerufen werden.
    /// </summary>
    public class ActionProgress : Form
    {
        private readonly Label _info = new Label { Location = new Point(12, 12), Size = new Size(356, 36) };
        private readonly ProgressBar _progress = new ProgressBar { Location = new Point(12, 56), Size = new Size(356, 20) };

        public ActionProgress()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(380, 90);
            Controls.Add(_info);
            Controls.Add(_progress);
        }

        private void OnUi(Action action)
        {
            // Before the handle exists there is nothing to marshal to, so the action runs on the
            // caller's thread. Afterwards, calls from another thread are queued with BeginInvoke
            // and return without waiting.
            if (IsHandleCreated && InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }

        public void SetProgressVisible(bool visible) => OnUi(() => _progress.Visible = visible);

        public void SetTitle(string title) => OnUi(() => Text = title);

        public void SetInfoLabel(string text) => OnUi(() => _info.Text = text);

        public void SetProgress(int value, int max, string text)
        {
            OnUi(() =>
            {
                // Maximum is at least 1 and Value is clamped into 0..Maximum, so SetProgress(5, 0,
                // null) gives Maximum 1 and Value 1 instead of an exception. A null text leaves
                // the label unchanged.
                _progress.Maximum = Math.Max(max, 1);
                _progress.Value = Math.Max(0, Math.Min(value, _progress.Maximum));
                if (text != null)
                    _info.Text = text;
            });
        }

        /// <summary>
        /// Zeigt das Fenster modal und schließt es nach der angegebenen Zeit.
        /// </summary>
        public void ShowDialogSeconds(int seconds)
        {
            // Values below 1 become one second, and 3 becomes 3000 ms. The timer starts on Shown,
            // so the time counts from display, and it is disposed once ShowDialog returns.
            var timer = new Timer { Interval = Math.Max(seconds, 1) * 1000 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Close();
            };
            Shown += (s, e) => timer.Start();
            ShowDialog();
            timer.Dispose();
        }

        /// <summary>
        /// Schließt das Fenster nach zwei Sekunden.
        /// </summary>
        public void SetClosedDelayed()
        {
            OnUi(() =>
            {
                // The timer is created inside OnUi, so its Tick is raised by the UI message loop.
                // The handler disposes the timer before closing the form.
                var timer = new Timer { Interval = 2000 };
                timer.Tick += (s, e) =>
                {
                    timer.Dispose();
                    Close();
                };
                timer.Start();
            });
        }
    }
}
