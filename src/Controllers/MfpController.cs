/*
 * Serves the device-facing side of scanning and printing. CheckStatus runs MfpManager.ProcessFile
 * and returns its status and message together as one string. Anonymous endpoints let the device
 * upload a scanned file, saved through Helper.UploadFile, and fetch a downloaded Inbox file, which
 * GetFile deletes after every attempt. Log writes client-side entries only when an X-UISessionId
 * header is present.
 */
using log4net;
using DaltaRix.Constants;
using DaltaRix.Managers;
using DaltaRix.Models;
using DaltaRix.Helpers;
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Mvc;

namespace DaltaRix.Controllers
{
    [Authorize]
    public class MfpController : Controller
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(MfpController));

        // GET: Mfp/Index
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Scan()
        {
            return View();
        }

        public string CheckStatus()
        {
            Response<string> res = new MfpManager().ProcessFile();
            // The result is the status text, a pipe, then the message.
            return res.Status.ToString() + "|" + res.Message;
        }

        
        [AllowAnonymous]
        public void UploadFile()
        {
            _log.Info("UploadFile");
            // Only the first posted file is read. With no file, the request ends and nothing is
            // saved.
            if (Request.Files.Count > 0)
            {
                HttpPostedFileBase file = Request.Files[0];
                string name = GetBareFileName(file.FileName);
                // Only a scan in the configured file format is kept.
                if (string.IsNullOrEmpty(name) || !Path.GetExtension(name).Equals("." + ConfigurationManager.AppSettings["File:format"], StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                byte[] data;
                using (BinaryReader reader = new BinaryReader(Request.Files[0].InputStream))
                {
                    // Exactly ContentLength bytes are read from the upload stream.
                    data = reader.ReadBytes(Request.Files[0].ContentLength);
                }
                // A null folder is passed here, unlike the Inbox folder used for downloads.
                Helper.UploadFile(name, data, null);
            }
        }

        private static string GetBareFileName(string fileName)
        {
            // Path.GetFileName drops any directory part, so "a/b/x.pdf" becomes "x.pdf". The names
            // "." and ".." become empty.
            string name = Path.GetFileName(fileName ?? "");
            return name == "." || name == ".." ? "" : name;
        }

        [AllowAnonymous]
        [Route("GetFile/{fileName}")]
        public ActionResult GetFile(string fileName)
        {
            _log.Info("GetFile");
            string name = null;
            try
            {
                name = GetBareFileName(fileName);
                string fileExtension = Path.GetExtension(name).TrimStart('.');
                byte[] data = Helper.GetFile(name, "Inbox");
                if (data.Length == 0)
                {
                    return HttpNotFound();
                }
                // The content type is "application/" plus the extension, for example
                // application/pdf for x.pdf.
                return File(new MemoryStream(data), "application/" + fileExtension);
            }
            catch (Exception ex)
            {
                _log.Error("Error: {0}", ex);
                return new HttpStatusCodeResult(500);
            }
            finally
            {
                // The file is deleted whether it was served, missing or failed, so each file can
                // be fetched only once.
                if (!string.IsNullOrEmpty(name))
                {
                    Helper.DeleteFile(name, "Inbox");
                }
            }
        }

        [AllowAnonymous]
        [HttpPost]
        public void Log(string keyword, string data)
        {
            string uiSessionId = HttpContext.Request.Headers["X-UISessionId"];
            if (!string.IsNullOrEmpty(uiSessionId))
            {
                _log.Info(keyword + " >> " + data);
            }
        }
    }
}
