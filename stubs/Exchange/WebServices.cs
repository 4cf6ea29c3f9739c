// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which no registry here serves:
// only the types and members that the workbook's code calls.
namespace Microsoft.Exchange.WebServices.Data
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    public enum WellKnownFolderName { Calendar }

    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF }

    public class PropertySet
    {
        public static readonly PropertySet FirstClassProperties = new PropertySet();
    }

    public class WebCredentials
    {
        /// <summary>
        /// This stub drops the username and password, unlike the EWS class, which keeps them for
        /// signing in.
        /// </summary>
        public WebCredentials(string username, string password)
        {
        }
    }

    public class Mailbox
    {
        /// <summary>
        /// This stub ignores routingType, unlike the EWS Mailbox, which keeps it as RoutingType.
        /// </summary>
        public Mailbox(string address, string routingType)
        {
            this.Address = address;
        }

        public string Address { get; private set; }
    }

    public class FolderId
    {
        /// <summary>
        /// This stub drops folderName and keeps only the mailbox, unlike the EWS FolderId, which
        /// keeps its FolderName.
        /// </summary>
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox)
        {
            this.Mailbox = mailbox;
        }

        public Mailbox Mailbox { get; private set; }
    }

    public class CalendarView
    {
        public CalendarView(DateTime startDate, DateTime endDate)
        {
            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
    }

    public class ItemId
    {
        public ItemId(string uniqueId)
        {
            this.UniqueId = uniqueId;
        }

        public string UniqueId { get; private set; }

        public override string ToString()
        {
            return this.UniqueId;
        }
    }

    public class EmailAddress
    {
        public EmailAddress(string name, string address)
        {
            this.Name = name;
            this.Address = address;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
    }

    public class Attendee : EmailAddress
    {
        public Attendee(string name, string address)
            : base(name, address)
        {
        }
    }

    public class AttendeeCollection : List<Attendee>
    {
        public AttendeeCollection(IEnumerable<Attendee> attendees)
            : base(attendees)
        {
        }
    }

    public class StringList : List<string>
    {
        public StringList(IEnumerable<string> strings)
            : base(strings)
        {
        }
    }

    /// <summary>
    /// A calendar item. As FindItem leaves them out, the attendees and resources are null until
    /// LoadPropertiesForItems loads them.
    /// </summary>
    public class Appointment
    {
        internal XElement Element;

        public ItemId Id { get; internal set; }
        public EmailAddress Organizer { get; internal set; }
        public string Subject { get; internal set; }
        public DateTime Start { get; internal set; }
        public DateTime End { get; internal set; }
        public TimeSpan Duration { get { return this.End - this.Start; } }
        public StringList Categories { get; internal set; }
        public bool IsAllDayEvent { get; internal set; }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get; internal set; }
        public bool IsRecurring { get; internal set; }
        public AttendeeCollection RequiredAttendees { get; internal set; }
        public AttendeeCollection OptionalAttendees { get; internal set; }
        public AttendeeCollection Resources { get; internal set; }
    }

    public class FindItemsResults<TItem> : List<TItem>
    {
        public int TotalCount { get { return this.Count; } }
    }

    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message)
            : base(message)
        {
        }
    }

    public class AutodiscoverLocalException : Exception
    {
        public AutodiscoverLocalException(string message)
            : base(message)
        {
        }
    }
}

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    using System;

    public class AutodiscoverRemoteException : Exception
    {
        public AutodiscoverRemoteException(string message)
            : base(message)
        {
        }
    }
}
