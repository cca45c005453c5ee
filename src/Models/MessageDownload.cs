/*
 * A download request: the inherited message id plus a delivery number and a download type.
 */
namespace DaltaRix.Models
{
    public class MessageDownload
    {
        public class Request : Message.Request
        {
            public string DeliveryNum { get; set; }
            public string DownloadType { get; set; }
        }
    }
}
