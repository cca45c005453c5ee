/*
 * One fax recipient. Name and Address are required, and Address may be at most 40 characters, with
 * error texts taken from Msg constants. IsRawFax and NotifyAddress carry no checks here.
 */
using DaltaRix.Constants;
using System.ComponentModel.DataAnnotations;

namespace DaltaRix.Models
{
    public class Recipient
    {
        public string Id { get; set; }
        [Required(ErrorMessage = Msg.RecipientNameRequired)]
        public string Name { get; set; }
        public string Company { get; set; }
        [Required(ErrorMessage = Msg.FaxNoRequired)]
        [StringLength(40, ErrorMessage = Msg.FaxNoTooLong)]
        public string Address { get; set; }
        public bool IsRawFax { get; set; }
        public string NotifyAddress { get; set; }
    }
}
