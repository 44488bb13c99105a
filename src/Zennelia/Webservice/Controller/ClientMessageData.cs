namespace Zennelia.Webservice.Controller
{
    /// <summary>
    /// A message for the info tile. A null CustomerNumber targets every customer.
    /// </summary>
    public class ClientMessageData
    {
        public int Id { get; set; }

        public int? CustomerNumber { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public bool Important { get; set; }

        public bool SSV { get; set; }

        public string Link { get; set; }

        public string LinkDetailText { get; set; }
    }
}
