/*
 * Drives the main fax-composing screen for signed-in users. Index shows the draft kept in Session.
 * Save merges the main recipient into the Session recipient list and then either returns or moves
 * on to the scan step. FaxOptions and SaveFaxOptions edit the sender and scheduling settings
 * stored in Session. Status and error texts travel to the next page as a Tuple of text and
 * severity under Const.Message in TempData. Two anonymous actions encrypt a name and password pair
 * and show a login link carrying the result, which LoginController.SecureAuth decrypts.
 */
using GarrerelConnector.Helpers;
using DaltaRix.Constants;
using DaltaRix.Models;
using DaltaRix.Helpers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using log4net;

namespace DaltaRix.Controllers
{
    [Authorize]
    public class HomeController : Controller
	{
        // GET: Home
        public ActionResult Index(HomeVM home, bool reset = false, string message = null)
		{
			// When reset is true, Helper.ClearSession runs before the Session draft is read below.
			if (reset)
			{
				Helper.ClearSession();
			}
				
			if (!string.IsNullOrEmpty(message))
			{
				// A message from the query string is always shown as an error.
				TempData[Const.Message] = new Tuple<string, string>(message, Const.Error);
			}
			// The view shows the draft stored by Save, or an empty HomeVM when Session has none.
			HomeVM msgInfo = (HomeVM)Session[Const.MsgDetails] ?? new HomeVM();
            return View(msgInfo);
        }

		[HttpPost]
		public ActionResult Save(HomeVM home)
		{
			List<Recipient> recipients = (List<Recipient>)Session[Const.Recipients] ?? new List<Recipient>();

			// The recipient with Id "0" is the one typed into the main fields. Any earlier copy is
			// removed, so each save leaves at most one.
			var recipientMain = recipients.Where(x=>x.Id.Equals("0")).FirstOrDefault();
			if(recipientMain != null)
            {
				recipients.RemoveAll(r => r.Id.Equals("0"));
			}

			// Only a non-empty address adds a main recipient. A null name or company becomes an
			// empty string, and NotifyAddress is cleared.
			if (!string.IsNullOrEmpty(home.MainRecipient?.Address))
			{
				home.MainRecipient.Id = "0";
				home.MainRecipient.Name = home.MainRecipient.Name ?? "";
				home.MainRecipient.Company = home.MainRecipient.Company ?? "";
				home.MainRecipient.NotifyAddress = "";

                recipients.Add(home.MainRecipient);
			}

			Session[Const.Recipients] = recipients;
			Session[Const.MsgDetails] = home;

            if (home.IsSend)
            {
				var fileFormat = ConfigurationManager.AppSettings["File:format"];

				// The scan file name is set once, as a new GUID plus the File:format extension
				// (for example <guid>.pdf when the setting is pdf). Later saves reuse it until
				// Session is cleared.
				if(string.IsNullOrEmpty(Session[MFP.FileName]?.ToString()))
                {
					var filename = Guid.NewGuid();
					Session[MFP.FileName] = string.Format("{0}.{1}", filename, fileFormat);
				}
				// The file name is stored before this check, so it stays in Session even when the
				// user is sent back for lack of recipients.
				if (recipients.Count == 0)
				{
					TempData[Const.Message] = new Tuple<string, string>(Msg.SelectOneRecp, Const.Error);
					return RedirectToAction("Index", "Home");
				}
				
				return RedirectToAction("Scan", "Mfp");
            }
			// Without send, only a local ReturnUrl is followed. Anything else goes to Index.
			return Redirect(Url.IsLocalUrl(home.ReturnUrl) ? home.ReturnUrl : Url.Action("Index", "Home"));
        }

		[Route("FaxOptions")]
		public ActionResult FaxOptions()
		{
			// This assumes a User is in Session. A blank saved display name or company name falls
			// back to the user's own value.
			User user = (User)Session[Const.User];
			FaxOptions faxOpt = (FaxOptions)Session[Const.FaxOptions] ?? new FaxOptions();
			
			FaxOptions faxOptions = new FaxOptions()
			{
				DisplayName = string.IsNullOrEmpty(faxOpt.DisplayName) ? user.DisplayName : faxOpt.DisplayName,
				CompanyName = string.IsNullOrEmpty(faxOpt.CompanyName) ? user.CompanyName : faxOpt.CompanyName,
				BillingCode = faxOpt.BillingCode,
				TrackingInfo = faxOpt.TrackingInfo,
				ScheduleDate = faxOpt.ScheduleDate,
            };

			return View(faxOptions);
		}

		[HttpPost]
		public ActionResult SaveFaxOptions(FaxOptions faxOptions)
		{
			// An empty schedule date is allowed. A non-empty one must pass Helper.ValidateDate, or
			// nothing is saved.
			if (!string.IsNullOrEmpty(faxOptions.ScheduleDate))
			{
				if (!Helper.ValidateDate(faxOptions.ScheduleDate))
				{
					TempData[Const.Message] = new Tuple<string, string>(Msg.InvalidDateFormat, Const.Error);
					return RedirectToAction("FaxOptions", "Home");
				}	
			}
				
			Session[Const.FaxOptions] = faxOptions;
			
			// Success
			TempData[Const.Message] = new Tuple<string, string>(Msg.FaxOptionsSaved, Const.Info);
			return RedirectToAction("Index", "Home");
		}

		[Route("Success")]
		public ActionResult Success(MessageSend.Response msg)
		{
			return View(msg);
		}

		[AllowAnonymous]
		[Route("EncryptionTool")]
		public ActionResult EncryptionTool()
        {
			var encryptedPassword = TempData["EncryptedPassword"] as string;
			if (!string.IsNullOrEmpty(encryptedPassword))
			{
				ViewBag.FullUrl = GetFullUrl(encryptedPassword);
			}
			return View();
		}

		[AllowAnonymous]
		[HttpPost]
		public ActionResult EncryptText(string name, string password)
		{
			// Name and password are joined with "||". SecureAuth splits on the first "||" and
			// rejoins the rest, so a password may contain "||" but a name may not.
			var text = name + "||" + password;
			var output = Encryptor.Encrypt(text);
			TempData["EncryptedPassword"] = output;
			return RedirectToAction("EncryptionTool", "Home");
		}

		private string GetFullUrl(string encryptedParameter)
		{
			string scheme = Request.Url.GetLeftPart(UriPartial.Authority);
			var appPath = Request.ApplicationPath.TrimEnd('/');

			string fullUrl = scheme + appPath + "/login/app?d=" + Uri.EscapeDataString(encryptedParameter);
			return fullUrl;
		}
	}
}
