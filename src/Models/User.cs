/*
 * The sending user's display name and company name.
 */
namespace DaltaRix.Models
{
    public class User
    {
        public string DisplayName { get; set; }
        public string CompanyName { get; set; }
    }
}
