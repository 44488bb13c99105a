/*
 * A settable data holder for a customer's contact person, with the same property names and types
 * as the ServiceReference ContactData contract. It does no validation, so strings may be null and
 * ids may be zero.
 */
namespace Zennelia.Webservice.Controller
{
    /// <summary>
    /// A contact person of a customer.
    /// </summary>
    public class ContactData
    {
        public int ContactId { get; set; }

        public string Salutation { get; set; }

        public string Title { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string EMail { get; set; }

        public string Phone { get; set; }

        public string Street { get; set; }

        public string Postalcode { get; set; }

        public string City { get; set; }

        public int CountryId { get; set; }
    }
}
