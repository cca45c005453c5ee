/*
 * Groups request and response shapes for listing address books. The personal request pages by
 * MaxResult and Page, Request adds an AddressBookType, and Response reuses the id-and-name reply
 * unchanged.
 */
namespace DaltaRix.Models
{
    public class AddressBook
    {
        public class PersonalAddressBookRequest
        {
            public int MaxResult { get; set; }
            public int Page { get; set; }
        }

        public class Request : PersonalAddressBookRequest
        {
            public string AddressBookType { get; set; }
        }

        public class PersonalAddressBookResponse
        {
            public string AddressBookID { get; set; }
            public string AddressBookName { get; set; }
        }

        public class Response : PersonalAddressBookResponse
        {
        }
    }
}
