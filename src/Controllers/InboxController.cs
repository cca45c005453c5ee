/*
 * Shows the signed-in user's inbox and single messages, fetched from the remote messaging service
 * through RequestHelper, and prepares a message for printing. Print downloads the message bytes in
 * the configured file format and stores them with Helper.UploadFile under the Inbox folder. It
 * then reopens the message page marked as downloaded. Results and failures reach the page as a
 * TempData tuple.
 */
using log4net;
using RestSharp;
using DaltaRix.Constants;
using DaltaRix.Helpers;
using DaltaRix.Models;
using System;
using System.Configuration;
using System.Web.Mvc;

namespace DaltaRix.Controllers
{
    [Authorize]
    public class InboxController : Controller
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(InboxController));

        /// <summary>
        /// This is the page size for the list call, read once per controller instance.
        /// Convert.ToInt16 turns a missing setting into 0 and throws for a value above 32767.
        /// </summary>
        private readonly int _maxResult = Convert.ToInt16(ConfigurationManager.AppSettings["GARTEVIO:apiMaxResult"]);

        // GET: Inbox
        [Route("Inbox")]
        public ActionResult Index(int page = 1)
        {
           // The request lists every message in the Inbox folder, read or unread, downloaded or
           // not, newest first. Pages start at 1.
           var req = new Inbox.Request()
            {
                FolderName = "Inbox",
                Downloaded = "all",
                Read = "all",
                SortDescending = true,
                MaxResult = _maxResult,
                Page = page
            };
            var res = RequestHelper.Execute_GARTEVIO<Record<Inbox.Response>>(GARTEVIO.URL.Inbox, req);
            return View(res);
        }

        [Route("Message/{id?}")]
        public ActionResult Message(string id, int imgPage = 1, bool isDownloaded = false)
        {
            var request = new Message.Request()
            {
                MessageID = id,
            };
            // A null response is replaced with an empty one, so the image URL and the flag can
            // still be set.
            var messages = RequestHelper.Execute_GARTEVIO<Message.Response>(GARTEVIO.URL.Message, request) ?? new Message.Response();
            var thumbnailImgUrl = ConfigurationManager.AppSettings["GARTEVIO:thumbnailImgUrl"];
            // The thumbnail URL is built on the configured base address, with xsactSeq fixed at 1
            // and a width of 200.
            messages.ImageUrl = thumbnailImgUrl + "api/message/image?messageID=" + id + "&xsactSeq=1&width=200";

            messages.IsDownloaded = isDownloaded;

            return View(messages);
        }

        public ActionResult Print(string id)
        {
            try
            {
                if (DownloadMessage(id))
                {
                    TempData[Const.Message] = new Tuple<string, string>(Msg.MessageDownloaded, Const.Success);
                    return RedirectToAction("Message", "Inbox", new { id, isDownloaded = true });
                }
                // A false result from DownloadMessage becomes an exception, so both failure paths
                // share the catch below, which logs the error and shows its message.
                throw new Exception(Msg.DownloadFailed);
            }
            catch (Exception ex)
            {
                _log.Error("Error: {0}", ex);
                TempData[Const.Message] = new Tuple<string, string>(ex.Message, Const.Error);
            }
            return RedirectToAction("Message", "Inbox", new { id });
        }

        private bool DownloadMessage(string msgId)
        {
            try
            {
                var format = ConfigurationManager.AppSettings["File:format"];
                var request = new MessageDownload.Request()
                {
                    MessageID = msgId,
                    DeliveryNum = "1",
                    DownloadType = format?.ToUpper(),
                };
                // The call is typed as IRestResponse, and its RawBytes are stored as the file
                // content.
                var res = RequestHelper.Execute_GARTEVIO<IRestResponse>(GARTEVIO.URL.MessageDownload, request, false);
                // The file is stored as <id>.<format>, for example 123.pdf when File:format is
                // pdf. MfpController.GetFile later reads that name from Inbox and deletes it.
                return Helper.UploadFile(msgId + "." + format, res.RawBytes, "Inbox");
            }
            catch (Exception ex)
            {
                // Any failure, including a null response, returns false instead of throwing.
                _log.Error("Error: {0}", ex);
            }
            return false;
        }
    }
}
