using System;

namespace Zennelia.Licensing.Licence
{
    /// <summary>
    /// Aktivierungsdatum der Systemlizenz. Die Lizenzdaten dieses Codes tragen keines (die Lizenz liest keine
    /// Lizenzdatei als gültig), daher gibt es keines und die Methode Aktivierung gewährt nichts.
    /// </summary>
    internal class ActivationdateImpl : IActivationDate
    {
        private readonly LicenceReaderWriter _licenceReader;

        internal ActivationdateImpl(LicenceReaderWriter licenceReader)
        {
            _licenceReader = licenceReader;
        }

        public bool HasActivationDate()
        {
            return false;
        }

        public DateTime GetActivationDate()
        {
            throw new InvalidOperationException("No activation date.");
        }
    }
}
