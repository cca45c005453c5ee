/*
 * Lets a signed-in user browse address books and their fax contacts from the remote GARTEVIO
 * service, pick contacts or type ad-hoc numbers, and keep the chosen recipients in the session
 * list stored under Const.Recipients. Index and Contacts choose between the domain and the
 * personal endpoints by the SupportDomainAddressBook setting, map the responses to DTOs and mark
 * contacts already in the session list as checked. AddRecipient (POST), AddHoc and RemoveRecipient
 * each read that list, change it and write it back, and Recipients pages it in memory with the
 * same page size used for the remote calls. Failed remote calls are logged; a message mentioning
 * 401 or Unauthorized sends the user to login, and any other failure renders an empty page with a
 * generic error.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using log4net;

using DaltaRix.Constants;
using DaltaRix.Helpers;
using DaltaRix.Models;
using Contact = DaltaRix.Models.Contact;
using AddressBook = DaltaRix.Models.AddressBook;
using AddressBookDto = DaltaRix.Dtos.AddressBookDto;
using ContactDto = DaltaRix.Dtos.ContactDto;

namespace DaltaRix.Controllers
{
    [Authorize]
    public class AddressBookController : Controller
    {
        /// <summary>
        /// Page size for remote calls and for paging recipients, read on each controller instance;
        /// a missing setting yields 0, and text that is not a number or exceeds the Int16 range
        /// throws when the controller is created.
        /// </summary>
        private readonly int _maxResult = Convert.ToInt16(ConfigurationManager.AppSettings["GARTEVIO:apiMaxResult"]);
        /// <summary>
        /// Cached per instance; false unless the setting parses as a boolean true.
        /// </summary>
        private readonly bool _isSupportDomainAddressBookEnabled = IsSupportDomainAddressBookEnabled();

        private static readonly ILog _log = LogManager.GetLogger(typeof(AddressBookController));
        /// <summary>
        /// Formatted fax numbers: 3 to 30 characters, each a digit, whitespace, '-', '+', a
        /// parenthesis, 'x', '*' or '#', so "+1 (555) 010-0000 x12" matches but a letter other than
        /// x fails.
        /// </summary>
        private static readonly Regex _cookedFaxPattern = new Regex(@"^[\d\s\-\+\(\)x\*\#]{3,30}$", RegexOptions.Compiled);
        /// <summary>
        /// Raw fax strings: 1 to 40 printable ASCII characters, from space through '~'.
        /// </summary>
        private static readonly Regex _rawFaxPattern = new Regex(@"^[\x20-\x7E]{1,40}$", RegexOptions.Compiled);

        private static Boolean IsSupportDomainAddressBookEnabled()
        {
            // Boolean.TryParse ignores case and surrounding whitespace, so "True" enables the
            // feature, while a missing or unparsable value gives false.
            return Boolean.TryParse(ConfigurationManager.AppSettings["SupportDomainAddressBook"], out var supportDomainAddressBook) && supportDomainAddressBook;
        }



        // GET: AddressBook
        public ActionResult Index(Int32 page = 1, String type = null)
        {
            // The type is stored only when given, so paging links that omit it keep using the type
            // chosen earlier.
            if (!String.IsNullOrEmpty(type))
            {
                Session["AddrBookType"] = type;
            }
            try
            {
                if (this._isSupportDomainAddressBookEnabled)
                {
                    // The type comes from the session and is null if no request has set it yet.
                    var request = new AddressBook.Request
                    {
                        AddressBookType = (String)Session["AddrBookType"],
                        MaxResult = this._maxResult,
                        Page = page
                    };
                    var data = RequestHelper.Execute_GARTEVIO<Record<AddressBook.Response>>(GARTEVIO.URL.AddressBook, request);
                    Record<AddressBookDto> addrBooksRecord = new Record<AddressBookDto>
                    {
                        Records = data.Records?.Select(x => new AddressBookDto(x.AddressBookID, x.AddressBookName)).ToList(),
                        Pagination = data.Pagination
                    };
                    return View(addrBooksRecord);
                }
                else
                {
                    // The personal endpoint takes no address book type, so the stored type is
                    // ignored here.
                    var request = new AddressBook.PersonalAddressBookRequest
                    {
                        MaxResult = this._maxResult,
                        Page = page
                    };
                    var data = RequestHelper.Execute_GARTEVIO<Record<AddressBook.PersonalAddressBookResponse>>(GARTEVIO.URL.PersonalAddressBook, request);
                    Record<AddressBookDto> addrBooksRecord = new Record<AddressBookDto>
                    {
                        Records = data.Records?.Select(x => new AddressBookDto(x.AddressBookID, x.AddressBookName)).ToList(),
                        Pagination = data.Pagination
                    };
                    return View(addrBooksRecord);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // Expired sessions are recognised only by text in the exception message, not by a
                // status code.
                if (ex.Message.IndexOf("401", StringComparison.OrdinalIgnoreCase) >= 0 || ex.Message.IndexOf("Unauthorized", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    TempData[Const.Message] = new Tuple<String, String>(Msg.SessionExpired, Const.Error);
                    return RedirectToAction("Index", "Login");
                }
                TempData[Const.Message] = new Tuple<String, String>(Msg.GenericError, Const.Error);
                // An empty record on page 1 with zero total keeps the view's pagination from
                // failing.
                return View(new Record<AddressBookDto>
                {
                    Records = new List<AddressBookDto>(),
                    Pagination = new Pagination { Page = 1, PerPage = this._maxResult, Total = 0 }
                });
            }
        }

        public ActionResult Type()
        {
            return View();
        }

        public ActionResult Contacts(String id, String name = "", Int32 page = 1, String search = "")
        {
            if (!String.IsNullOrEmpty(name))
            {
                // Keeping the name in the session lets later pages, which omit it, still show the
                // address book title.
                Session["AddrBook"] = name;
            }
            ViewBag.ID = id;
            ViewBag.Name = Session["AddrBook"];
            ViewBag.Search = search;

            // The current selection is loaded only to mark which listed contacts are already
            // recipients.
            List<Recipient> recipients = (List<Recipient>)Session[Const.Recipients] ?? new List<Recipient>();
            try
            {
                if (this._isSupportDomainAddressBookEnabled)
                {
                    // The domain endpoint receives both fax address types as one combined string.
                    var request = new Contact.Request
                    {
                        AddressBookID = id,
                        AddressType = "fax||rawfax",
                        IsContactGroup = false,
                        Search = search,
                        MaxResult = this._maxResult,
                        Page = page
                    };
                    var data = RequestHelper.Execute_GARTEVIO<Record<Contact.Response>>(GARTEVIO.URL.Contact, request);
                    Record<ContactDto> contactsRecord = new Record<ContactDto>
                    {
                        Records = data.Records?.Select(x => new ContactDto(x.ContactID, x.DisplayName, x.CompanyName, x.Address, x.AddrType, x.NotifyAddress, recipients.Any(r => String.Equals(r.Id, x.ContactID)))).ToList(),
                        Pagination = data.Pagination
                    };
                    return View(contactsRecord);
                }
                else
                {
                    var request = new Contact.PersonalAddressBookContactRequest
                    {
                        AddressBookID = id,
                        IsContactGroup = false,
                        AddrType1 = "fax",
                        AddrType2 = "rawfax",
                        Search = search,
                        MaxResult = this._maxResult,
                        Page = page
                    };
                    var data = RequestHelper.Execute_GARTEVIO<Record<Contact.PersonalAddressBookContactResponse>>(GARTEVIO.URL.PersonalContact, request);
                    Record<ContactDto> contactsRecord = new Record<ContactDto>
                    {
                        Records = data.Records?.Select(x =>
                        {
                            // Personal contacts carry a list of addresses; the first entry whose
                            // type is fax or rawfax wins, so for [email, rawfax, fax] the rawfax
                            // one is used, and with none both address and type stay null.
                            var faxAddr = x.AddressList?.FirstOrDefault(a =>
                                String.Equals(a.AddrType, "fax", StringComparison.OrdinalIgnoreCase) ||
                                String.Equals(a.AddrType, "rawfax", StringComparison.OrdinalIgnoreCase));
                            var addrType = faxAddr?.AddrType;
                            var address = faxAddr?.Address;
                            // Personal contacts have no notify address, so null is passed.
                            return new ContactDto(x.ContactID, x.DisplayName, x.CompanyName, address, addrType, null, recipients.Any(r => String.Equals(r.Id, x.ContactID, StringComparison.OrdinalIgnoreCase)));
                        }).ToList(),
                        Pagination = data.Pagination
                    };
                    return View(contactsRecord);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                if (ex.Message.IndexOf("401", StringComparison.OrdinalIgnoreCase) >= 0 || ex.Message.IndexOf("Unauthorized", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    TempData[Const.Message] = new Tuple<String, String>(Msg.SessionExpired, Const.Error);
                    return RedirectToAction("Index", "Login");
                }
                TempData[Const.Message] = new Tuple<String, String>(Msg.GenericError, Const.Error);
                return View(new Record<ContactDto>
                {
                    Records = new List<ContactDto>(),
                    Pagination = new Pagination { Page = 1, PerPage = this._maxResult, Total = 0 }
                });
            }
        }
        

        public ActionResult AddRecipient()
        {
            return View();
        }

        [HttpPost]
        public ActionResult AddHoc(Recipient recipient)
        {
            // Only a non-empty address is checked against a pattern; an empty one is left to model
            // binding validation.
            if (!String.IsNullOrEmpty(recipient?.Address))
            {
                // The IsRawFax flag chooses the looser printable-ASCII pattern over the
                // formatted-number one.
                Regex pattern = recipient.IsRawFax ? _rawFaxPattern : _cookedFaxPattern;
                if (!pattern.IsMatch(recipient.Address))
                {
                    ModelState.AddModelError("Address", Msg.FaxNoFormatInvalid);
                }
            }
            if (!ModelState.IsValid)
            {
                // Redisplays the entry form with the posted values and the error.
                return View("AddRecipient", recipient);
            }
            List<Recipient> recipients = (List<Recipient>)Session[Const.Recipients] ?? new List<Recipient>();
            // A fresh GUID gives the ad-hoc entry an ID that RemoveRecipient can match on.
            recipient.Id = Guid.NewGuid().ToString();
            // Nulls become empty strings, as AddRecipient does for contacts.
            recipient.Company = recipient.Company ?? "";
            recipient.NotifyAddress = recipient.NotifyAddress ?? "";
            recipients.Add(recipient);
            // Writing back is needed when the session held no list and a new one was created.
            Session[Const.Recipients] = recipients;
            return RedirectToAction("Recipients", "AddressBook");
        }

        public ActionResult Recipients(Int32 page = 1)
        {
            List<Recipient> recipients = (List<Recipient>)Session[Const.Recipients] ?? new List<Recipient>();
            // With page size 10 and 25 recipients, page 2 skips 10 and takes 10, and HasMorePage
            // is 25 > 20, so true; page 3 takes the last 5, and 25 > 30 is false.
            Record<Recipient> recipientsRecord = new Record<Recipient>
            {
                Records = recipients.Skip(this._maxResult * (page - 1)).Take(this._maxResult).ToList(),
                Pagination = new Pagination
                {
                    Page = page,
                    PerPage = this._maxResult,
                    HasMorePage = recipients.Count > page * this._maxResult,
                    Total = recipients.Count
                }
            };
            return View(recipientsRecord);
        }

        [HttpPost]
        public ActionResult AddRecipient(List<ContactDto> contacts, Int32 page = 1, String intent = "done", String id = null, String search = "")
        {
            List<Recipient> recipients = (List<Recipient>)Session[Const.Recipients] ?? new List<Recipient>();
            // Only checked contacts are kept; a null posted list becomes empty.
            contacts = (contacts ?? new List<ContactDto>()).Where(c => c.IsChecked).ToList();

            // No contact selected and no candidate recipients
            if (intent == "done" && recipients.Count == 0 && contacts.Count == 0)
            {
                // Only the done intent with nothing chosen is an error; next or add with nothing
                // chosen simply go back to the contacts.
                TempData[Const.Message] = new Tuple<String, String>(Msg.SelectRecp, Const.Error);
                return RedirectToAction("Contacts", "AddressBook", new { id, page, search });
            }

            // Checked contact already exists in recipients
            contacts.RemoveAll(delegate(ContactDto c)
            {
                // Contacts already in the list are dropped, so re-checking a contact on another
                // page adds no duplicate; IDs match ordinally and with case.
                return recipients.Any(r => String.Equals(r.Id, c.ContactID));
            });

            foreach (ContactDto contact in contacts)
            {
                // Only an AddrType of rawfax, in any case, marks the recipient as raw; any other
                // type, including null, is treated as a formatted fax.
                recipients.Add(new Recipient
                {
                    Id = contact.ContactID,
                    Name = contact.DisplayName ?? "",
                    Company = contact.CompanyName ?? "",
                    Address = contact.Address ?? "",
                    IsRawFax = String.Equals(contact.AddrType, "rawfax", StringComparison.OrdinalIgnoreCase),
                    NotifyAddress = contact.NotifyAddress ?? ""
                });
            }

            // Written back so a newly created list is kept in the session.
            Session[Const.Recipients] = recipients;

            // next and add return to the same address book, page and search; any other intent goes
            // to the recipient list.
            if (intent == "next" || intent == "add")
            {
                return RedirectToAction("Contacts", "AddressBook", new { id, page, search });
            }
            return RedirectToAction("Recipients", "AddressBook");
        }

        [HttpPost]
        public ActionResult RemoveRecipient(String[] contacts)
        {
            // An empty or missing selection removes nothing and reports an error.
            if (contacts == null || contacts.Length == 0)
            {
                TempData[Const.Message] = new Tuple<String, String>(Msg.SelectRecp, Const.Error);
                return RedirectToAction("Recipients", "AddressBook");
            }

            List<Recipient> recipients = (List<Recipient>)Session[Const.Recipients] ?? new List<Recipient>();
            // Removes every recipient whose ID exactly equals a posted value.
            recipients.RemoveAll(r => contacts.Any(c => String.Equals(c, r.Id)));
            // Remove main recipient
            if (contacts.Contains("0"))
            {
                // The posted ID "0" stands for the main recipient kept in the message details; it
                // is cleared there, and if no details exist yet an empty HomeVM is stored.
                var message = (HomeVM)Session[Const.MsgDetails] ?? new HomeVM();
                message.MainRecipient = null;
                Session[Const.MsgDetails] = message;
            }
            Session[Const.Recipients] = recipients;
            return RedirectToAction("Recipients", "AddressBook");
        }
    }
}
