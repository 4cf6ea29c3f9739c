/*
 * Holds one downloaded meeting as a plain record with public fields and no behaviour. It mixes
 * Exchange types (ItemId, StringList, AttendeeCollection) with text forms such as Duration,
 * StartDate and StartTime.
 */
namespace ExchangeAnalytics
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Exchange.WebServices.Data;

    /// <summary>
    /// One meeting of an alias's calendar, as the refresh writes it to the workbook's tables.
    /// </summary>
    public class AppointmentInfo
    {
        public int UID;
        public ItemId EventID;
        public string OrganizerName;
        public string OrganizerEmail;
        public string alias;
        public string Subject;
        public DateTime StartDateTime;
        public DateTime EndDateTime;
        public StringList Catagories;
        public string Duration;
        /// <summary>
        /// Both attendee lists start empty, so they can be appended to at once; Resources starts
        /// null until it is assigned.
        /// </summary>
        public List<Attendee> RequiredAttendees = new List<Attendee>();
        public List<Attendee> OptionalAttendees = new List<Attendee>();
        public AttendeeCollection Resources;
        public bool isAllDayEvent;
        public LegacyFreeBusyStatus BusyStatus;
        public bool isRecurring;
        public string StartDate;
        public string StartTime;
    }
}
