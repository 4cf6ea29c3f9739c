/*
 * Pulls calendar appointments from Exchange Web Services for a list of mailboxes and writes them
 * into named tables of an Excel workbook for later analysis. Run drives the whole flow: it checks
 * for a required Excel add-in, then collects credentials, a date range and aliases through a chain
 * of dialogs, where cancelling any dialog stops it. It then connects via autodiscover and
 * downloads each mailbox's calendar through the recursive GetAppointments helper. Finally it
 * rewrites the calendar, alias, category, attendee, resource and category-group tables. Every
 * output row is keyed by a numeric UID shared across those tables.
 */
namespace ExchangeAnalytics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Exchange.WebServices.Data;
    using Microsoft.Exchange.WebServices.Autodiscover;
    using Microsoft.Office.Interop.Excel;
    using System.Diagnostics;

    public class Main
    {
        /// <summary>
        /// Lower-cased aliases whose calendars are read; the mailbox address is the alias plus
        /// connectionProperties.EmailSuffix.
        /// </summary>
        private List<string> aliasList = new List<string>();
        /// <summary>
        /// Inclusive start of the query; Run sets it to midnight of the chosen start date.
        /// </summary>
        private DateTime queryStartDate = new DateTime();
        /// <summary>
        /// Exclusive end of the query: after Run's date dialog it is midnight of the day after the
        /// chosen end date.
        /// </summary>
        private DateTime queryEndDate = new DateTime();
        /// <summary>
        /// Set only by DisableExcelRefresh, which keeps the Excel application object here.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application excelapp = null;

        ConnectionProperties connectionProperties = new ConnectionProperties();

        //Named ranges
        Range emailRange = Globals.Input.Range["tblEmail"];
        /// <summary>
        /// These ranges are looked up from the Input and Categories sheets when a Main is
        /// constructed, so those named tables must exist by then.
        /// </summary>
        Range dateRange = Globals.Input.Range["tblDates"];
        Range aliasListRange = Globals.Input.Range["tblAliasList"];
        Range calendarRange = Globals.Input.Range["tblCalendar"];
        Range categoryRange = Globals.Input.Range["tblCategories"];
        Range attendeeRange = Globals.Input.Range["tblAttendees"];
        Range resourceRange = Globals.Input.Range["tblResources"];
        Range categorygroupRange = Globals.Categories.Range["tblCategoryGroups"];

        /// <summary>
        /// Short-date text of the query start, formatted with the current culture.
        /// </summary>
        public string QueryStartDate
        {
            get
            {
                return queryStartDate.ToShortDateString();
            }
        }

        /// <summary>
        /// Because queryEndDate is an exclusive bound, this reports the day after the end date the
        /// user picked once Run has set it.
        /// </summary>
        public string QueryEndDate
        {
            get
            {
                return queryEndDate.ToShortDateString();
            }
        }

        /// <summary>
        /// Switches Excel to manual calculation and stops screen redraws, which avoids
        /// recalculating and repainting on every single cell write.
        /// </summary>
        private void DisableExcelRefresh()
        {
            excelapp = Globals.ThisWorkbook.Application;
            excelapp.Calculation = Microsoft.Office.Interop.Excel.XlCalculation.xlCalculationManual;
            excelapp.ScreenUpdating = false;
        }

        /// <summary>
        /// Runs the whole refresh in a fixed order: add-in check, login, date range, aliases,
        /// connection, download per alias, then writing every table. Any cancel or fatal error
        /// returns before the sheet tables are touched, because all writing happens only after
        /// every alias has been downloaded.
        /// </summary>
        public void Run()
        {
            String email;
            // Without the add-in the user is only offered the download page, and Run stops either
            // way.
            bool isPowerPivotInstalled = this.IsPowerPivotInstalled();

            if (!isPowerPivotInstalled)
            {
                switch (MessageBox.Show(
                    "Calendar Analytics requires PowerPivot for Excel. Please install PowerPivot for Excel from http://www.powerpivot.com/download.aspx. \n\n Would you like to install PowerPivot now?",
                    "ALERT: PowerPivot not installed",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Asterisk))
                {
                    case DialogResult.Yes:
                        Process.Start("www.powerpivot.com/download.aspx");
                        break;
                    case DialogResult.No:
                        break;
                }
                return;
            }

            // The last saved address pre-fills the login dialog; a blank cell falls back to the
            // example address held by ConnectionProperties.
            email = emailRange[1, 1].Value2;
            if (string.IsNullOrWhiteSpace(email))
            {
                email = connectionProperties.EMAILEXAMPLE;
            }

            connectionProperties.EmailAddress = email;

            //Get login information
            LocalUserInput loginInput = new LocalUserInput();
            loginInput.Email = connectionProperties.EmailAddress;
            // The dialog is modal, so its Email and Password are read only once it closes and only
            // when Next was chosen.
            loginInput.ShowDialog();
            if (!loginInput.IsNextSelected)
            {
                return;
            }
            connectionProperties.EmailAddress = loginInput.Email;
            connectionProperties.Password = loginInput.Password;


            //Get date range
            DateSelector dateSelectorInput = new DateSelector();
            // Subtracting (day - 1) days gives the first of the month; for 17 March that is 17 - 1
            // = 16 days back, so 1 March. Adding one month and taking one day away gives 31 March
            // as the default end.
            queryStartDate = DateTime.Today.Date.AddDays(-(DateTime.Today.Day - 1));//First day of current month
            queryEndDate = queryStartDate.AddMonths(1).AddDays(-1);

            dateSelectorInput.StartDate = queryStartDate;
            dateSelectorInput.EndDate = queryEndDate;



            dateSelectorInput.ShowDialog();
            if (!dateSelectorInput.IsNextSelected)
            {
                return;
            }
            queryStartDate = dateSelectorInput.StartDate.Date;
            // One day is added so the end acts as an exclusive bound that still covers the whole
            // chosen end day: picking 1–31 March gives an end of midnight on 1 April.
            queryEndDate = dateSelectorInput.EndDate.Date.AddDays(1);

            // Writes the fourth entry of the current culture's date formats; the end cell takes
            // the day back off, so it shows the date the user picked.
            dateRange[1,1] = queryStartDate.GetDateTimeFormats()[3];
            dateRange[2,1] = queryEndDate.Date.AddDays(-1).GetDateTimeFormats()[3];

            //Get Alias List
            AliasCalendarList aliasCalendar = new AliasCalendarList();
            aliasList.Clear();
            // Named ranges are 1-based, so r runs from 1 to Count. Blank cells are skipped, and
            // the rest are lower-cased so the Contains check below ignores case.
            for (int r = 1; r < aliasListRange.Count + 1; r++)
            {
                if (!string.IsNullOrWhiteSpace(aliasListRange[r, 1].Value2))
                {
                    aliasList.Add(((string)aliasListRange[r, 1].Value2).ToLower());
                }
            }
            // The signed-in user's own alias is always added, so their calendar is read even when
            // the table doesn't list it.
            if (!aliasList.Contains(connectionProperties.EmailAlias.ToLower()))
            {
                aliasList.Add(connectionProperties.EmailAlias.ToLower());
            }
            aliasCalendar.Aliases = aliasList;
            aliasCalendar.ShowDialog();

            if (!aliasCalendar.IsNextSelected)
            {
                return;
            }
            // The dialog may have edited the list, so its result replaces the one read from the
            // sheet.
            aliasList = aliasCalendar.Aliases;


            //Show the status box
            StatusBox statusBox = new StatusBox();
            statusBox.Show();
            statusBox.Refresh();

            //Connect to service
            ExchangeService exchangeService = new ExchangeService();

            // A null password means the user gave none, so the current Windows credentials are
            // used; otherwise the entered address and password are sent.
            if (null == connectionProperties.Password)
            {
                exchangeService.UseDefaultCredentials = true;
            }
            else
            {
                exchangeService.UseDefaultCredentials = false;
                exchangeService.Credentials = new WebCredentials(connectionProperties.EmailAddress, connectionProperties.Password);
            }
            
            //Invokes GetUserSettings request
            //Validates the email and retrieves the service endpoints
            try
            {
                // Autodiscover sets the service URL from the email address; any redirect is
                // followed only if RedirectionUrlValidationCallback accepts it. Each failure
                // closes the status box, shows a message and ends the run.
                exchangeService.AutodiscoverUrl(connectionProperties.EmailAddress, RedirectionUrlValidationCallback);
            }
            catch (Microsoft.Exchange.WebServices.Autodiscover.AutodiscoverRemoteException)
            {
                statusBox.Dispose();
                string message = string.Format("An error occurred while connecting to EWS with email: {0}.", connectionProperties.EmailAddress);
                MessageBox.Show(message, "ERROR: Communication", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            catch (Microsoft.Exchange.WebServices.Data.AutodiscoverLocalException)
            {
                statusBox.Dispose();
                string message = string.Format(
                "Autodiscover service could not be contacted.  Please ensure that you are connected to the Exchange domain used by '"
                        + connectionProperties.EmailAddress + "'.  This email account must share your Windows credentials and domain.");
                MessageBox.Show(message, "ERROR: Communication", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            catch (Exception ex)
            {
                statusBox.Dispose();
                string message = string.Format("Autodiscover service could not be contacted.  Please ensure that your internet connection is working.");
                MessageBox.Show(message, "ERROR: Communication", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Cursor.Current = Cursors.WaitCursor;

            List<AppointmentInfo> appointmentInfo = new List<AppointmentInfo>();

            //For each alias
            int UID = 1000;
            foreach (string alias in aliasList)
            {
                // Opens the Calendar folder of another mailbox by SMTP address; the signed-in
                // account needs rights to read it.
                FolderId folder = new FolderId(WellKnownFolderName.Calendar,
                      new Mailbox(alias + connectionProperties.EmailSuffix, "SMTP"));
                List<FindItemsResults<Appointment>> results = new List<FindItemsResults<Appointment>>();
                try
                {
                    SortedList<DateTime, DateTime> failedDates = new SortedList<DateTime, DateTime>();

                    List<DateTime> dates = new List<DateTime>();
                    // One date is built per midnight from start to the exclusive end, both
                    // included. For 1 March to 1 April, span.Days is 31, giving 32 dates at
                    // indices 0 to 31.
                    TimeSpan span = queryEndDate - queryStartDate;
                    for (int i = 0; i <= span.Days; i++)
                    {
                        dates.Add(queryStartDate.Date.AddDays(i));
                    }

                    // results and failedDates are fresh for each alias; the whole index range is
                    // tried first, and the helper only splits it when a request fails.
                    GetAppointments(exchangeService, folder, ref results, ref failedDates, dates, 0, dates.Count - 1);

                    if (failedDates.Count > 0)
                    {
                        statusBox.Hide();
                        // Skipped days are reported, but the run goes on with what was fetched.
                        // The status box is hidden for the duration so the message is not covered.
                        MessageBox.Show("The calendar download was incomplete.  The following dates were skipped:\n\t" + GetDateListString(failedDates),
                        "ALERT: Incomplete Calendar Download.", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        statusBox.Show();
                    }
                }
                catch (Exception ex)
                {
                    statusBox.Dispose();
                    // These three messages are the ones GetAppointments rethrows instead of
                    // splitting the range. Each of them, and any other error, ends the run with a
                    // message, so nothing is written to the sheet.
                    if (ex.Message == "The SMTP address has no mailbox associated with it.")
                    {
                        MessageBox.Show("The email address '" + alias + connectionProperties.EmailSuffix + "' could not be found.\nEmail address is invalid.\n\nPlease update and try again.",
                        "ALERT: Email address invalid", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    else if (ex.Message == "The primary SMTP address must be specified when referencing a mailbox.")
                    {
                        MessageBox.Show("The email address '" + alias + connectionProperties.EmailSuffix + "' is not the primary SMTP address." +
                            "\n\nPlease try again and specify the primary SMTP alias/email.",
                        "ALERT: Primary SMTP address not specified", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    else if (ex.Message == "The specified view range exceeds the maximum range of two years.")
                    {
                        MessageBox.Show("The data range specified exceeds the maximum range of two years." +
                            "\n\nPlease select a shorter calendar range.",
                        "ALERT: Invalid calendar range", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    else
                    {
                        string message = string.Format("An error occurred while attempting to retrieve the calendar for:\n\n{0}\n\nYou may not have permission to view their calendar.", alias);
                        MessageBox.Show(message, "ALERT: Error retrieving alias", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }

                int exceptions = 0;
                int total = 0;
                foreach (FindItemsResults<Appointment> items in results)
                {
                    // Empty result pages are skipped before the batch load, so no property request
                    // is made for them.
                    if (items.TotalCount <= 0)
                    {
                        continue;
                    }
                    //Loads extended properties all at once instead of invoking for every property on every appointment
                    //This helps to speed up execution time.
                    exchangeService.LoadPropertiesForItems(items, PropertySet.FirstClassProperties);
                    foreach (Appointment current in items)
                    {
                        total++;
                        AppointmentInfo info = new AppointmentInfo();
                        try
                        {
                            // The UID is taken before any other property is read, so an
                            // appointment that throws later still uses up a number and leaves a
                            // gap in the sequence.
                            info.UID = UID++;
                            info.EventID = current.Id;
                            info.OrganizerName = current.Organizer.Name;
                            info.OrganizerEmail = current.Organizer.Address;
                            info.alias = alias;

                            info.Subject = current.Subject;
                            info.StartDateTime = current.Start;
                            info.EndDateTime = current.End;
                            info.Catagories = current.Categories;
                            // An appointment with no categories is given an "Uncategorized" entry,
                            // so each appointment writes at least one row to the category table.
                            if (0 == info.Catagories.Count)
                            {
                                info.Catagories.Add("Uncategorized");
                            }

                            // Whole minutes from the TimeSpan's parts; seconds are dropped. For 1
                            // day 2 h 30 min: 1440 + 120 + 30 = 1590.
                            int minutes = (current.Duration.Days * 24 * 60) + (current.Duration.Hours * 60) + current.Duration.Minutes;

                            info.Duration = minutes.ToString();

                            // Required and optional attendees are copied into separate lists, so
                            // the attendee table can label each row by its type.
                            List<Attendee> attendees = current.RequiredAttendees.ToList();
                            foreach (var attendee in attendees)
                            {
                                Console.Write("Name=" + attendee.Name + ", ");
                                Console.WriteLine("Email=" + attendee.Address + "");
                                info.RequiredAttendees.Add(attendee);

                            }
                            attendees.Clear();
                            attendees = current.OptionalAttendees.ToList();
                            foreach (var attendee in attendees)
                            {
                                Console.Write("Name=" + attendee.Name + ", ");
                                Console.WriteLine("Email=" + attendee.Address + "");
                                info.OptionalAttendees.Add(attendee);
                            }


                            info.Resources = current.Resources;

                            info.isAllDayEvent = current.IsAllDayEvent;
                            info.BusyStatus = current.LegacyFreeBusyStatus;
                            // Reading IsRecurring can throw on its own, so a failure there marks
                            // the appointment as not recurring instead of dropping it.
                            try
                            {
                                info.isRecurring = current.IsRecurring;
                            }
                            catch (Exception ex)
                            {
                                info.isRecurring = false;
                            }
                            // yyyyMMdd text and a zero-padded HH:mm start time, e.g. 2024-03-05
                            // 09:07 becomes "20240305" and "09:07".
                            info.StartDate = current.Start.Date.ToString("yyyyMMdd");
                            info.StartTime = current.Start.Hour.ToString("00") + ":" + current.Start.Minute.ToString("00");
                            
                            // All-day events get a blank start time and no duration, so those
                            // cells are left empty.
                            if(info.isAllDayEvent)
                            {
                                info.StartTime = "";
                                info.Duration = null;
                            }

                            appointmentInfo.Add(info);
                        }
                        catch (Exception ex)
                        {
                            exceptions++;
                        }
                    }
                }
                if (exceptions > 0)
                {
                    string message = string.Format("Exceptions downloading {0} of {1} meetings for: {2}.", exceptions, total, alias + connectionProperties.EmailSuffix);
                    MessageBox.Show(message, "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            int row = 1;
            int col = 1;

            // Saves the address actually used, which is what pre-fills the login dialog next time.
            emailRange[1, 1] = connectionProperties.EmailAddress;

            //Print Calendar data
            calendarRange.ClearContents();
            calendarRange.RemoveDuplicates(1, XlYesNoGuess.xlNo);
            // Twelve columns per appointment in a fixed order; col goes back to 1 for each new
            // row, so the column order must match the table's header layout.
            foreach(AppointmentInfo appointment in appointmentInfo)
            {
                calendarRange[row, col++] = appointment.UID;
                calendarRange[row, col++] = appointment.EventID.ToString();
                calendarRange[row, col++] = appointment.alias;
                calendarRange[row, col++] = appointment.OrganizerEmail;
                calendarRange[row, col++] = appointment.OrganizerName;
                calendarRange[row, col++] = appointment.Subject;
                calendarRange[row, col++] = appointment.StartDate;
                calendarRange[row, col++] = appointment.StartTime;
                calendarRange[row, col++] = appointment.Duration;
                calendarRange[row, col++] = appointment.isAllDayEvent;
                calendarRange[row, col++] = appointment.BusyStatus;
                calendarRange[row, col++] = appointment.isRecurring;
                col = 1;
                ++row;
            }

            //Print Alias list
            aliasListRange.ClearContents();
            aliasListRange.RemoveDuplicates(1, XlYesNoGuess.xlNo);
            row = 1;
            foreach (string alias in aliasList)
            {
                // Writes back the list as edited in the alias dialog, lower-cased, so it is
                // offered again next run.
                aliasListRange[row++, 1] = alias;
            }
            
            //Print Categories
            row = 1;
            categoryRange.ClearContents();
            categoryRange.RemoveDuplicates(1, XlYesNoGuess.xlNo);
            // One row per (UID, category) pair; an appointment with three categories writes three
            // rows. Names are trimmed to match the keys used for category groups below.
            foreach (AppointmentInfo appointment in appointmentInfo)
            {
                foreach (string category in appointment.Catagories)
                {
                    categoryRange[row, 1] = appointment.UID;
                    categoryRange[row, 2] = category.Trim();
                    row++;
                }
            }


            //Print Optional Attendees
            row = 1;
            attendeeRange.ClearContents();
            attendeeRange.RemoveDuplicates(1, XlYesNoGuess.xlNo);
            foreach (AppointmentInfo appointment in appointmentInfo)
            {

                // Optional attendees are written first, then required ones. Each row holds the
                // UID, the display name and the type.
                foreach (EmailAddress attendee in appointment.OptionalAttendees)
                {
                    attendeeRange[row, 1] = appointment.UID;
                    attendeeRange[row, 2] = attendee.Name;
                    attendeeRange[row, 3] = "Optional";
                    row++;
                }
                
                bool isOwner = false;
                foreach (EmailAddress attendee in appointment.RequiredAttendees)
                {
                    // The organizer counts as present only when a required attendee has the exact
                    // same display name; addresses are not compared.
                    if (attendee.Name == appointment.OrganizerName)
                    {
                        isOwner = true;
                    }
                    attendeeRange[row, 1] = appointment.UID;
                    attendeeRange[row, 2] = attendee.Name;
                    attendeeRange[row, 3] = "Required";
                    row++;
                }

                //If the owner isn't an attendee, then add them back in.
                if (!isOwner)
                {
                    attendeeRange[row, 1] = appointment.UID;
                    attendeeRange[row, 2] = appointment.OrganizerName;
                    attendeeRange[row, 3] = "Required";
                    row++;
                }

            }

            //Print Resources            
            row = 1;
            resourceRange.ClearContents();
            resourceRange.RemoveDuplicates(1, XlYesNoGuess.xlNo);
            foreach (AppointmentInfo appointment in appointmentInfo)
            {
                foreach (var resource in appointment.Resources)
                {
                    resourceRange[row, 1] = appointment.UID;
                    resourceRange[row, 2] = resource.Name;
                    row++;
                }
            }

            //Show Category Groups Dictionary
            Dictionary<string, string> categoryGroups = new Dictionary<string, string>();

            // Reads the existing category-to-group pairs before the table is rewritten, so groups
            // the user assigned survive the refresh. Rows with an empty key are skipped, and a
            // repeated key makes Dictionary.Add throw.
            for (int r = 1; r <= categorygroupRange.EntireRow.Count; r++)
            {
                string key = categorygroupRange[r, 1].Value2;
                string value = categorygroupRange[r, 2].Value2;
                if (null != key)
                    categoryGroups.Add(key, value);
            }


            //Uniquify categories
            SortedDictionary<string, string> uniqueCategories = new SortedDictionary<string, string>();
            // Gathers each trimmed category once; the SortedDictionary keeps them in sorted order
            // for the output.
            foreach (AppointmentInfo appointment in appointmentInfo)
            {
                foreach (string category in appointment.Catagories)
                {
                    string cat = category.Trim();
                    if (!uniqueCategories.ContainsKey(cat))
                    {
                        uniqueCategories.Add(cat, cat);
                    }
                }
            }

            
            //Print Categories
            categorygroupRange.ClearContents();
            categorygroupRange.RemoveDuplicates(1, XlYesNoGuess.xlNo);
            row = 1;
            // Each category is rewritten in sorted order; its previous group is restored when one
            // was saved, otherwise the group cell stays empty after the clear.
            foreach (String key in uniqueCategories.Values)
            {
                if (categoryGroups.ContainsKey(key))
                {
                    categorygroupRange[row, 2] = categoryGroups[key];
                }
                categorygroupRange[row++, 1] = key;
            }

            statusBox.Dispose();
            MessageBox.Show("Calendar refresh complete.\n\nNext Steps:\n1. Click PowerPivot --> Update All\n2. Click Data --> Refresh All", "INFORMATION", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Walks Excel's COM add-ins by 1-based index and reports true if any has the expected
        /// ProgId. Any COM error is swallowed and yields false.
        /// </summary>
        public Boolean IsPowerPivotInstalled()
        {
            bool ppinstalled = false;

            try
            {
                Microsoft.Office.Interop.Excel.Application app = Globals.ThisWorkbook.Application;
                
                for (int i = 1; i <= app.Application.COMAddIns.Count; i++)
                {
                    object comaddinName = i;
                    Microsoft.Office.Core.COMAddIn com = app.Application.COMAddIns.Item(ref comaddinName);

                    if ("Microsoft.AnalysisServices.Modeler.FieldList" == com.ProgId)
                    {
                        ppinstalled = true;
                    }
                }

            }
            catch (Exception ex)
            {

            }

            return ppinstalled;
        }


        #region Helpers

        /// <summary>
        /// Captures all appointments for the associated alias and date range.
        /// Only captures first class properties.  This method supports a fault tolerance for skipping dates that throw errors.
        /// </summary>
        /// <param name="service">Connected ExchangeService object.</param>
        /// <param name="fid">FolderId object for which calendar to download.</param>
        /// <param name="results">By reference return for successful calendars.</param>
        /// <param name="failedDates">By reference return for failed dates.</param>
        /// <param name="dates">Contains complete list of dates to download.</param>
        /// <param name="lindex">Starting range in List&lt;DateTime&gt; dates.</param>
        /// <param name="rindex">Ending range in List&lt;DateTime&gt; dates.</param>
        private void GetAppointments(ExchangeService service, FolderId fid, ref List<FindItemsResults<Appointment>> results, ref SortedList<DateTime, DateTime> failedDates, List<DateTime> dates, int lindex, int rindex)
        {
            try
            {
                FindItemsResults<Appointment> calendar = null;
                try
                {
                    calendar = service.FindAppointments(fid,
                        new CalendarView(
                            dates[lindex].AddMilliseconds(1),
                            dates[rindex].Date.AddMilliseconds(-1)));
                    results.Add(calendar);
                }
                catch (Exception ex)
                {
                    // Errors about the mailbox or the two-year limit would fail on every sub-range
                    // too, so they are rethrown instead of split.
                    if (ex.Message == "The SMTP address has no mailbox associated with it.")
                    {
                        throw ex;
                    }
                    else if (ex.Message == "The primary SMTP address must be specified when referencing a mailbox.")
                    {
                        throw ex;
                    }
                    else if (ex.Message == "The specified view range exceeds the maximum range of two years.")
                    {
                        throw ex;
                    }

                    // With two or more days left, e.g. lindex 4 and rindex 8, mid is (8-4)/2+4 =
                    // 6, giving halves 4..6 and 6..8.
                    if (rindex - lindex > 1)
                    {
                        int mid = ((rindex - lindex) / 2) + lindex;
                        GetAppointments(service, fid, ref results, ref failedDates, dates, lindex, mid);
                        GetAppointments(service, fid, ref results, ref failedDates, dates, mid, rindex);
                    }
                    else
                    {
                        try
                        {
                            // A date that is already recorded would make SortedList.Add throw; the
                            // empty catch ignores that, so each day appears once.
                            failedDates.Add(dates[lindex], dates[lindex]);
                        }
                        catch { }
                    }
                }
                
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Generate a string containing the set of skipped dates for user reference.
        /// </summary>
        /// <param name="dates">List of dates to parse.</param>
        private string GetDateListString(SortedList<DateTime, DateTime> dates)
        {
            String skipped = null;

            foreach (DateTime d in dates.Values)
            {
                if (null == skipped)
                {
                    skipped = d.ToString("yyyyMMdd");
                    continue;
                }
                skipped += ", " + d.ToString("yyyyMMdd");
            }
            return skipped;
        }

        /// <summary>
        /// Autodiscover redirects are followed only to absolute https URLs; anything that fails to
        /// parse or uses another scheme is refused.
        /// </summary>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            Uri redirectionUri;
            if (!Uri.TryCreate(redirectionUrl, UriKind.Absolute, out redirectionUri))
            {
                return false;
            }
            return string.Equals(redirectionUri.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
