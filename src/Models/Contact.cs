/*
 * Request and response shapes for contact lists, in two forms. The personal form filters by two
 * address types and returns each contact with its list of addresses. The other form takes a single
 * AddressType and returns one row per address.
 */
using System.Collections.Generic;

namespace DaltaRix.Models
{
    public class Contact
    {
        public class PersonalAddressBookContactRequest
        {
            public string AddressBookID { get; set; }
            public bool IsContactGroup { get; set; }
            public string AddrType1 { get; set; }
            public string AddrType2 { get; set; }
            public string Search { get; set; }
            public int MaxResult { get; set; }
            public int Page { get; set; }
        }

        public class Request
        {
            public string AddressBookID { get; set; }
            public string AddressType { get; set; }
            public bool IsContactGroup { get; set; }
            public string Search { get; set; }
            public int MaxResult { get; set; }
            public int Page { get; set; }
        }

        public class PersonalAddressBookContactResponse
        {
            public string ContactID { get; set; }
            public string DisplayName { get; set; }
            public string CompanyName { get; set; }
            public List<ContactAddress> AddressList { get; set; }
        }

        /// <summary>
        /// Inheriting AddrType and Address makes each Response a single address of a contact, with
        /// the contact's names and a NotifyAddress added, rather than a contact holding a list.
        /// </summary>
        public class Response : ContactAddress
        {
            public string ContactID { get; set; }
            public string DisplayName { get; set; }
            public string CompanyName { get; set; }
            public string NotifyAddress { get; set; }
        }

        public class ContactAddress
        {
            public string AddrType { get; set; }
            public string Address { get; set; }
        }
    }
}
