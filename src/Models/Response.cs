/*
 * Service reply envelope: a status string, a message and typed data.
 */
namespace DaltaRix.Models
{
    public class Response<T>
    {
        public string Status { get; set; }
        public string Message { get; set; }
        public T Data { get; set; }
    }
}
