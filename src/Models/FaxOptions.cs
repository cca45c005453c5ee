/*
 * Per-fax sender names, billing and tracking text, and a schedule date kept as a string.
 */
namespace DaltaRix.Models
{
    public class FaxOptions
    {
        public string DisplayName { get; set; }
        public string CompanyName { get; set; }
        public string BillingCode { get; set; }
        public string TrackingInfo { get; set; }
        public string ScheduleDate { get; set; }
    }
}
