/*
 * Paging state of a list: current page, page size, total count and a more-pages flag.
 */
namespace DaltaRix.Models
{
    public class Pagination
    {
        public int Page { get; set; }
        public int PerPage { get; set; }
        public int Total { get; set; }
        public bool HasMorePage { get; set; }
    }
}
