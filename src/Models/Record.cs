/*
 * A page of records of any type, together with its pagination data.
 */
using System.Collections.Generic;

namespace DaltaRix.Models
{
    public class Record<T>
    {
        public List<T> Records { get; set; }
        public Pagination Pagination { get; set; }
    }
}
