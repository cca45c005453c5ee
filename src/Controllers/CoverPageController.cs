/*
 * Lists the cover pages returned by the remote service and, when one is posted, puts it into the
 * session document list as the single merged document before returning to the home page.
 */
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using DaltaRix.Constants;
using DaltaRix.Helpers;
using DaltaRix.Models;

namespace DaltaRix.Controllers
{
    [Authorize]
    public class CoverPageController : Controller
    {
        // GET: CoverPage
        public ActionResult Index()
        {
            List <CoverPage> coverPages = RequestHelper.Execute_GARTEVIO<List<CoverPage>>(GARTEVIO.URL.CoverPage, null);
            return View(coverPages);
        }

        [HttpPost]
        public ActionResult Add(String coverPage)
        {
            List<Document> documents = (List<Document>)Session[Const.Documents] ?? new List<Document>();
            // Existing merged entries are removed first so at most one cover page remains; an
            // empty choice only removes it, yet the added message is still shown.
            documents.RemoveAll(d => d.IsMerge);
            if (!String.IsNullOrEmpty(coverPage))
            {
                documents.Add(new Document { Name = coverPage, IsMerge = true });
            }
            Session[Const.Documents] = documents;
            TempData[Const.Message] = new Tuple<String, String>(Msg.CoverPageAdded, Const.Info);
            return RedirectToAction("Index", "Home");
        }
    }
}
