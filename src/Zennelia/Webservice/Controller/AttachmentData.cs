namespace Zennelia.Webservice.Controller
{
    /// <summary>
    /// A file that goes with a bug report or a ticket.
    /// </summary>
    public class AttachmentData
    {
        public string FileName { get; set; }

        public string FilePath { get; set; }

        public byte[] FileData { get; set; }
    }
}
