/*
 * Drives the address-book pages through a signed-in browser session against the running app and
 * checks the HTML they return. Each test gets its own Client, signed in as the default user, and
 * all tests share the one app started for the "app" collection. The tests follow the path from
 * book types to books to paged contacts, tick contacts into recipients, add ad hoc recipients
 * under the fax-number rules, remove recipients, and check how service errors and an expired
 * session are shown.
 */
using DaltaRix.Constants;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace DaltaRix.Tests
{
    [Collection("app")]
    public class AddressBookTests
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so every test signs in again and starts with
        /// its own cookie session.
        /// </summary>
        private readonly Client _client = Client.SignIn();

        /// <summary>
        /// Posts one page of book p-1's contact list to AddRecipient with a single contact row.
        /// Without a contactID the row goes unticked, so IsChecked is "False" and ContactID is
        /// empty. The intent value "next" moves on to another page of contacts, and "done" finishes
        /// on the recipients page.
        /// </summary>
        private (string Path, string Body) Tick(string intent, string page, string contactID = null)
        {
            return _client.Post("/AddressBook/AddRecipient", "id", "p-1", "page", page, "intent", intent, "contacts[0].IsChecked", (contactID != null).ToString(),
                "contacts[0].ContactID", contactID ?? "", "contacts[0].DisplayName", "Bob Lee", "contacts[0].AddrType", "fax");
        }

        [Fact]
        public void TypesLeadToTheAddressBooks()
        {
            Assert.Contains("href=\"/AddressBook?type=Company\"", _client.Get("/AddressBook/Type").Body);

            // The Company type page links each book to its contacts by id, with the book's name in
            // the query.
            var books = _client.Get("/AddressBook?type=Company").Body;
            Assert.Contains("href=\"/AddressBook/Contacts/p-1?name=Clients\"", books);
            Assert.Contains("Suppliers", books);
        }

        [Fact]
        public void ContactsArePagedSearchedAndOnlyFaxOnes()
        {
            // The first page lists Bob Lee but not Dan Wu, and it offers Next.
            var first = _client.Get("/AddressBook/Contacts/p-1?name=Clients").Body;
            Assert.Contains("Bob Lee", first);
            Assert.DoesNotContain("Dan Wu", first);
            Assert.Contains(">Next<", first);

            // Page 2 is asked for without a book name, and it is the last page, so no Next is
            // shown.
            var last = _client.Get("/AddressBook/Contacts/p-1?page=2").Body;
            Assert.Contains("Finn Ross", last);
            Assert.DoesNotContain(">Next<", last);

            // Searching for "lee" still finds Finn Ross, whose display name does not contain it,
            // so the match must come from another field of the contact; Carol Diaz is filtered
            // out.
            var found = _client.Get("/AddressBook/Contacts/p-1?search=lee").Body;
            Assert.Contains("Finn Ross", found);
            Assert.DoesNotContain("Carol Diaz", found);
        }

        [Fact]
        public void ChosenContactsBecomeRecipientsOnce()
        {
            // Finishing with nothing ticked shows the select-recipient message.
            Assert.Contains(Msg.SelectRecp, Tick("done", "1").Body);

            // Ticking c-1 and choosing next keeps the choice while moving to the contact list.
            // Ticking c-1 again with done must still yield exactly one c-1 recipient, so repeated
            // picks collapse into one.
            Assert.StartsWith("/AddressBook/Contacts", Tick("next", "2", "c-1").Path);
            var recipients = Tick("done", "1", "c-1");
            Assert.Equal("/AddressBook/Recipients", recipients.Path);
            Assert.Single(Regex.Matches(recipients.Body, "value=\"c-1\""));
            // Back on the list, Bob Lee's checkbox is rendered as ticked from the saved choice.
            Assert.Contains("value=\"true\" checked=\"checked\" /> Bob Lee", _client.Get("/AddressBook/Contacts/p-1").Body);
        }

        [Fact]
        public void AdHocRecipientFollowsTheFaxNumberRules()
        {
            // One bad post gives both the missing-name error and the bad-format error, and the
            // typed address stays in the form. With IsRawFax false, "call me" fails the format
            // check.
            var invalid = _client.Post("/AddressBook/AddHoc", "Name", "", "Address", "call me", "IsRawFax", "false");
            Assert.Contains(Msg.RecipientNameRequired, invalid.Body);
            Assert.Contains(Msg.FaxNoFormatInvalid, invalid.Body);
            Assert.Contains("value=\"call me\"", invalid.Body);
            // Forty-one characters is one more than Recipient's StringLength(40) allows, even for
            // a raw number.
            Assert.Contains(Msg.FaxNoTooLong, _client.Post("/AddressBook/AddHoc", "Name", "Long", "Address", new string('1', 41), "IsRawFax", "true").Body);
            Assert.Contains(Msg.FaxNoRequired, _client.Post("/AddressBook/AddHoc", "Name", "None", "Address", "", "IsRawFax", "false").Body);

            // A raw fax number skips the format check: digits with a comma, words and # pass. The
            // list shows name, then an empty company, then the address.
            var raw = _client.Post("/AddressBook/AddHoc", "Name", "Dial", "Address", "9,1555 call me#", "IsRawFax", "true");
            Assert.Equal("/AddressBook/Recipients", raw.Path);
            Assert.Contains("Dial, , 9,1555 call me#", raw.Body);
        }

        [Fact]
        public void RemovingRecipientsPagesAndTheMainOne()
        {
            // Main, One, Two and Three make four recipients over two pages, with Three alone on
            // page 2. Removing index 0, which is Main, leaves three on a single page, so these
            // asserts imply a page size of three.
            _client.Post("/Home/Save", "MainRecipient.Name", "Main", "MainRecipient.Address", "+1 555 0200", "ReturnUrl", "/");
            foreach (var name in new[] { "One", "Two", "Three" })
            {
                _client.Post("/AddressBook/AddHoc", "Name", name, "Address", "+1 555 0100", "IsRawFax", "false");
            }
            Assert.Contains(">Next<", _client.Get("/AddressBook/Recipients").Body);
            Assert.Contains("Three", _client.Get("/AddressBook/Recipients?page=2").Body);
            // Removing with nothing chosen shows the select-recipient message.
            Assert.Contains(Msg.SelectRecp, _client.Post("/AddressBook/RemoveRecipient").Body);

            var removed = _client.Post("/AddressBook/RemoveRecipient", "contacts", "0");
            Assert.DoesNotContain("Main", removed.Body);
            Assert.DoesNotContain(">Next<", removed.Body);
            // Removing the main recipient also clears it from the compose page.
            Assert.DoesNotContain("value=\"Main\"", _client.Get("/").Body);
        }

        [Fact]
        public void ServiceFailuresShowAMessage()
        {
            // An unknown book id makes the contact call fail, and the page shows the generic
            // error.
            Assert.Contains(Msg.GenericError, _client.Get("/AddressBook/Contacts/nope").Body);

            // The test expects carl's session to lapse within the 2.5-second wait, so the next
            // page redirects to Login and shows the expired-session text.
            var expired = Client.SignIn("carl");
            Thread.Sleep(2500);
            var page = expired.Get("/AddressBook?type=Company");
            Assert.StartsWith("/Login", page.Path);
            Assert.Contains(Msg.SessionExpired, page.Body);
        }
    }
}
