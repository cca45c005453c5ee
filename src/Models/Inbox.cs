/*
 * Inbox listing shapes. The request filters by folder and by Downloaded and Read, which are kept
 * as strings, and it also sorts and pages. Each response row gives a message's id, sender, date
 * string and page count.
 */
namespace DaltaRix.Models
{
    public class Inbox
    {
        public class Request
        {
            public string FolderName { get; set; }
            public string Downloaded { get; set; }
            public string Read { get; set; }
            public bool SortDescending { get; set; }
            public int MaxResult { get; set; }
            public int Page { get; set; }
        }

        public class Response
        {
            public string MessageID { get; set; }
            public string Sender { get; set; }
            public string Date { get; set; }
            public int Pages { get; set; }
        }
    }
}
