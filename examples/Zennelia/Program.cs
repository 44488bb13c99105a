// Beispiel für die Zennelia-Bibliothek: zeigt die Programme der Release aus ihrer FLKeys.xml mit ihrem Lizenzstand,
// schreibt einen Wert ins Benutzerprofil und liest ihn zurück, öffnet ein Dokument (außerhalb von Windows mit xdg-open).
// Aufruf: ZenneliaExample.exe <Release-Ordner> <Benutzer-Ordner> [Dokument]; die Ordner werden eingetragen, wie sie
// das Installationsprogramm einträgt (HKLM bzw. HKCU ...\Globals\Directories "current" bzw. "UserPath").
using System;
using System.Linq;
using Zennelia.Common;
using Zennelia.Security;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: ZenneliaExample.exe <releasefolder> <userfolder> [document]");
            return 2;
        }

        using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(Registry.ZenneliaKey + @"\Globals\Directories"))
            key.SetValue(Registry.ValueReleasePath, args[0]);
        Registry.UserPathCU = args[1];

        Console.WriteLine("Release {0}, customer {1}", Zennelia.Environment.ReleasePath, LicenseData.Instance.ClientNumber);
        foreach (var program in ProgramList.Instance.Programms.Values.OrderBy(p => p.Key))
        {
            Console.WriteLine("{0,6} {1,-8} {2,-6} {3,-20} {4}{5}", program.Key, program.Name, program.Version, program.Description,
                program.IsLicensed ? "licensed" : "not licensed", program.IsDemoEnabled ? " (demo enabled)" : "");
        }

        var profile = Profile.CreateProfile("ZenneliaExample");
        var runs = int.Parse(profile.GetValue("Example", "Runs", "0")) + 1;
        profile.SetValue("Example", "Runs", runs.ToString());
        profile.Save();
        Console.WriteLine("{0}: Runs = {1}", profile.FilePath, Profile.CreateProfile("ZenneliaExample").GetValue("Example", "Runs", "?"));

        if (args.Length > 2)
        {
            ShellExecute.OpenFile(args[2], null, true);
            Console.WriteLine("opened " + args[2]);
        }
        return 0;
    }
}
