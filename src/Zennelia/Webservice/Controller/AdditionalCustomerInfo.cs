namespace Zennelia.Webservice.Controller
{
    /// <summary>
    /// Machine data that goes with a ticket or a system report.
    /// </summary>
    public class AdditionalCustomerInfo
    {
        public string OperatingSystem { get; set; }

        public bool Is64Bit { get; set; }

        public string VideoCard { get; set; }

        public string Antivirus { get; set; }

        public string Printer { get; set; }

        public string BasePath { get; set; }

        public string UserPath { get; set; }

        public string TmpPath { get; set; }

        public string ReleaseVersion { get; set; }

        public string Provider { get; set; }

        public string DbAdministration { get; set; }
    }
}
