// Prüft einen Programmschlüssel beim Lizenzserver aus der Serverliste (hier: Stand-in stubs/Services) und gibt das
// Ergebnis aus. Aufruf: LicensingExample.exe [Programmschlüssel]
using System;
using System.Threading;
using Zennelia.Licensing;

internal static class Program
{
    private static int Main(string[] args)
    {
        // Without an argument, key 10100 is checked; a non-numeric argument makes int.Parse throw.
        int programKey = args.Length > 0 ? int.Parse(args[0]) : 10100;
        Console.WriteLine("Licence server list: " + Zennelia.Environment.GetLicenceServerFile());
        using (var verifier = new LicenceVerifier(programKey))
        using (var done = new ManualResetEventSlim())
        {
            LicenceVerifierArgs result = null;
            // The handler is attached before CheckAsync, so an early answer still reaches result
            // and releases the wait.
            verifier.CheckCompleted += (sender, e) =>
            {
                result = e;
                done.Set();
            };
            verifier.CheckAsync();
            // After two minutes without an answer, the program exits with 2.
            if (!done.Wait(TimeSpan.FromMinutes(2)))
            {
                Console.WriteLine("No answer.");
                return 2;
            }

            Console.WriteLine($"Program {programKey}: {result.VerifierResult} ({result.LicenceType})");
            Console.WriteLine(result.Message);
            // Exit code 0 only for Granted, 1 for any other result.
            return result.VerifierResult == CheckResult.Granted ? 0 : 1;
        }
    }
}
