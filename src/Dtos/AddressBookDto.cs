/*
 * Holds an address book's id and name as a plain two-value carrier.
 */
namespace DaltaRix.Dtos
{
    public class AddressBookDto
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public AddressBookDto(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
