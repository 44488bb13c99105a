namespace Zennelia.Webservice.Controller.Clients
{
    /// <summary>
    /// The licence file that goes with a ticket as its first attachment.
    /// </summary>
    public class LicenseData
    {
        public string FileName { get; set; }

        public byte[] FileContent { get; set; }
    }
}
