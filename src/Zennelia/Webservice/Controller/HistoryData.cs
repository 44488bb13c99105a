using System;

namespace Zennelia.Webservice.Controller
{
    /// <summary>
    /// One ticket of the customer's ticket history.
    /// </summary>
    public class HistoryData
    {
        public int Id { get; set; }

        public string Title { get; set; }

        public int? ContactId { get; set; }

        public DateTime CreateDate { get; set; }

        public string Programm { get; set; }

        public int Status { get; set; }
    }
}
