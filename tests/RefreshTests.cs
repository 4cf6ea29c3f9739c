/*
 * Runs the whole refresh end to end against the Excel and Exchange stubs. Refresh writes a
 * temporary copy of Workbook.xml and a mailboxes file, seeds some rows, takes a snapshot of the
 * tables and clicks the actions-pane button. The click runs synchronously, so a WinForms timer,
 * ticking inside each modal dialog's message loop, fills in and accepts the dialogs. It cancels
 * one dialog type if asked, and records and closes every other form as a message box. Each test
 * then compares the recorded captions, and the tables read back as '|'-joined rows, with expected
 * values or with the snapshot.
 */
namespace ExchangeAnalytics.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using Microsoft.Office.Interop.Excel;
    using Xunit;

    /// <summary>
    /// Each test opens a copy of the workbook layout as Excel would, with a row left by an earlier
    /// refresh, clicks Refresh Calendar and answers each dialog from a timer. Globals and
    /// EXCHANGE_MAILBOXES are process-wide, so the tests stay in this one class, run one at a time.
    /// </summary>
    public class RefreshTests
    {
        /// <summary>
        /// Refresh loads this add-in unless told otherwise; the test that passes no add-ins expects
        /// the PowerPivot alert instead.
        /// </summary>
        private const string PowerPivot = "Microsoft.AnalysisServices.Modeler.FieldList";

        private const string Mailboxes = @"<Exchange domain='example.com'>
  <Mailbox address='ann@example.com' name='Ann'>
    <Address>anne@example.com</Address>
    <Appointment subject='Plan' start='2026-03-02T09:00:00' end='2026-03-02T10:30:00' recurring='true'>
      <Category> Plan </Category><Optional>x@other.org</Optional><Required>ann@example.com</Required><Resource>room@example.com</Resource>
    </Appointment>
    <Appointment subject='Off' start='2026-03-05T00:00:00' end='2026-03-06T00:00:00' allDay='true' status='OOF' />
    <Appointment subject='Old' start='2026-02-27T09:00:00' end='2026-02-27T10:00:00' />
  </Mailbox>
  <Mailbox address='bob@example.com' name='Bob'>
    <Appointment subject='Review' organizer='ann@example.com' start='2026-03-10T14:00:00' end='2026-03-10T15:00:00'>
      <Category>Review</Category><Required>bob@example.com</Required>
    </Appointment>
  </Mailbox>
  <Mailbox address='room@example.com' name='Room' />
</Exchange>";

        private static readonly DateTime March = new DateTime(2026, 3, 1);

        private readonly List<string> captions = new List<string>();
        private Workbook workbook;
        private string[] before;

        [Fact]
        public void RefreshWritesEveryTable()
        {
            // The end date is 2026-03-31, the last day of March.
            this.Refresh(Mailboxes, "ann@example.com", March.AddMonths(1).AddDays(-1));

            Assert.Equal(new[] { "INFORMATION" }, this.captions);
            Assert.Equal(new[] { "ann@example.com" }, this.Rows("tblEmail"));
            Assert.Equal(new[] { March.GetDateTimeFormats()[3], new DateTime(2026, 3, 31).GetDateTimeFormats()[3] }, this.Rows("tblDates"));
            // "Bob" was seeded and reads back as "bob", and the signed-in alias "ann" is added
            // after it. The empty alias the timer appends is dropped by the Aliases getter, which
            // skips blank lines.
            Assert.Equal(new[] { "bob", "ann" }, this.Rows("tblAliasList"));
            // Columns: UID from 1000, item id, alias, organizer address and name, subject,
            // yyyyMMdd, HH:mm, minutes, all-day, busy status, recurring. 14:00 to 15:00 gives 60
            // and 09:00 to 10:30 gives 90. The all-day 'Off' row has no time or minutes. Busy is
            // stored as 2 and OOF as 3, because the stub stores enums as numbers.
            Assert.Equal(new[]
            {
                "1000|bob@example.com/1|bob|ann@example.com|Ann|Review|20260310|14:00|60|False|2|False",
                "1001|ann@example.com/1|ann|ann@example.com|Ann|Plan|20260302|09:00|90|False|2|True",
                "1002|ann@example.com/2|ann|ann@example.com|Ann|Off|20260305|||True|3|False",
            }, this.Rows("tblCalendar"));
            // " Plan " is trimmed, and 'Off', which has no category, gets "Uncategorized".
            Assert.Equal(new[] { "1000|Review", "1001|Plan", "1002|Uncategorized" }, this.Rows("tblCategories"));
            // The organizer Ann appears once as Required, even on 'Off', which has no attendees of
            // its own.
            Assert.Equal(new[] { "1000|Bob|Required", "1000|Ann|Required", "1001|x@other.org|Optional", "1001|Ann|Required", "1002|Ann|Required" }, this.Rows("tblAttendees"));
            Assert.Equal(new[] { "1001|Room" }, this.Rows("tblResources"));
            // The seeded Plan|Work row keeps its group, and the new categories get an empty group.
            Assert.Equal(new[] { "Plan|Work", "Review|", "Uncategorized|" }, this.Rows("tblCategoryGroups"));
        }

        [Fact]
        public void WithoutPowerPivotNothingChanges()
        {
            this.Refresh(Mailboxes, "ann@example.com", March.AddMonths(1).AddDays(-1), addIns: new string[0]);

            Assert.Equal(new[] { "ALERT: PowerPivot not installed" }, this.captions);
            Assert.Equal(this.before, this.Tables());
            // Tables leaves out tblDates, so this line checks that the alert came before the dates
            // were written.
            Assert.Empty(this.Rows("tblDates"));
        }

        [Fact]
        public void FailingRangeIsSplitAndTheDayOverTheLimitSkipped()
        {
            // With itemLimit 2, the full March view (five items) fails, and so does any range
            // holding 3 March, whose three B meetings exceed the limit even as one day.
            string mailboxes = @"<Exchange domain='example.com' itemLimit='2'><Mailbox address='ann@example.com' name='Ann'>
                <Appointment subject='A' start='2026-03-02T09:00:00' end='2026-03-02T10:00:00' />
                <Appointment subject='B' start='2026-03-03T09:00:00' end='2026-03-03T10:00:00' />
                <Appointment subject='B' start='2026-03-03T11:00:00' end='2026-03-03T12:00:00' />
                <Appointment subject='B' start='2026-03-03T13:00:00' end='2026-03-03T14:00:00' />
                <Appointment subject='C' start='2026-03-31T09:00:00' end='2026-03-31T10:00:00' />
            </Mailbox><Mailbox address='bob@example.com' name='Bob' /></Exchange>";
            this.Refresh(mailboxes, "ann@example.com", March.AddMonths(1).AddDays(-1));

            Assert.Equal(new[] { "ALERT: Incomplete Calendar Download.", "INFORMATION" }, this.captions);
            // Column 6 (index 5) is the subject.
            Assert.Equal(new[] { "A", "C" }, this.Rows("tblCalendar").Select(row => row.Split('|')[5]));
        }

        [Theory]
        [InlineData("ann@example.com", "nobody", "2026-03-31", "ALERT: Email address invalid")]
        [InlineData("ann@example.com", "anne", "2026-03-31", "ALERT: Primary SMTP address not specified")]
        [InlineData("ann@example.com", "", "2028-03-31", "ALERT: Invalid calendar range")]
        [InlineData("ann@other.org", "", "2026-03-31", "ERROR: Communication")]
        public void ErrorsEndTheRunWithNoTableWritten(string email, string alias, string end, string caption)
        {
            this.Refresh(Mailboxes, email, DateTime.Parse(end), alias);

            Assert.Equal(new[] { caption }, this.captions);
            Assert.Equal(this.before, this.Tables());
        }

        [Theory]
        [InlineData(typeof(LocalUserInput))]
        [InlineData(typeof(DateSelector))]
        [InlineData(typeof(AliasCalendarList))]
        public void CancelEndsTheRunWithNoTableWritten(Type cancelled)
        {
            this.Refresh(Mailboxes, "ann@example.com", March.AddMonths(1).AddDays(-1), cancelled: cancelled);

            // Cancelling shows no message box at all.
            Assert.Empty(this.captions);
            Assert.Equal(this.before, this.Tables());
        }

        /// <summary>
        /// Signs in with the email, picks March to the end date, adds the alias to those the alias
        /// dialog lists, and cancels the dialog of the cancelled type; message boxes are recorded by
        /// caption and closed.
        /// </summary>
        private void Refresh(string mailboxes, string email, DateTime end, string alias = "", Type cancelled = null, string[] addIns = null)
        {
            string path = Path.GetTempFileName();
            File.Copy("Workbook.xml", path, true);
            File.WriteAllText(path + ".mailboxes", mailboxes);
            // The stub's AutodiscoverUrl reads the mailboxes file from this variable on each call.
            Environment.SetEnvironmentVariable("EXCHANGE_MAILBOXES", path + ".mailboxes");
            this.workbook = new Workbook(new Microsoft.Office.Interop.Excel.Application(addIns ?? new[] { PowerPivot }), path);
            ThisWorkbook thisWorkbook = new ThisWorkbook(this.workbook);
            // These rows stand in for an earlier refresh; the Range setter grows each table to
            // hold them.
            this.Table("tblAliasList")[1, 1] = "Bob";
            this.Table("tblCalendar")[1, 1] = "1";
            this.Table("tblCategoryGroups")[1, 1] = "Plan";
            this.Table("tblCategoryGroups")[1, 2] = "Work";
            // The snapshot is taken after seeding and before Startup, so the error and cancel
            // tests can require that no table changed.
            this.before = this.Tables();
            thisWorkbook.OnStartup();

            // A WinForms timer ticks on the UI thread, and each ShowDialog keeps pumping messages,
            // so the timer can answer dialogs while the click is still running.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // The list is copied first, because closing forms changes OpenForms during the
                // loop.
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                {
                    if (form.GetType() == cancelled)
                    {
                        form.CancelButton.PerformClick();
                        continue;
                    }
                    // These dialogs are filled in here and then accepted by the click at the end
                    // of the loop.
                    if (form is LocalUserInput)
                    {
                        ((LocalUserInput)form).Email = email;
                    }
                    else if (form is DateSelector)
                    {
                        ((DateSelector)form).StartDate = March;
                        ((DateSelector)form).EndDate = end;
                    }
                    else if (form is AliasCalendarList)
                    {
                        ((AliasCalendarList)form).Aliases = ((AliasCalendarList)form).Aliases.Concat(new[] { alias }).ToList();
                    }
                    else if (!(form is StatusBox))
                    {
                        this.captions.Add(form.Text);
                        form.Close();
                        continue;
                    }
                    // StatusBox has no AcceptButton, so it is left open.
                    form.AcceptButton?.PerformClick();
                }
            };
            timer.Start();
            ((Button)thisWorkbook.ActionsPane.Controls[0]).PerformClick();
            // The click has returned by this point, so the refresh is over.
            timer.Dispose();
        }

        private Range Table(string name)
        {
            return this.workbook.Worksheets.Values.First(sheet => sheet.Range.ContainsKey(name)).Range[name];
        }

        /// <summary>
        /// A table's rows, each with its cells joined by '|'.
        /// </summary>
        private string[] Rows(string name)
        {
            Range table = this.Table(name);
            // EntireRow.Count is the row count, and table.Count / rows gives the column count.
            // With no rows the outer Range is empty, so the division never runs.
            int rows = table.EntireRow.Count;
            return Enumerable.Range(1, rows).Select(r => string.Join("|",
                Enumerable.Range(1, table.Count / rows).Select(c => Convert.ToString((object)table[r, c].Value2)))).ToArray();
        }

        /// <summary>
        /// Every table but tblDates, which the refresh writes as soon as the dates are chosen.
        /// </summary>
        private string[] Tables()
        {
            // tblDates is left out because the refresh writes it as soon as the dates are chosen,
            // before some of the alerts.
            return this.workbook.Worksheets.Values.SelectMany(sheet => sheet.Range.Keys).Where(name => name != "tblDates")
                .Select(name => name + ": " + string.Join(", ", this.Rows(name))).ToArray();
        }
    }
}
