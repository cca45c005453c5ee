/*
 * Sign-in data: the AuthType, a username and password, and an MFPAuthID.
 */
namespace DaltaRix.Models
{
    public class Login
    {
        public AuthType AuthType { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string MFPAuthID { get; set; }
    }
}
