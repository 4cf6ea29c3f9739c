// Stand-in for the EWS Managed API's ExchangeService and the Exchange server it talks to: the server's
// domain, item limit, mailboxes and appointments come from the XML file that the setting (environment
// variable) EXCHANGE_MAILBOXES names. Credentials are taken as given: sign-in is not rebuilt.
namespace Microsoft.Exchange.WebServices.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.Exchange.WebServices.Autodiscover;

    public class ExchangeService
    {
        private XElement server;

        public bool UseDefaultCredentials { get; set; }
        public WebCredentials Credentials { get; set; }

        /// <summary>
        /// Finds the server that serves the email's domain and the email's mailbox on it. The server
        /// sends no redirections, so the callback is never asked.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, Func<string, bool> validateRedirectionUrlCallback)
        {
            XElement exchange = XDocument.Load(Environment.GetEnvironmentVariable("EXCHANGE_MAILBOXES")).Root;
            if (!emailAddress.EndsWith("@" + (string)exchange.Attribute("domain"), StringComparison.OrdinalIgnoreCase))
            {
                throw new AutodiscoverLocalException("No Autodiscover server serves " + emailAddress + ".");
            }
            if (FindMailbox(exchange, emailAddress) == null)
            {
                throw new AutodiscoverRemoteException("The user " + emailAddress + " was not found.");
            }
            this.server = exchange;
        }

        /// <summary>
        /// The appointments of the mailbox whose primary address the folder names that overlap the
        /// view, with Exchange's errors for another address, a view over two years, and more items
        /// than the server's limit (1000 unless the file says otherwise).
        /// </summary>
        public FindItemsResults<Appointment> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            string address = parentFolderId.Mailbox.Address;
            XElement mailbox = this.server.Elements("Mailbox").FirstOrDefault(m => SameAddress((string)m.Attribute("address"), address));
            if (mailbox == null)
            {
                throw new ServiceResponseException(FindMailbox(this.server, address) == null
                    ? "The SMTP address has no mailbox associated with it."
                    : "The primary SMTP address must be specified when referencing a mailbox.");
            }
            if (calendarView.EndDate > calendarView.StartDate.AddYears(2))
            {
                throw new ServiceResponseException("The specified view range exceeds the maximum range of two years.");
            }

            FindItemsResults<Appointment> results = new FindItemsResults<Appointment>();
            List<XElement> items = mailbox.Elements("Appointment").ToList();
            for (int i = 0; i < items.Count; i++)
            {
                XElement item = items[i];
                DateTime start = (DateTime)item.Attribute("start");
                DateTime end = (DateTime)item.Attribute("end");
                if (start < calendarView.EndDate && end > calendarView.StartDate)
                {
                    string organizer = (string)item.Attribute("organizer") ?? address;
                    results.Add(new Appointment
                    {
                        Element = item,
                        Id = new ItemId(address + "/" + (i + 1)),
                        Organizer = new EmailAddress(this.NameOf(organizer), organizer),
                        Subject = (string)item.Attribute("subject"),
                        Start = start,
                        End = end,
                        Categories = new StringList(item.Elements("Category").Select(c => c.Value)),
                        IsAllDayEvent = (bool?)item.Attribute("allDay") ?? false,
                        LegacyFreeBusyStatus = (LegacyFreeBusyStatus)Enum.Parse(typeof(LegacyFreeBusyStatus), (string)item.Attribute("status") ?? "Busy"),
                        IsRecurring = (bool?)item.Attribute("recurring") ?? false,
                    });
                }
            }
            if (results.Count > ((int?)this.server.Attribute("itemLimit") ?? 1000))
            {
                throw new ServiceResponseException("You have exceeded the maximum number of objects that can be returned for the find operation. Use paging to reduce the result size and try your request again.");
            }
            return results;
        }

        /// <summary>
        /// Loads what FindAppointments leaves out: the required and optional attendees and the resources.
        /// </summary>
        public void LoadPropertiesForItems(IEnumerable<Appointment> items, PropertySet propertySet)
        {
            foreach (Appointment appointment in items)
            {
                appointment.RequiredAttendees = this.Attendees(appointment.Element, "Required");
                appointment.OptionalAttendees = this.Attendees(appointment.Element, "Optional");
                appointment.Resources = this.Attendees(appointment.Element, "Resource");
            }
        }

        private AttendeeCollection Attendees(XElement item, string kind)
        {
            return new AttendeeCollection(item.Elements(kind).Select(a => new Attendee(this.NameOf(a.Value), a.Value)));
        }

        /// <summary>
        /// A mailbox's address gets its display name; any other address is its own name.
        /// </summary>
        private string NameOf(string address)
        {
            XElement mailbox = FindMailbox(this.server, address);
            return mailbox == null ? address : (string)mailbox.Attribute("name");
        }

        /// <summary>
        /// The mailbox with this address, primary or other.
        /// </summary>
        private static XElement FindMailbox(XElement exchange, string address)
        {
            return exchange.Elements("Mailbox").FirstOrDefault(m =>
                SameAddress((string)m.Attribute("address"), address) || m.Elements("Address").Any(a => SameAddress(a.Value, address)));
        }

        private static bool SameAddress(string left, string right)
        {
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }
    }
}
