namespace Zennelia.Webservice.Controller
{
    /// <summary>
    /// The program a ticket is about. Support entries have the key -1.
    /// </summary>
    public class ProgramData
    {
        public int ProgramKey { get; set; }

        public string ProgramName { get; set; }

        public string ProgramVersion { get; set; }
    }
}
