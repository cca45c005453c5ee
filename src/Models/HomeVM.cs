/*
 * Compose page state: the main recipient, a send flag and a return URL.
 */
namespace DaltaRix.Models
{
    public class HomeVM
    {
        public Recipient MainRecipient { get; set; }
        public bool IsSend { get; set; }
        public string ReturnUrl { get; set; }
    }
}
