/*
 * Holds the fixed strings and endpoint descriptors that the controllers share: user-facing message
 * texts, relative API paths paired with HTTP methods for the remote messaging service and the MFP
 * device, and the keys for values kept in Session and TempData. Controllers pair a Msg text with
 * one of the Const severity strings in a Tuple stored under Const.Message in TempData. Each API
 * object is built once, when its static class is first used, and is then passed to the request
 * helpers. The URL fields are static but not readonly, so any code can replace them.
 */
using RestSharp;
using DaltaRix.Models;
using System.Web;

namespace DaltaRix.Constants
{
	/// <summary>
	/// These are the texts shown to the user. InboxController also throws DownloadFailed as an
	/// exception message, so it reaches the page through the catch in Print.
	/// </summary>
	public class Msg
	{
		public const string InvalidCredentials = "The username or password is incorrect.";
		/// <summary>
		/// The two literals are joined at compile time, so the value is a single constant string.
		/// </summary>
		public const string NoLoginSessionFailed = "Failed to login. " + "Please enter your username and password";
		public const string DownloadFailed = "Failed to download message! Check download permission.";
		public const string InvalidDateFormat = "Invalid date format!";
		public const string SelectOneRecp = "Please enter at least one recipient to continue.";
		public const string FailedUpload = "Failed to upload document to the server!";
		public const string FailedSend = "Failed to send message!";
		public const string FailedScan = "Failed to scan message! Please try again.";
		public const string ScanCancelled = "Scan operation has been cancelled. Please try again.";
		public const string SessionExpired = "Your session has expired. Please log in again.";
		public const string GenericError = "Unable to load address book. Please try again.";
		public const string RecipientNameRequired = "Recipient Name is required.";
		public const string FaxNoRequired = "Fax No. is required.";
		public const string FaxNoTooLong = "Fax No. must be 40 characters or fewer.";
		public const string FaxNoFormatInvalid = "Fax No. format is invalid.";
		public const string SelectRecp = "Please select a recipient.";
		public const string CoverPageAdded = "A cover page is selected.";
		public const string FaxOptionsSaved = "Fax options are saved.";
		public const string NoRecords = "No records available.";
		public const string SendingMessage = "Your message is being process.";
		public const string MessageDownloaded = "The message has been downloaded. Proceed to printing.";
	}
	public static class GARTEVIO
	{
		public static class URL
		{
			/// <summary>
			/// Only this entry passes a third argument, false. The other entries leave that
			/// argument to the API constructor's default.
			/// </summary>
			public static API OAuth = new API("OAuth/Token", Method.POST, false);
			public static API BindMfpAuth = new API("api/mfp", Method.POST);
			public static API UserDetails = new API("api/user/details", Method.POST);
			public static API CoverPage = new API("api/document/coverpage", Method.GET);
			public static API Inbox = new API("api/message/list", Method.POST);
			public static API Message = new API("api/message/details", Method.POST);
			public static API MessageDownload = new API("api/message/download", Method.POST);
			public static API PersonalAddressBook = new API("api/addressbook/list", Method.POST);
			public static API PersonalContact = new API("api/contact/list", Method.POST);
			public static API AddressBook = new API("api/mfp/addressbook", Method.POST);
			public static API Contact = new API("api/mfp/contact", Method.POST);
			public static API FileUpload = new API("api/upload", Method.POST);
			public static API MessageSend = new API("api/message/send", Method.POST);
		}
		public const string FolderPath = "Temp";
	}
	public static class MFP
	{
		public static class URL
		{
			/// <summary>
			/// These are device-side job endpoints, and every one is sent as POST.
			/// </summary>
			public static API GetLoginUser = new API("mfpcommon/GetLoginUser", Method.POST);
			public static API Scan = new API("mfpscan/ExecuteJob", Method.POST);
			public static API Print = new API("mfpprint/ExecuteJob", Method.POST);
		}
		/// <summary>
		/// These are Session key names for MFP values. LoginController stores the key from
		/// MfpManager.GetApiKey under APIKey, and HomeController.Save stores the scan file name
		/// under FileName.
		/// </summary>
		public const string APIKey = "MFP_APIKey";
		public const string JobID = "JobID";
		public const string FileName = "FileName";
	}
	public static class Const
	{
		/// <summary>
		/// These are Session and TempData key names. LoginController treats a value under Token in
		/// Session as a signed-in session and skips the login page.
		/// </summary>
		public const string Token = "Token";
		public const string User = "User";
		public const string MsgDetails = "MsgDetails";
		public const string FaxOptions = "FaxOptions";
		public const string TrackingInfo = "TrackingInfo";
		public const string BillingCode = "BillingCode";
		public const string ScheduleDate = "ScheduleDate";
		public const string Documents = "Documents";
		public const string Recipients = "Recipients";
		public const string TotalRecipients = "TotalRecipients";
		public const string AttemptSendMessage = "AttemptSendMessage";
		public const string MessageInfo = "MessageInfo";
		public const string Message = "Message";
		/// <summary>
		/// These severity strings form the second item of the TempData message tuple. They are
		/// lower case, unlike the key names above.
		/// </summary>
		public const string Info = "info";
		public const string Warning = "warning";
		public const string Success = "success";
		public const string Error = "error";
	}
}
