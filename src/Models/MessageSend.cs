/*
 * A send request bundles recipients, documents, fax options and the sending user; the reply
 * returns only the new message's id.
 */
using System.Collections.Generic;

namespace DaltaRix.Models
{
    public class MessageSend
    {
        public class Request
        {
            public List<Recipient> Recipients { get; set; }
            public List<Document> Documents { get; set; }
            public FaxOptions FaxOptions { get; set; }
            public User Sender { get; set; }
        }

        public class Response
        {
            public string MessageID { get; set; }
        }
    }
}
