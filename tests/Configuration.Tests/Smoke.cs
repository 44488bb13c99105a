using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Xunit.Abstractions;

namespace Configuration.Tests
{
    public partial class ConfigurationTests
    {
        [Fact]
        public void Smoke_AllLinks()
        {
            var log = new System.Text.StringBuilder();
            Application.ThreadException += (s, e) => log.AppendLine("EXC " + e.Exception);
            RunDialog("/service", dialog =>
            {
                foreach (var cat in new[] { "_btnPatches", "_btnInstallation", "_btnMaintainance", "_btnStaticsToGo" })
                {
                    Category(dialog, cat);
                    var texts = Find<FlowLayoutPanel>(dialog, "_panelControls").Controls.OfType<LinkLabel>().Select(l => l.Text).ToList();
                    foreach (var t in texts)
                    {
                        if (t.Contains("Report")) continue;
                        log.AppendLine("LINK " + t);
                        var seen = new System.Collections.Generic.List<string>();
                        var timer = new Timer { Interval = 300 };
                        var known = Application.OpenForms.Cast<Form>().ToList();
                        timer.Tick += (s, e) =>
                        {
                            foreach (var f in Application.OpenForms.Cast<Form>().Where(f => !known.Contains(f) && f.Visible).ToList())
                            {
                                log.AppendLine("  FORM " + f.GetType().Name + " [" + (IsMessageBox(f) ? MessageText(f) : f.Text) + "] " + string.Join("|", f.Controls.Cast<Control>().Select(c => c.Name + "=" + c.Text)));
                                f.Close();
                            }
                        };
                        timer.Start();
                        try { ClickLink(dialog, t); } catch (Exception ex) { log.AppendLine("  THROW " + ex.GetBaseException().Message); }
                        var until = DateTime.Now.AddSeconds(8);
                        while (DateTime.Now < until) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                        timer.Stop();
                        Category(dialog, cat);
                    }
                }
                log.AppendLine("MESSAGES " + Messages(dialog));
            });
            File.WriteAllText("/tmp/k-smoke.txt", log.ToString());
        }
    }
}
