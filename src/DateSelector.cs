/*
 * Asks for the calendar range in a dialog with two pickers. The properties read and write the
 * pickers directly, so a value set before showing the dialog is returned unchanged when the user
 * clicks Next.
 */
namespace ExchangeAnalytics
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Date dialog: the first and the last day of the calendar range.
    /// </summary>
    public class DateSelector : NextCancelDialog
    {
        private DateTimePicker startPicker = new DateTimePicker { Width = 250 };
        private DateTimePicker endPicker = new DateTimePicker { Width = 250 };

        public DateSelector()
        {
            this.AddControls("Calendar range", new Label { Text = "Start date", AutoSize = true }, this.startPicker,
                new Label { Text = "End date", AutoSize = true }, this.endPicker);
        }

        public DateTime StartDate
        {
            // This value carries the picker's time of day as well as its date, and nothing here
            // truncates it.
            get { return this.startPicker.Value; }
            set { this.startPicker.Value = value; }
        }

        public DateTime EndDate
        {
            get { return this.endPicker.Value; }
            set { this.endPicker.Value = value; }
        }
    }
}
