/*
 * Turns a scanned file into a fax message using values held in the session: the scanned file name,
 * the draft's recipients, documents and fax options, and the signed-in user. ProcessFile answers
 * Pending until a file is ready. It then uploads the file, deletes the local copy and sends one
 * message with the uploaded document added.
 */
using DaltaRix.Constants;
using DaltaRix.Helpers;
using DaltaRix.Models;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.SessionState;

namespace DaltaRix.Managers
{
    public class MfpManager
    {
        public string GetApiKey()
        {
            return ConfigurationManager.AppSettings["MFP:apiKey"];
        }

        /// <summary>
        /// Sends the file that the MFP scanned into Temp, once it is there: uploads it, then sends
        /// one message of it to the draft's recipients. Answers Pending until then, and for a file
        /// whose send was already attempted.
        /// </summary>
        public Response<string> ProcessFile()
        {
            var session = HttpContext.Current.Session;
            var fileName = session[MFP.FileName] as string;

            // Pending covers three cases: no file name, a file already attempted, and a file not
            // yet ready. After Failed clears the name, calls stay Pending until a new name is set.
            if (string.IsNullOrEmpty(fileName) || fileName.Equals(session[Const.AttemptSendMessage]) || !Helper.IsFileReady(fileName))
            {
                return new Response<string> { Status = "Pending", Message = Msg.SendingMessage };
            }

            // Marked before uploading, so a repeated call for this file returns Pending and never
            // uploads or sends it twice, even if this attempt fails.
            session[Const.AttemptSendMessage] = fileName;
            var upload = RequestHelper.Execute_GARTEVIO_UploadFile(new FileUpload.Request { FileBytes = Helper.GetFile(fileName) });
            Helper.DeleteFile(fileName);

            if (string.IsNullOrEmpty(upload?.FileName))
            {
                return Failed(session, Msg.FailedUpload);
            }

            // ToList copies the list, so adding the upload leaves the session's documents
            // unchanged; a missing list counts as empty.
            var documents = ((List<Document>)session[Const.Documents] ?? new List<Document>()).ToList();
            documents.Add(new Document { Name = upload.FileName });
            var request = new MessageSend.Request
            {
                Recipients = (List<Recipient>)session[Const.Recipients],
                Documents = documents,
                FaxOptions = (FaxOptions)session[Const.FaxOptions],
                Sender = (User)session[Const.User]
            };
            var sent = RequestHelper.Execute_GARTEVIO<MessageSend.Response>(GARTEVIO.URL.MessageSend, request, jsonBody: true);

            if (string.IsNullOrEmpty(sent?.MessageID))
            {
                return Failed(session, Msg.FailedSend);
            }

            Helper.ClearSession();
            return new Response<string> { Status = "Success", Message = sent.MessageID };
        }

        private static Response<string> Failed(HttpSessionState session, string message)
        {
            // The next Send scans into a new file.
            session[MFP.FileName] = null;
            return new Response<string> { Status = "Error", Message = message };
        }
    }
}
