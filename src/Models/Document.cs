/*
 * A document of a message: its name and an IsMerge flag.
 */
namespace DaltaRix.Models
{
    public class Document
    {
        public string Name { get; set; }
        public bool IsMerge { get; set; }
    }
}
