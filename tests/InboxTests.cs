using DaltaRix.Constants;
using System.IO;
using Xunit;

namespace DaltaRix.Tests
{
    [Collection("app")]
    public class InboxTests
    {
        private readonly Client _bob = Client.SignIn("bob");

        private static string SendToBob()
        {
            // Send's result is split at "|", and its second part is the new message id.
            return ScanSendTests.Send(Client.SignIn(), "+1 (555) 0200").Split('|')[1];
        }

        [Fact]
        public void InboxListsNewestFirstAndOpensAMessage()
        {
            string older = SendToBob(), newer = SendToBob();

            var inbox = _bob.Get("/Inbox").Body;
            // The newer message's link comes first, so the inbox is sorted newest first. Each row
            // shows the sender, the local date and time, and the page count.
            Assert.True(inbox.IndexOf("/Message/" + newer) < inbox.IndexOf("/Message/" + older));
            Assert.Matches(@"Alice Ng, \d{4}-\d\d-\d\d \d\d:\d\d [AP]M, 1 pages", inbox);

            var message = _bob.Get("/Message/" + newer).Body;
            Assert.Contains("api/message/image?messageID=" + newer, message);
            Assert.Contains("/Inbox/Print/" + newer, message);
        }

        [Fact]
        public void PrintDownloadsTheMessageForTheMfpOnce()
        {
            var id = SendToBob();
            // The app hands the device /GetFile/<id>.pdf; it is built here to compare with the
            // page and to pass to the print job.
            var fileUrl = Client.App + "/GetFile/" + id + ".pdf";

            var downloaded = _bob.Get("/Inbox/Print?id=" + id);
            Assert.Equal("/Message/" + id + "?isDownloaded=True", downloaded.Path);
            Assert.Contains(Msg.MessageDownloaded, downloaded.Body);
            Assert.Contains("FileUrl: \"" + fileUrl + "\"", downloaded.Body);

            Assert.StartsWith("200", Client.Mfp("mfpprint/ExecuteJob", "FileUrl", fileUrl));
            Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(AppFixture.Root, "stubs", "printed", id + ".pdf")));
            // A second fetch of the same file returns an empty body, so each file is served only
            // once.
            Assert.Equal("", _bob.Get("/GetFile/" + id + ".pdf").Body);
            // A path with encoded backslashes and .. segments must not return the contents of
            // Web.config.
            Assert.DoesNotContain("appSettings", _bob.Get("/GetFile/..%5C..%5CWeb.config").Body);
        }

        [Fact]
        public void DownloadOfAnotherUsersMessageFails()
        {
            // alice's session cannot download a message that was sent to bob.
            Assert.Contains(Msg.DownloadFailed, Client.SignIn().Get("/Inbox/Print?id=" + SendToBob()).Body);
        }
    }
}
