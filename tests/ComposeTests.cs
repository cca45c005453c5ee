/*
 * Checks the compose page, fax options and cover page through one signed-in session per test. Save
 * posts the main-recipient form plus one extra field that decides what happens next: IsSend tries
 * to send, and ReturnUrl names the page to return to.
 */
using DaltaRix.Constants;
using Xunit;

namespace DaltaRix.Tests
{
    [Collection("app")]
    public class ComposeTests
    {
        private readonly Client _client = Client.SignIn();

        private (string Path, string Body) Save(string name, string fax, string button, string value)
        {
            return _client.Post("/Home/Save", "MainRecipient.Name", name, "MainRecipient.Address", fax, "MainRecipient.IsRawFax", "false", button, value);
        }

        [Fact]
        public void ComposeKeepsOneMainRecipientUntilReset()
        {
            // Sending with no recipient at all asks for one.
            Assert.Contains(Msg.SelectOneRecp, Save("", "", "IsSend", "true").Body);

            // Saving with a ReturnUrl lands on that page. A second save replaces the main
            // recipient rather than adding another, so the count stays at 1.
            Assert.Equal("/FaxOptions", Save("Bob", "+1 555 0200", "ReturnUrl", "/FaxOptions").Path);
            var replaced = Save("Carol", "+1 555 0300", "ReturnUrl", "/");
            Assert.Contains("Recipients: 1.", replaced.Body);
            Assert.Contains("value=\"Carol\"", replaced.Body);
            // Once there is a recipient, IsSend moves on to the scan page.
            Assert.Equal("/Mfp/Scan", Save("Carol", "+1 555 0300", "IsSend", "true").Path);

            // reset=true empties the recipients, and a message in the query string is shown on the
            // page.
            Assert.Contains("Recipients: 0.", _client.Get("/Home/Index?reset=true").Body);
            Assert.Contains("Went wrong", _client.Get("/Home/Index?message=Went+wrong").Body);
        }

        [Fact]
        public void SaveReturnsOnlyToAPageOfTheApp()
        {
            Assert.Equal("/", Save("", "", "ReturnUrl", Client.Stub + "api/document/coverpage").Path);
            Assert.Equal("/", _client.Post("/Home/Save").Path);
        }

        [Fact]
        public void FaxOptionsAreSavedOnlyWithAGoodDate()
        {
            // Fax options start out with the signed-in user's display name.
            Assert.Contains("value=\"Alice Ng\"", _client.Get("/FaxOptions").Body);

            // A date with the ISO T separator is rejected: the page stays on FaxOptions and the
            // earlier name is kept. The space-separated form of the same date is accepted and
            // saved.
            var bad = _client.Post("/Home/SaveFaxOptions", "DisplayName", "Desk 4", "ScheduleDate", "2027-01-05T09:30");
            Assert.Equal("/FaxOptions", bad.Path);
            Assert.Contains(Msg.InvalidDateFormat, bad.Body);
            Assert.Contains("value=\"Alice Ng\"", bad.Body);

            Assert.Contains(Msg.FaxOptionsSaved, _client.Post("/Home/SaveFaxOptions", "DisplayName", "Desk 4", "ScheduleDate", "2027-01-05 09:30").Body);
            Assert.Contains("value=\"Desk 4\"", _client.Get("/FaxOptions").Body);
        }

        [Fact]
        public void CoverPageIsReplacedByTheNextChoice()
        {
            // Each choice of cover page replaces the one before, and an empty choice clears it.
            Assert.Contains("value=\"Urgent\"", _client.Get("/CoverPage").Body);

            var chosen = _client.Post("/CoverPage/Add", "coverPage", "Urgent");
            Assert.Contains(Msg.CoverPageAdded, chosen.Body);
            Assert.Contains("Cover page: Urgent.", chosen.Body);
            Assert.Contains("Cover page: Standard.", _client.Post("/CoverPage/Add", "coverPage", "Standard").Body);
            Assert.Contains("Cover page: none.", _client.Post("/CoverPage/Add", "coverPage", "").Body);
        }
    }
}
