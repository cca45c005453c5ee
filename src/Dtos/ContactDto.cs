/*
 * Carries one contact with a single address, its address type, a notify address and a checked
 * flag. The empty constructor lets a binder create it and set properties one at a time, and the
 * full constructor sets every field from its arguments in order.
 */
namespace DaltaRix.Dtos
{
    public class ContactDto
    {
        public string ContactID { get; set; }
        public string DisplayName { get; set; }
        public string CompanyName { get; set; }
        public string Address { get; set; }
        public string AddrType { get; set; }
        public string NotifyAddress { get; set; }
        public bool IsChecked { get; set; }

        public ContactDto()
        {
        }

        public ContactDto(string contactID, string displayName, string companyName, string address, string addrType, string notifyAddress, bool isChecked)
        {
            ContactID = contactID;
            DisplayName = displayName;
            CompanyName = companyName;
            Address = address;
            AddrType = addrType;
            NotifyAddress = notifyAddress;
            IsChecked = isChecked;
        }
    }
}
