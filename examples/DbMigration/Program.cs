/*
 * Copies the databases of one type group from one SQLite file into another and reports progress on
 * the console. The first group in DbConnections with PrimaryAutoInc set gets both files as source
 * and target for every item in its Dbs, and ImportDbs then does the copy.
 */
using System;
using System.Linq;
using JALDERO.DB.Interface;
using JALDERO.DbMigration;

// Beispiel: übernimmt die Tabellen der Projektverwaltung aus einer SQLite-Datenbank in eine andere.
// Aufruf: DbMigrationExample.exe <von.LITE> <nach.LITE>
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("DbMigrationExample.exe <von.LITE> <nach.LITE>");
            return 2;
        }

        // First throws InvalidOperationException when no group has PrimaryAutoInc set.
        var group = new DbConnections().DbTypes.First(t => t.PrimaryAutoInc);
        foreach (var dbi in group.Dbs)
        {
            dbi.FromProvider = FldbProviderFactory.Create(args[0], "", "sqlite", "", "", false, 0);
            dbi.ToProvider = FldbProviderFactory.Create(args[1], "", "sqlite", "", "", false, 0);
        }
        group.ProgressMaxStep += max => Console.WriteLine(group + ": " + max + " Zeilen");
        group.ProgressStep += step => Console.Write("\r" + step);

        bool ok = group.ImportDbs();
        Console.WriteLine();
        Console.WriteLine(ok ? "fertig" : "Fehler: " + group.ErrorInfo);
        return ok ? 0 : 1;
    }
}
