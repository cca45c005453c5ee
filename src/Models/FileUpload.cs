/*
 * An upload request carrying raw file bytes, and a response giving the stored file name.
 */
namespace DaltaRix.Models
{
    public class FileUpload
    {
        public class Request
        {
            public byte[] FileBytes { get; set; }
        }

        public class Response
        {
            public string FileName { get; set; }
        }
    }
}
