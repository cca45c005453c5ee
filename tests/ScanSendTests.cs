/*
 * Scan-and-send tests follow a saved send request to /Mfp/Scan, then play the device by running
 * mfpscan/ExecuteJob, which uploads to /Mfp/UploadFile. /Mfp/CheckStatus answers with a state and
 * a detail joined by a bar. Separate tests post raw uploads and log entries with HttpClient and
 * check the files written under AppFixture.Root.
 */
using DaltaRix.Constants;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace DaltaRix.Tests
{
    [Collection("app")]
    public class ScanSendTests
    {
        private static string ScanFile(string scanPage)
        {
            // The scan page gives its script the job's file name as FileName: "...", and uploads
            // must use that name to match the pending job.
            return Regex.Match(scanPage, "FileName: \"(.+?)\"").Groups[1].Value;
        }

        /// <summary>
        /// Presses Send with the fax number as the main recipient, then does what the scan page's
        /// script does; answers the last status.
        /// </summary>
        public static string Send(Client client, string fax)
        {
            var scan = client.Post("/Home/Save", "MainRecipient.Name", "Main", "MainRecipient.Address", fax, "IsSend", "true");
            Assert.Equal("/Mfp/Scan", scan.Path);
            // The device call gets the app's upload URL and the job's file name, and its reply
            // must begin with 200.
            Assert.StartsWith("200", Client.Mfp("mfpscan/ExecuteJob", "UploadUrl", Client.App + "/Mfp/UploadFile", "FileName", ScanFile(scan.Body)));
            return client.Post("/Mfp/CheckStatus").Body;
        }

        [Fact]
        public void ScannedFaxReachesTheRecipientOnce()
        {
            var alice = Client.SignIn();
            // Contact c-2 is checked as a fax recipient here, so with the main number the fax has
            // two recipients.
            alice.Post("/AddressBook/AddRecipient", "id", "p-1", "intent", "done", "contacts[0].IsChecked", "true", "contacts[0].ContactID", "c-2",
                "contacts[0].DisplayName", "Carol Diaz", "contacts[0].Address", "+1 555 0300", "contacts[0].AddrType", "fax");
            alice.Post("/CoverPage/Add", "coverPage", "Urgent");
            alice.Post("/Home/SaveFaxOptions", "DisplayName", "Alice at desk 4", "BillingCode", "B-7");
            // Without a main recipient the save only leaves the status at Pending with
            // SendingMessage.
            alice.Post("/Home/Save", "IsSend", "true");
            Assert.Equal("Pending|" + Msg.SendingMessage, alice.Post("/Mfp/CheckStatus").Body);

            // status[0] holds the state and status[1] the message ID used by the success page and
            // the inbox check.
            var status = Send(alice, "+1 555 0200").Split('|');
            Assert.Equal("Success", status[0]);
            Assert.Contains(status[1], alice.Get("/Success?MessageID=" + status[1]).Body);
            Assert.StartsWith("Pending|", alice.Post("/Mfp/CheckStatus").Body);
            // After a send the status goes back to Pending and the home page shows no recipients,
            // so the recipient list is cleared.
            Assert.Contains("Recipients: 0.", alice.Get("/").Body);

            var inbox = Client.SignIn("bob").Get("/Inbox").Body;
            // Matching the message ID exactly once proves that bob received a single copy.
            Assert.Single(Regex.Matches(inbox, status[1]));
            Assert.Contains("Alice at desk 4, ", inbox);
            Assert.Contains("2 pages", inbox);
        }

        [Fact]
        public void EmptyScanFailsTheUpload()
        {
            var alice = Client.SignIn();
            var scan = alice.Post("/Home/Save", "MainRecipient.Name", "Bob", "MainRecipient.Address", "+1 555 0200", "IsSend", "true");
            // Zero bytes are posted under the pending job's file name, which the app must report
            // as FailedUpload.
            new HttpClient().PostAsync(Client.App + "/Mfp/UploadFile", new MultipartFormDataContent { { new ByteArrayContent(new byte[0]), "file", ScanFile(scan.Body) } }).Wait();

            Assert.Equal("Error|" + Msg.FailedUpload, alice.Post("/Mfp/CheckStatus").Body);
        }

        [Fact]
        public void UploadKeepsOnlyAFileOfTheScanFormat()
        {
            // The upload has a .txt name and no pending job, so it must not be kept in src/Temp.
            new HttpClient().PostAsync(Client.App + "/Mfp/UploadFile", new MultipartFormDataContent { { new StringContent("note"), "file", "note.txt" } }).Wait();

            Assert.False(File.Exists(Path.Combine(AppFixture.Root, "src", "Temp", "note.txt")));
        }

        [Fact]
        public void MfpLogIsWrittenOnlyWithTheSessionHeader()
        {
            var http = new HttpClient();
            http.PostAsync(Client.App + "/Mfp/Log", new StringContent("keyword=scan&data=without-header", null, "application/x-www-form-urlencoded")).Wait();
            // DefaultRequestHeaders only affects later requests, so the first post is sent without
            // X-UISessionId.
            http.DefaultRequestHeaders.Add("X-UISessionId", "S1");
            http.PostAsync(Client.App + "/Mfp/Log", new StringContent("keyword=scan&data=with-header", null, "application/x-www-form-urlencoded")).Wait();

            var log = File.ReadAllText(Path.Combine(AppFixture.Root, "src", "Logs", "app.log"));
            // Log lines take the form keyword >> data.
            Assert.Contains("scan >> with-header", log);
            Assert.DoesNotContain("without-header", log);
        }
    }
}
