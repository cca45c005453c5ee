/*
 * A single message is asked for by its id; Response extends an inbox row with an image URL and a
 * downloaded flag.
 */
namespace DaltaRix.Models
{
    public class Message
    {
        public class Request
        {
            public string MessageID { get; set; }
        }

        public class Response : Inbox.Response
        {
            public string ImageUrl { get; set; }
            public bool IsDownloaded { get; set; }
        }
    }
}
