/*
 * Holds only the name of a cover page.
 */
namespace DaltaRix.Models
{
    public class CoverPage
    {
        public string Name { get; set; }
    }
}
